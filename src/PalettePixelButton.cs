using UnityEngine;
using ZenmeNia;

/// <summary>
/// A button of the 2D palette: a colour, the bucket or the eraser.
/// </summary>
public class PalettePixelButton : MonoBehaviour
{
    public PalettePixelButtonData       m_Data;
    public int                          remainingPixels;
    [HideInInspector]
    public PixelPaletteUiControl        palette;

    public void ClickButtonUi()
    {
        if (palette != null)
        {
            palette.SetSelected(this);
        }
        TallenorSignals.OnSelectColor.Dispatch(m_Data);
    }
}
