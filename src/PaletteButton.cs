using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using ZenmeNia;
using Game;
using Voxaria.Painting;

/// <summary>
/// A colour button of the palette strip, or the bucket or eraser button when m_IsBucketMode or
/// m_IsEarseMode is set in the scene (those have no data). A colour button is named as the 2D palette
/// names its buttons, "Palette_" + its place (from 1). A click sends paletteButtonClickSignal.
/// A colour button shows how many voxels of its colour are left; when none is left it shows itself
/// finished and asks for the next unfinished colour with checkPaleteBtnSignal.
/// </summary>
public class PaletteButton : GameView, IPointerClickHandler
{
    [Inject]
    public PaletteButtonClickSignal paletteButtonClickSignal { get; set; }

    [Inject]
    public PaintingPaletteColorSiglal PaintingPaletteColorSiglal { get; set; }

    [Inject]
    public PaintingPaletteAllColorSiglal PaintingPaletteAllColorSiglal { get; set; }

    [Inject]
    public GameGlobalData GlobalData { get; set; }

    [SerializeField]
    Image m_ColorImage;

    [SerializeField]
    Text m_CountText;

    [SerializeField]
    GameObject m_TextGameobject;

    [SerializeField]
    GameObject m_FinishGameobject;

    public bool m_IsBucketMode;
    public bool m_IsEarseMode;

    [HideInInspector]
    public PaletteButtonData data;
    [HideInInspector]
    public bool allFinish;

    public static PaletteButton Create(Transform pParent, PaletteButtonData pData)
    {
        PaletteButton tButton = TallenorLoad.Instantiate<PaletteButton>("PaletteButton", pParent);
        tButton.name = "Palette_" + (pData.paletteIndex + 1);
        tButton.data = pData;
        tButton.m_ColorImage.color = pData.color;
        tButton.EnableTextGameobject(false);
        tButton.Refresh();
        return tButton;
    }

    protected override void AddListeners()
    {
        base.AddListeners();
        PaintingPaletteColorSiglal.AddListener(OnPaletteColor);
        PaintingPaletteAllColorSiglal.AddListener(Refresh);
    }

    protected override void RemoveListeners()
    {
        PaintingPaletteColorSiglal.RemoveListener(OnPaletteColor);
        PaintingPaletteAllColorSiglal.RemoveListener(Refresh);
        base.RemoveListeners();
    }

    public void OnPointerClick(PointerEventData eventData)
    {
        paletteButtonClickSignal.Dispatch(this);
    }

    /// <summary>
    /// The selected button shows its text object.
    /// </summary>
    public void EnableTextGameobject(bool pEnable)
    {
        m_TextGameobject.SetActive(pEnable);
    }

    void OnPaletteColor(byte pValue)
    {
        if (data == null || pValue != data.colorIndex)
        {
            return;
        }
        bool tWasFinished = allFinish;
        Refresh();
        if (allFinish && !tWasFinished)
        {
            GlobalData.checkPaleteBtnSignal.Dispatch(transform.GetSiblingIndex());
        }
    }

    void Refresh()
    {
        if (data == null)
        {
            return;
        }
        VolumeVoxelCubesData tCubes = GameData.instance.getVoxelCubesData;
        data.count = tCubes.GetRestCount(data.colorIndex);
        allFinish = tCubes.ColorFinished(data.colorIndex);
        m_CountText.text = data.count.ToString();
        m_CountText.gameObject.SetActive(!allFinish);
        m_FinishGameobject.SetActive(allFinish);
    }
}
