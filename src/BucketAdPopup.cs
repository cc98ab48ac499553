/*
 * A store popup that offers buckets for a rewarded video, or sends the player on to the
 * full-version store. On Start it names the store for analytics, logs the visit, shows the video
 * button only while an ad is ready and fills in the description with the bucket count. Every
 * button click is logged before its action runs. A video request adds its result listener and then
 * waits on that signal. A successful reward grants buckets and closes the popup. A successful
 * purchase refreshes the bucket count, closes the popup and opens a congratulation popup.
 */
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

using ZenmeNia;
using TallenorPlayer;

using strange.extensions.context.impl;

using DG.Tweening;
using Game;
using SimpleUnityPopupViewsImplementation;
using TabTale;
using TabTale.Analytics.Permanent;
using TabTale.Plugins.Ads;
using TabTale.DDNA;
using Debug = UnityEngine.Debug;

public class BucketAdPopup : GameGenericPopupBase
{
    [Inject]
    public StoreClickSignal storeClickSignal { get; set; }

    [Inject]
    public RequestRewardedAdsSignal requestRvSignal { get; set; }
    [Inject]
    public RewardedAdResultSignal rewardAdResultSignal { get; set; }

    [Inject]
    public NetworkCheck m_Network { get; set; }

    [SerializeField]
    private GameObject m_RvButton;
    [Inject]
    public UpdateRvStatusSignal updateRvStatusSignal { get; set; }
    [Inject]
    public IAPPurchaseDoneSignal purchaseDoneSignal { get; set; }
    [Inject]
    public TabTale.Publishing.IRewardedAds rewardedAds { get; set; }
	public Text BucketAdText;

	private bool WidthScreen
	{
        get{
            // Dividing by 1f makes this a float ratio of width to height, not an integer one. A
            // 1080x1920 screen gives 0.5625, so it returns false. A 1536x2048 screen gives 0.75,
            // so it returns true.
            return Screen.width / 1f / Screen.height > 0.625f;
        }
	}

    protected override void AddListeners()
    {
        base.AddListeners();
        updateRvStatusSignal.AddListener(UpdateRvButton);
        purchaseDoneSignal.AddListener(OnPurchaseDoneEvent);
    }

	protected override void RemoveListeners() {
        // Removes this class's listeners, and the ad result listener of a request still waiting,
        // before the base ones.
        updateRvStatusSignal.RemoveListener(UpdateRvButton);
        purchaseDoneSignal.RemoveListener(OnPurchaseDoneEvent);
        rewardAdResultSignal.RemoveListener(RewardResultEvent);
		base.RemoveListeners();
	}

    private void OnPurchaseDoneEvent(PurchaseIAPResult pRes)
    {
        // Only a successful result refreshes buckets and closes the popup. The receipt logging and
        // parsing below run for every result.
        if (PurchaseResult.Successful == pRes.result)
        {
            TallenorSignals.BucketUpdateSingal.Dispatch();
            CloseBtnClick();
            TallenorMainController.ShowPopup("Popup_CongratulateSubscribing", IModalMaskType.NonMasked, TallenorAudioID.None, false);
        }
        Debug.LogError("receipt = " + pRes.purchasedItem.receipt);
        GooglePurchaseData data = new GooglePurchaseData(pRes.purchasedItem.receipt);
        data.LogInfo();
    }

    public void ShowPromptMessage(string pMsg, float pDuration)
    {
        EtceteraAndroid.showToast(pMsg, true);
    }

    protected override void Start()
    {
        base.Start();
        // The test store name is used only when the AB test is enabled and the store type is 1.
        // Every other case uses "BucketStore".
        GameDDNA.curStoreName = globalData.enableABTest && globalData.GetABTestStoreType == 1 ? "BucketStore_BTest" : "BucketStore";
        GameDDNA.DeltaDNA_shopEntered();
        // The button state is set once here and again each time updateRvStatusSignal fires.
        UpdateRvButton();
		UpdateBucketAdText ();
        
    }

	private void UpdateBucketAdText()
	{
		string text = "text_bucketStore_watchvideodescribe";
		string finalText = GameLocalization.Get(text);
		// The localized text supplies the format string, and its placeholders are filled with
		// GlobalData.RVBucketNumber.
		string result = string.Format(finalText, GlobalData.RVBucketNumber);
		BucketAdText.text = result;
	}

    void UpdateRvButton()
    {
        m_RvButton.SetActive(TallenorMainController.AdsControl.RVReady);
    }

    protected override void OnButtonClickWithButtonId(TallenorUIButtonID buttonID)
    {
        base.OnButtonClickWithButtonId(buttonID);
        // The base handler runs first for every id. The detail button only records an analytics
        // click here.
        switch (buttonID)
        {
            case TallenorUIButtonID.Popup_StoreClose:
                GameDDNA.DeltaDNA_shopClicks("Popup_StoreClose");
                CloseBtnClick();
                break;
            case TallenorUIButtonID.Popup_StoreDetail:
                GameDDNA.DeltaDNA_shopClicks("Popup_StoreDetail");
                break;

        }
    }

    public GameGlobalData globalData
    {
        get
        {
            // Looked up through TallenorRoot on each read. The injected GlobalData below is a
            // separate property.
            return TallenorRoot.GetInstance<GameGlobalData>(null);
        }
    }

    protected override void OnButtonClickWithButtonName(string buttonName)
    {
        switch (buttonName)
        {
            case "GetFullVersion":
                GameDDNA.DeltaDNA_shopClicks("GetFullVersion");
                FullVersion();
                break;
            case "GetBuckets":
                GameDDNA.DeltaDNA_shopClicks("GetBuckets");
                ShowAd();
                break;
            default:
                base.OnButtonClickWithButtonName(buttonName);
                break;
        }
    }

    protected override void ShowPopup()
    {
        base.ShowPopup();
        // On screens wider than the 0.625 ratio, the content is shrunk to 80% in x and y.
        if(WidthScreen)
            m_ScaleParent.transform.localScale = new Vector3(0.8f, 0.8f, 1f);
    }

    private void FullVersion()
    {
        TallenorMainController.Instance.ShowMainStorePopup(Vector3.zero, TallenorStoreID.FullVersion);
    }

    [Inject]
    public GameGlobalData GlobalData {get;set;}

    private void ShowAd()
    {
        // The click is logged along with whether an ad is ready. The request below is sent either
        // way.
        GameDDNA.DeltaDNA_rvClicked(GlobalData.curVoxelItem.itemName, rewardedAds.IsAdReady());
        // The listener is attached per request and removed when the result arrives or the popup
        // closes.
        rewardAdResultSignal.AddListener(RewardResultEvent);
        requestRvSignal.Dispatch(new GameElementData(GameElementType.State, "Bucket", 0));
    }

    private void RewardResultEvent(bool pResult, GameElementData pData)
    {
        // The refresh is dispatched for every result. Removing the listener means only the request
        // this popup made reaches it. On failure the popup stays open.
        TallenorSignals.refreshButtonRvSignal.Dispatch();
        rewardAdResultSignal.RemoveListener(RewardResultEvent);
        if (pResult)
        {
            TallenorMainController.Instance.BucketControl.AddRVReward();
            ClosePopup();
        }
    }
}
