using UnityEngine;

/// <summary>
/// The selection a palette button sends through TallenorSignals.OnSelectColor.
/// </summary>
public class PalettePixelButtonData
{
    public PixelDrawMode    mode;
    public Color32          color;
    public int              numberIndex;

    public PalettePixelButtonData(PixelDrawMode mode, Color color, int numberIndex)
    {
        this.mode = mode;
        this.color = color;
        this.numberIndex = numberIndex;
    }
}
