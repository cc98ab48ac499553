/*
 * Shows tutorial videos in a popup, one video per page of a snapping scroll view. Awake points
 * each VideoPlayer at an mp4 in streaming assets, chosen by the guide key. Start waits for the
 * players to prepare, wires page releases and slides the panel up from below the screen. The close
 * buttons store 1 under the guide key in PlayerPrefs, and any close slides the panel back down and
 * destroys the object. The show and hide signals mark the end of the slide-in and the start of the
 * slide-out.
 */
using strange.extensions.signal.impl;
using System.Collections;
using TabTale;
using UnityEngine;
using UnityEngine.UI;
using ZenmeNia;
using UnityEngine.Events;
using UnityEngine.Video;

public class VideoGuidePopupShowSingle : Signal
{

}

public class VideoGuidePopupHideSingle : Signal
{

}


public class VideoGuidePopup : GameView, IBackButtonListener
{

    public static string GUIDEKEY_3D = "ShowFirstVideoTip";
    public static string GUIDEKEY_2D = "ShowFirstVideoTip_2D";

    [Inject]
    public IBackButtonService backButtonService { get; set; }

    [Inject]
    public TallenorUIButtonClickSignal UIButtonClickSignal
    {
        get;
        set;
    }

    [Inject]
    public VideoGuidePopupShowSingle GuidePopupShowSingle { get; set; }

    [Inject]
    public VideoGuidePopupHideSingle GuidePopupHideSingle { get; set; }


    [SerializeField]
    private ScrollSnap _scrollSnap;
    public GameObject greyBg;
    public RectTransform imageBg;
    public RectTransform screenRectTrans;
    public GameObject m_ScaleParent;
    public string m_GuideKey;

    public RawImage[] _RawImages;
    public VideoPlayer[] _VideoPlayers;

    [SerializeField]
    private int _CurIndex = -1;
    private float maxPosY = 2100f;
    public float mNormalAniTime = 0.25f;

    private string[] _videoName = new string[] { "_tapVideo", "_moveVideo", "_rotateVideo", "_brushVideo" };
    private string[] _videoName_2d = new string[] { "2D_Tap", "2D_Move", "2D_DragPaint" };

    private int _readyCount;
    private ScrollRect mScrollRect;
    private bool _startPlay;

    /// <summary>
    /// True for views wider than 10:16: a 1536x2048 screen gives 0.75 and gets the 0.8 scale in
    /// ShowPopup, while a 1080x1920 screen gives 0.5625 and does not.
    /// </summary>
    private bool WidthScreen { get { return (float)Screen.width / (float)Screen.height > 0.625f; } }


    protected override void AddListeners()
    {
        base.AddListeners();
        // Finger input through the main controller is off while the popup's listeners are active
        // and is turned back on in RemoveListeners.
        TallenorMainController.Instance.SetFingerEnable(false);

        UIButtonClickSignal.AddListener(OnUIButtonClick);

        SubscribeToBackButtonEvent();
    }

    protected override void RemoveListeners()
    {
        base.RemoveListeners();

        UnSubscribeFromBackButtonEvent();

        TallenorMainController.Instance.SetFingerEnable(true);
        UIButtonClickSignal.RemoveListener(OnUIButtonClick);
    }



    protected override void Awake()
    {
        base.Awake();

        string[] videoName = _videoName;
        // The 2D list has three names, so _VideoPlayers must not outnumber the names chosen here.
        if(m_GuideKey == GUIDEKEY_2D)
        {
            videoName = _videoName_2d;
        }

        string tempVideoUrl = string.Empty;
        if (Application.platform == RuntimePlatform.IPhonePlayer) tempVideoUrl = "file://";
        tempVideoUrl = tempVideoUrl + Application.streamingAssetsPath + "/";
        for (int i = 0; i < _VideoPlayers.Length; i++)
        {
            _VideoPlayers[i].source = VideoSource.Url;
            _VideoPlayers[i].url = string.Format("{0}{1}{2}", tempVideoUrl, videoName[i], ".mp4");
        }
    }

    protected override void Start()
    {
        base.Start();

        StartCoroutine(WaitPrepared());

        // The off-screen offset is half the screen height plus half the panel height plus 10: a
        // 1920-high screen and a 1200-high panel give 1570, so the panel starts fully below view.
        maxPosY = screenRectTrans.GetHeight() * 0.5f + imageBg.GetHeight() * 0.5f + 10f;

        _scrollSnap.onRelease.AddListener(OnScrollSnapRelease);
        ShowPopup();
    }

    IEnumerator WaitPrepared()
    {
        // Players are waited on in order, one frame at a time, each at 0.6 speed; a raw image gets
        // its texture only once its player is prepared.
        for (int i = 0; i < _VideoPlayers.Length; i++)
        {
            _VideoPlayers[i].playbackSpeed = 0.6f;
            while (!_VideoPlayers[i].isPrepared)
            {
                yield return new WaitForEndOfFrame();
            }
            _RawImages[i].texture = _VideoPlayers[i].texture;
        }
        yield return new WaitForEndOfFrame();
        // A page reached by a swipe before the videos were ready keeps its video.
        if (_CurIndex == -1) _CurIndex = 0;
        _VideoPlayers[_CurIndex].Play();
        ShowImageUi(_RawImages[_CurIndex]);
    }

    protected void ShowPopup()
    {
        if (WidthScreen)
        {
            m_ScaleParent.transform.localScale = new Vector3(0.8f, 0.8f, 1f);
        }

        m_ScaleParent.transform.SetLocal_Y(-maxPosY);
        gameObject.SetActive(true);
        LeanTween.moveLocalY(m_ScaleParent, 0f, mNormalAniTime).setEase(LeanTweenType.easeOutQuad).setIgnoreTimeScale(true).setOnComplete(() =>
        {
            // Listeners hear that the popup is shown only after the slide-in finishes, while the
            // hide signal in CloseBtnClick goes out before the slide-out starts.
            GuidePopupShowSingle.Dispatch();
        });
    }

    protected void CloseBtnClick()
    {
        GuidePopupHideSingle.Dispatch();

        LeanTween.moveLocalY(m_ScaleParent, -maxPosY, mNormalAniTime).setEase(LeanTweenType.easeInQuad).setIgnoreTimeScale(true).setOnComplete(() =>
        {
            // The grey backdrop is cleared just before the object is destroyed at the end of the
            // slide-out.
            greyBg.GetComponent<Image>().color = Color.clear;
            Destroy(gameObject);
        });
    }

    private void OnScrollSnapRelease(int pIndex)
    {
        // Releasing on the page already shown does nothing; otherwise the previous video pauses
        // and the new page's video plays.
        if (pIndex != _CurIndex)
        {
            if (_CurIndex != -1)
            {
                _VideoPlayers[_CurIndex].Pause();
            }
            _CurIndex = pIndex;
            _VideoPlayers[_CurIndex].Play();
            ShowImageUi(_RawImages[_CurIndex]);
        }
    }

    private void ShowImageUi(RawImage pImage)
    {
    }

    void OnUIButtonClick(TallenorUINormalButton pButton)
    {
        // Both switches are checked on every click; the close key and the close button ID each
        // mark the guide as seen in PlayerPrefs before closing.
        switch(pButton.ButtonKey)
        {
            case "TurtorialBtnClose":
                PlayerPrefs.SetInt(m_GuideKey, 1);
                CloseBtnClick();
                break;
        }

        switch(pButton.ButtonID)
        {
            case Game.TallenorUIButtonID.Popup_Close:
                PlayerPrefs.SetInt(m_GuideKey, 1);
                CloseBtnClick();
                break;
        }

    }

    public void SubscribeToBackButtonEvent()
    {
        backButtonService.AddListener(this);
    }

    public void UnSubscribeFromBackButtonEvent()
    {
        backButtonService.RemoveListener(this);
    }


    /// <summary>
    /// A back press closes the popup without writing the PlayerPrefs flag, and returns true.
    /// </summary>
    public bool HandleBackButtonPress()
    {
        CloseBtnClick();
        return true;
    }
}
