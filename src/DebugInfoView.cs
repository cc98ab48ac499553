using UnityEngine;
using UnityEngine.UI;
using ZenmeNia;

/// <summary>
/// God-mode label with the size and colour count of the open picture; shown only while god mode is
/// on. Its debug buttons send their keys through DebugSignals.ButtonSingal.
/// </summary>
public class DebugInfoView : MonoBehaviour
{
    [SerializeField]
    private Text        m_InfoText;

    private void Awake()
    {
        gameObject.SetActive(TallenorDebugSettingsData.Instance.IsGodModeEnabled);
    }

    public void OnDebugButtonClick(string key)
    {
        DebugSignals.ButtonSingal.Dispatch(key);
    }

    public void SetInfo(PixelFileData data)
    {
        int tCells = 0;
        foreach (PictureColorData tColor in data.pictureColors)
        {
            tCells += tColor.dots.Count;
        }

        if (m_InfoText != null)
        {
            m_InfoText.text = string.Format("{0}x{1} colors:{2} cells:{3}", data.columns, data.rows,
                data.pictureColors.Count, tCells);
        }
    }
}
