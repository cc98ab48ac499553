using Game;
using TabTale;
using UnityEngine;
using ZenmeNia;

/// <summary>
/// A popup: Start runs Init and then slides m_ScaleParent in. Its own buttons come in by id
/// (Popup_Close closes) or by key; a key it does not handle goes on to the scene. Closing slides
/// out, then ClosePopup removes it and tells the scene its key. Back closes it.
/// </summary>
public class GameGenericPopupBase : GameView, IBackButtonListener
{
    [SerializeField]
    protected GameObject m_ScaleParent;

    /// <summary>
    /// The key the scene hears on close; empty means the name the popup was opened with (or its
    /// object's name).
    /// </summary>
    [SerializeField]
    private string m_PopupKey;

    public float mNormalAniTime = 0.25f;

    [Inject]
    public TallenorUIButtonClickSignal uiButtonClickSignal { get; set; }

    [Inject]
    public IBackButtonService backButtonService { get; set; }

    private TallenorUINormalButton m_CurButton;
    private bool m_Closing;
    private bool m_Closed;

    public string PopupKey
    {
        get { return string.IsNullOrEmpty(m_PopupKey) ? name.Replace("(Clone)", string.Empty) : m_PopupKey; }
    }

    public void SetDefaultKey(string key)
    {
        if (string.IsNullOrEmpty(m_PopupKey))
        {
            m_PopupKey = key;
        }
    }

    protected override void Start()
    {
        base.Start();
        Init();
        ShowPopup();
    }

    protected override void AddListeners()
    {
        base.AddListeners();
        uiButtonClickSignal.AddListener(OnUIButtonClick);
        backButtonService.AddListener(this);
    }

    protected override void RemoveListeners()
    {
        uiButtonClickSignal.RemoveListener(OnUIButtonClick);
        backButtonService.RemoveListener(this);
        base.RemoveListeners();
    }

    protected virtual void Init()
    {
    }

    protected virtual void ShowPopup()
    {
        if (m_ScaleParent == null)
        {
            return;
        }
        Vector3 tPos = m_ScaleParent.transform.localPosition;
        m_ScaleParent.transform.localPosition = new Vector3(tPos.x, -Screen.height, tPos.z);
        LeanTween.moveLocalY(m_ScaleParent, tPos.y, mNormalAniTime).setEase(LeanTweenType.easeOutQuad);
    }

    protected virtual void CloseBtnClick()
    {
        if (m_Closing)
        {
            return;
        }
        m_Closing = true;
        if (m_ScaleParent == null)
        {
            ClosePopup();
            return;
        }
        LeanTween.moveLocalY(m_ScaleParent, -Screen.height, mNormalAniTime).setEase(LeanTweenType.easeInQuad).setOnComplete(ClosePopup);
    }

    protected virtual void ClosePopup()
    {
        if (m_Closed)
        {
            return;
        }
        m_Closing = m_Closed = true;
        TallenorMainController.OnPopupClosed(gameObject, PopupKey);
    }

    /// <summary>
    /// Closes at once (TallenorRemovePopupSignal).
    /// </summary>
    public void Remove()
    {
        ClosePopup();
    }

    public bool HandleBackButtonPress()
    {
        CloseBtnClick();
        return true;
    }

    private void OnUIButtonClick(TallenorUINormalButton pButton)
    {
        if (m_Closing || pButton.GetComponentInParent<GameGenericPopupBase>() != this)
        {
            return;
        }
        m_CurButton = pButton;
        if (pButton.ButtonID != TallenorUIButtonID.None)
        {
            OnButtonClickWithButtonId(pButton.ButtonID);
        }
        else
        {
            OnButtonClickWithButtonName(pButton.ButtonKey);
        }
    }

    protected virtual void OnButtonClickWithButtonId(TallenorUIButtonID buttonID)
    {
        if (buttonID == TallenorUIButtonID.Popup_Close)
        {
            CloseBtnClick();
        }
    }

    /// <summary>
    /// A key the popup does not handle is the scene's (e.g. SelectType2D in the paint-type popup).
    /// </summary>
    protected virtual void OnButtonClickWithButtonName(string buttonName)
    {
        if (GameGenericSceneBase.Current != null)
        {
            GameGenericSceneBase.Current.PopupButtonClick(m_CurButton, buttonName);
        }
    }
}
