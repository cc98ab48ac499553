/*
 * Runs the map scene. OnRegister turns off finger input and multi-touch and resets the grid type.
 * Start fades out the logo and starts PrepareAssets. That coroutine waits for any scene switch,
 * builds the voxel selection UI, then works through a chain of possible popups one at a time by
 * polling TallenorMainController.isPopupShowing every frame. OnPopupClose and the named-button
 * handler react to specific keys by writing records, switching selectVoxelUiControl pages or
 * opening more popups. The showStorePopupFirst record, compared with UpdateVersion, gates both the
 * first-session store and the session-start signal.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using ZenmeNia;
using ZenmeNia.VCSInfo;
using Game;
using P31RestKit;
using StrangeIoC.scripts.strange.extensions.pool.impl;
using TabTale;
using UnityEngine;
using UnityEngine.UI;

public class MapSceneManager : GameGenericSceneBase
{
    /// <summary>
    /// Holds the item grids, pages and the isReady flag that this manager drives. Most handlers use
    /// it without a null check, so it must be assigned in the scene.
    /// </summary>
    [Header("UI控制")] public MapSelectVoxelUiControl selectVoxelUiControl;
    public GameObject nameDebugBtn;
    /// <summary>
    /// Splash overlay that Start fades out. PrepareAssets waits until this reads null, which
    /// happens once Destroy has removed the object.
    /// </summary>
    public CanvasGroup logoCanvas;
    /// <summary>
    /// Input.multiTouchEnabled as it was before OnRegister turned it off. OnUnRegister puts it
    /// back.
    /// </summary>
    bool recordMultiTouch;
    /// <summary>
    /// This and _topUICanvas are hidden while the video guide show signal is in effect, and shown
    /// again on the hide signal.
    /// </summary>
    [SerializeField] private GameObject _VoxelItemsParent;
    [SerializeField] private GameObject _topUICanvas;

    /// <summary>
    /// Record key set to 1 when MapSelectPaintTypePopup closes. A value above zero is one of the
    /// conditions for dispatching the session-start signal from Start on later launches.
    /// </summary>
    private readonly string haveSelectTypeKey = "haveSelectTypeKey";
    /// <summary>
    /// Value written under showStorePopupFirst once the first-session store has been handled. If
    /// the key is missing or its stored value is lower, CheckShowStoreFirst shows the store again;
    /// for example, stored 9 is below 10, so the store shows.
    /// </summary>
    private readonly int UpdateVersion = 10;
    private readonly string showStorePopupFirst = "showStorePopupFirst";
    
    [Inject] public PsdkSessionStartSignal psdkSessionStartSignal { get; set; }
    [Inject] public VideoGuidePopupShowSingle GuidePopupShowSingle { get; set; }
    [Inject] public VideoGuidePopupHideSingle GuidePopupHideSingle { get; set; }
    [Inject] public SettingsStateModel settingsStateModel { get; set; }

    /// <summary>
    /// The grid type is reset from Painted to AllPixel in two cases: when the selection is being
    /// cleared, or when gameplay has not started in this run. Only a Painted grid that is in
    /// progress and not cleared survives into the map.
    /// </summary>
    protected override void OnRegister()
    {
        base.OnRegister();
        
        if(!TallenorDebugSettingsData.Instance.IsGodModeEnabled && GetComponent<TallenorVCSInfoDisplayer>())
        {
            Destroy(GetComponent<TallenorVCSInfoDisplayer>());
        }
        ZenmeNia.TallenorMainController.Instance.SetFingerEnable(false);
        // Saved before being switched off, so the player's earlier setting comes back instead of a
        // forced value.
        recordMultiTouch = Input.multiTouchEnabled;
        Input.multiTouchEnabled = false;
        // Clearing the selection also forgets the current voxel item and falls back to the
        // all-pixel grid.
        if (recordStateModel.curGridType == VoxelGridType.Painted && GlobalData.clearCurSelectedVoxel)
        {
            GlobalData.curVoxelItem = null;
            recordStateModel.curGridType = VoxelGridType.AllPixel;
        }

        if (!TallenorGlobalData.m_GamePlayIsStarted && recordStateModel.curGridType == VoxelGridType.Painted)
        {
            recordStateModel.curGridType = VoxelGridType.AllPixel;
        }
    }

    protected override void OnUnRegister()
    {
        Input.multiTouchEnabled = recordMultiTouch;
        base.OnUnRegister();
    }
    protected override void AddListeners()
    {
        base.AddListeners();
        GuidePopupShowSingle.AddListener(ShowVideoGuide);
        GuidePopupHideSingle.AddListener(HideVideoGuide);
    }
    
    /// <summary>
    /// Mirrors AddListeners, calling the base last so registration is undone in reverse order.
    /// </summary>
    protected override void RemoveListeners()
    {
        GuidePopupShowSingle.RemoveListener(ShowVideoGuide);
        GuidePopupHideSingle.RemoveListener(HideVideoGuide);

        base.RemoveListeners();
    }
    
    protected override void PlayEnd()
    {
        // Finger input turned off in OnRegister is turned back on here, before the base handling.
        ZenmeNia.TallenorMainController.Instance.SetFingerEnable(true);
        base.PlayEnd();
    }

    protected override void Start()
    {
        base.Start();
        StartCoroutine(PrepareAssets());
        Debug.LogError("XXXXXX " + GlobalData.IsSubscriptionActive() + "  " + recordStateModel.curGridType);
        OnGUIDebug.NSLog("XXXX " + GlobalData.IsSubscriptionActive());
        // Gameplay already started in this run means the map is being re-entered, so the logo is
        // dropped at once. Otherwise this is the first entry: subscription status is set up and
        // the scene ID recorded.
        if(TallenorGlobalData.m_GamePlayIsStarted)
        {
            Destroy(logoCanvas.gameObject);
        }
        else
        {
            GlobalData.InitDeltaDNASubscriptionStatus();
            GlobalData.CurSceneID = TallenorSceneID.Map;

            // A stored showStorePopupFirst key marks a returning user. Gameplay is flagged as
            // started, and the session-start signal is sent right away if the stored value has
            // reached UpdateVersion, a paint type was chosen, and there is no subscription.
            // Example: stored 10, haveSelectTypeKey 1, no subscription gives a dispatch.
            if (recordStateModel.HasKey(showStorePopupFirst))
            {
                TallenorGlobalData.m_GamePlayIsStarted = true;
                if (recordStateModel.GetInt(showStorePopupFirst) >= UpdateVersion && recordStateModel.GetInt(haveSelectTypeKey) > 0 &&
                    !GlobalData.IsSubscriptionActive())
                {
                    sessionStartShowed = true;
                    psdkSessionStartSignal.Dispatch();
                }
            }
            logoCanvas.alpha = 1;
            // Holds the logo for 1.5 s, tweens alpha from 1 to 0 over 1 s, then destroys it. About
            // 2.5 s after Start, logoCanvas becomes null and PrepareAssets moves past its logo
            // wait.
            LeanTween.delayedCall(1.5f, () =>
            {
                LeanTween.value(1, 0, 1).setOnUpdate((f) => {
                    logoCanvas.alpha = f;
                }).setOnComplete(() =>
                {
                    Destroy(logoCanvas.gameObject);
                });
            });
        }
    }

    protected override void Pause(bool isPause)
    {
        base.Pause(isPause);
        // On resume, the page goes back to 0 only when no scene switch is running, the UI has
        // finished its start-up (isReady), and the grid is Painted.
        if (!isPause && TallenorMainController.sceneSwitchControl == null && selectVoxelUiControl.isReady &&
            recordStateModel.curGridType == VoxelGridType.Painted)
        {
            selectVoxelUiControl.SetPage(0);
        }
    }

    /// <summary>
    /// Sequences the start-up of the map. Each popup step waits on isPopupShowing, so a later popup
    /// never opens over an earlier one from this chain. The order also sets when isReady is raised:
    /// only after the UI is built, the logo is gone and the age gate is closed.
    /// </summary>
    IEnumerator PrepareAssets()
    {
        // First run: creates the daily bonus record with value 0 and stamps its time from the
        // unbiased UTC clock.
        if (!recordStateModel.HasKey(recordStateModel.dailyBonusKey))
        {
            recordStateModel.SetData(recordStateModel.dailyBonusKey, 0);
            recordStateModel.dailyBonusTime = UnbiasedTime.Instance.UtcNow();
        }

        // Cleared once the map is being set up. OnRegister drops the Painted selection only while
        // this flag is true.
        GlobalData.clearCurSelectedVoxel = false;
        // Touches no UI until the scene transition has finished and sceneSwitchControl is back to
        // null.
        while (TallenorMainController.sceneSwitchControl != null)
        {
            yield return new WaitForEndOfFrame();
        }

        // Returning users see the activity indicator while the grid builds. It is stopped after
        // the logo wait below.
        if (TallenorGlobalData.m_GamePlayIsStarted)
            TallenorMainController.StartActivityIndicator();
        // In god mode, the debug new-user popup is shown and waited on, unless the activity
        // indicator is already showing.
        if (TallenorDebugSettingsData.Instance.IsGodModeEnabled && !TallenorMainController.mIndicatorIsShowing)
        {
            TallenorMainController.ShowPopup("MapDebugNewUserPopup", IModalMaskType.NonMasked, TallenorAudioID.None,
                false);
            while (TallenorMainController.isPopupShowing)
            {
                yield return new WaitForEndOfFrame();
            }
        }


        selectVoxelUiControl.StartInitControl();
        yield return new WaitForEndOfFrame();
        bool pNeedShowSelectTypePopup = false;

        int pPage = 0;
        // AllPixel opens page 0 with the pixel grid as the current grid. Any other type clears
        // curUiGrid and opens page 2.
        switch (recordStateModel.curGridType)
        {
            case VoxelGridType.AllPixel:
                selectVoxelUiControl.curUiGrid = selectVoxelUiControl.itemPixelGrid;
                pPage = 0;                
                break;
            default:
                selectVoxelUiControl.curUiGrid = null;
                pPage = 2;
                break;
        }
        yield return new WaitForEndOfFrame();
        selectVoxelUiControl.InitVoxelGrid();
        selectVoxelUiControl.SetPage(pPage);

        // Waits for the fade in Start to destroy the logo; Unity reports a destroyed object as
        // null. For returning users the logo was destroyed at once, so this passes immediately.
        while (logoCanvas != null)
        {
            yield return new WaitForEndOfFrame();
        }

        TallenorMainController.StopActivityIndicator();

        TallenorGcGpgsService.Instance.ShowAgeGatePopup();
        
        while (TallenorMainController.isPopupShowing)
        {
            yield return new WaitForEndOfFrame();
        }

        // Raised only after the age gate closes, so Pause cannot reset the page while start-up is
        // still running.
        selectVoxelUiControl.isReady = true;
        yield return new WaitForEndOfFrame();
        CheckShowStoreFirst();
        yield return new WaitForEndOfFrame();

        while (TallenorMainController.isPopupShowing)
        {
            yield return new WaitForEndOfFrame();
        }

        yield return new WaitForEndOfFrame();
        if (pNeedShowSelectTypePopup)
        {
            TallenorMainController.ShowPopup("MapSelectPaintTypePopup",IModalMaskType.NonMasked, TallenorAudioID.None, false);
            yield return new WaitForEndOfFrame();
            while (TallenorMainController.isPopupShowing)
            {
                yield return new WaitForEndOfFrame();
            }
            yield return new WaitForEndOfFrame();
        }

        // Promotion images show once per run (checkPromotionImagesPopShowed), and only while
        // promotionImagesTime is still in the future and there is no subscription. Example: a
        // deadline two hours away gives TotalSeconds 7200, which is above 0, so the popup shows.
        TimeSpan pProSpan = recordStateModel.promotionImagesTime - DateTime.Now;
        bool pNeedShowPromotionImages = !GlobalData.checkPromotionImagesPopShowed && pProSpan.TotalSeconds > 0 && !GlobalData.IsSubscriptionActive();
        if (pNeedShowPromotionImages)
        {
            GlobalData.checkPromotionImagesPopShowed = true;
            TallenorMainController.ShowPopup("MapPromotionImagesPopup", IModalMaskType.NonMasked, TallenorAudioID.None, false);
            yield return new WaitForEndOfFrame();
            while (TallenorMainController.isPopupShowing)
            {
                yield return new WaitForEndOfFrame();
            }
            yield return new WaitForEndOfFrame();
        }

        // A pending completed collection is added to paintStateModel and its popup is waited on.
        // The ID is then emptied so the popup appears once.
        if (!string.IsNullOrEmpty(GlobalData.collectionCompleteId))
        {
            TallenorMainController.ShowPopup("MapCollectionCompletePopup", IModalMaskType.NonMasked, TallenorAudioID.None, false);
            paintStateModel.AddFinishedCollection(GlobalData.collectionCompleteId);
            while (TallenorMainController.isPopupShowing)
            {
                yield return new WaitForEndOfFrame();
            }
            GlobalData.collectionCompleteId = string.Empty;
            yield return new WaitForEndOfFrame();
        }

        bool pShowLevelUp = false;
        // Compares the level for the current finished count with the level for one item fewer, so
        // the popup appears only when the latest item crossed a level boundary. Example: level 2
        // at 10 items and level 1 at 9 means finishing the 10th shows it. curFinishedCount is
        // reset either way.
        if (paintStateModel.curFinishedCount > 0)
        {
            int pCurCount = paintStateModel.finishedItemList.Count;
            int pLevelNow = paintStateModel.getLevelByCount(pCurCount);
            int pLevel2 = paintStateModel.getLevelByCount(pCurCount - 1);
            if (pCurCount > 0 && pLevelNow > pLevel2)
            {
                pShowLevelUp = true;
                // Read by ShowRateUs after the popup waits below.
                recordStateModel.shouldShowRateUs = true;
                TallenorMainController.ShowPopup("MapLevelUpPopup", IModalMaskType.NonMasked, TallenorAudioID.None, false);
            }
            paintStateModel.curFinishedCount = 0;
        }

        while (TallenorMainController.isPopupShowing)
        {
            yield return new WaitForEndOfFrame();
        }

        // Notifications are registered after a level-up, followed by a 0.3 s pause.
        if (pShowLevelUp)
        {
            TallenorMainController.PluginManager.RegisterNotifications();
            yield return new WaitForSeconds(0.3f);
        }
        yield return new WaitForEndOfFrame();
        yield return new WaitForEndOfFrame();
        ShowRateUs();
        yield return new WaitForSeconds(1f);
        // The special offer goes only to non-subscribers on page 0 at the start of play. Page 0 is
        // checked again after waiting out popups, because the user may have switched pages
        // meanwhile. beginPlayGame is cleared even if the second check fails, so this runs once.
        if (!GlobalData.IsSubscriptionActive() && GlobalData.specialOfferCanOpen &&
            selectVoxelUiControl.CurPage == 0 && GlobalData.beginPlayGame)
        {
            while (TallenorMainController.isPopupShowing)
            {
                yield return new WaitForEndOfFrame();
            }
            yield return new WaitForEndOfFrame();
            if (selectVoxelUiControl.CurPage == 0) 
                TallenorMainController.ShowPopup<GameStoreSpecialOfferPop>("SpecialOffer", IModalMaskType.NonMasked,
                    TallenorAudioID.None);
            GlobalData.beginPlayGame = false;
        }
    }

    /// <summary>
    /// Subscribers skip the store and are marked done at UpdateVersion. Others see the store when
    /// the key is missing or below UpdateVersion. The record itself is written only when the popup
    /// closes, in OnPopupClose.
    /// </summary>
    private void CheckShowStoreFirst()
    {
        if (GlobalData.IsSubscriptionActive())
        {
            recordStateModel.SetData(showStorePopupFirst, UpdateVersion);
            TallenorGlobalData.m_GamePlayIsStarted = true;
            return;
        }

        
        if (!recordStateModel.HasKey(showStorePopupFirst) || recordStateModel.GetInt(showStorePopupFirst) < UpdateVersion)
        {
            // Analytics context is set before the store popup opens.
            GameDDNA.m_CurClickStoreItem = string.Format("Update {0} first promotion store", UpdateVersion);
            GameDDNA.curStoreName = "PromotionStore";
            GameDDNA.curStoreLocation = "MapScene";
            GameDDNA.curShopMissionType = "Promotion";
            TallenorMainStorePopManager.MiniStoreID = TallenorStoreID.FullVersion;

            // The popup name depends on screen shape, and with the A/B test on it gains a _BTest
            // suffix for any store type other than 0. Example: a tall screen in group B opens
            // Store_FirstSession_hightScreen_BTest.
            string popup = selectVoxelUiControl.isWidthScreen ? "Store_FirstSession" : "Store_FirstSession_hightScreen";

            if (GlobalData.enableABTest)
            {
                string pSpString = GlobalData.GetABTestStoreType == 0 ? string.Empty : "_BTest";              
                popup = string.Format("{0}{1}", popup, pSpString);

                GameDDNA.curStoreName = GlobalData.GetABTestStoreType == 0 ? "PromotionStore_ATest" : "PromotionStore_BTest";
            }
            TallenorMainController.ShowPopup(popup, IModalMaskType.NonMasked, TallenorAudioID.None, false);
        }
    }
    
    protected override void OnPopupClose(string key)
    {
        switch (key)
        {
            case "MapLevelUpPopup":
                selectVoxelUiControl.UpdateLevelText();
                break;
            // Re-lays out the pixel grid when a daily gift button exists.
            case "MapDailyRewardPopup":
                if(GlobalData.DailyGidtVoxelButton != null)
                {
                    selectVoxelUiControl.itemPixelGrid.UpdateUiLayout(true);
                }
                break;
            case "VideoGuidePopup":
                // Shows the grids again that the HideMapUi button hid.
                selectVoxelUiControl.itemPixelGrid.gameObject.SetActive(true);
                selectVoxelUiControl.paintVoxelGrid.gameObject.SetActive(true);
                break;
            case "MainStore":
            case "MainStore_BTest":
                // After either main store variant closes, the support-us popup is offered if the
                // first-session store has been recorded and GlobalData allows it. The close signal
                // is dispatched either way.
                if (recordStateModel.GetInt(showStorePopupFirst) > 0 && GlobalData.CanShowSupportUs())
                {
                    TallenorMainController.ShowPopup("SupportUsPopup", IModalMaskType.NonMasked, TallenorAudioID.None, false);
                }
                TallenorMainStorePopManager.closePopupDirectlySignal.Dispatch();  
                break;
            case "StoreFirstSession":
            case "Store_FirstSession":
            case "Store_FirstSession_hightScreen":
            case "Store_FirstSession_BTest":
            case "Store_FirstSession_hightScreen_BTest":
                // Recording UpdateVersion stops CheckShowStoreFirst from showing the store again
                // until UpdateVersion is raised above the stored value.
                recordStateModel.SetData(showStorePopupFirst, UpdateVersion);
                TallenorGlobalData.m_GamePlayIsStarted = true;
                break;
            case "MapSelectPaintTypePopup":
                // Marks the paint type as chosen. Together with the stored store version, this
                // enables the session-start dispatch in Start on later launches.
                recordStateModel.SetData(haveSelectTypeKey, 1);
                TallenorGlobalData.m_GamePlayIsStarted = true;
                if (!GlobalData.IsSubscriptionActive())
                {
                    sessionStartShowed = true;
                    psdkSessionStartSignal.Dispatch();
                }
                break;
            default:
                base.OnPopupClose(key);
                break;
        }
    }

    protected override void OnButtonClickWithButtonName(TallenorUINormalButton button, string pButtonName)
    {
        // Page buttons map to SetPage 0, 1 or 2. Other buttons open popups or toggle debug
        // display. Unknown names go to the base handler.
        switch (pButtonName)
        {
            case "SpecialOffer":
                TallenorMainController.ShowPopup("SpecialOffer", IModalMaskType.Masked, TallenorAudioID.None, false);
                break;
            
            case "MapDebugBtn":
                TallenorMainController.ShowPopup("VoxelDebugPopup", IModalMaskType.Masked, TallenorAudioID.None, false);
                // Sets the daily bonus time to one hour from now.
                recordStateModel.dailyBonusTime = UnbiasedTime.Instance.Now().AddHours(1);
                break;
            case "MapDebugBtnName":
                // Flips the global flag, then both grids refresh their name display from it.
                GlobalData.showDebugName = !GlobalData.showDebugName;
                selectVoxelUiControl.itemPixelGrid.SetDebugNameStatus();
                selectVoxelUiControl.paintVoxelGrid.SetDebugNameStatus();
                break;
            case "MapSettingBtn":
                TallenorMainController.ShowPopup("MapSettingPopup", IModalMaskType.NonMasked, TallenorAudioID.None, false);
                break;
            case "MapPageBtn0":
                selectVoxelUiControl.SetPage(0);
                break;
            case "MapPageBtn1":
                selectVoxelUiControl.SetPage(1);
                break;
            case "MapPageBtn2":
                selectVoxelUiControl.SetPage(2);
                break;
            case "MapSelectPixel":
                selectVoxelUiControl.SetPage(0);
                break;
            case "MapSelectVoxel":
                selectVoxelUiControl.SetPage(1);
                break;
            case "MapSelectImport":
                GameDDNA.DeltaDNA_UiInteraction("MapScene", "mapSelectImport");
                TallenorMainController.ShowPopup("MapImportTexturePopup", IModalMaskType.NonMasked, TallenorAudioID.None,
                    false);
                break;
            case "MapSelectLibrary":
                selectVoxelUiControl.SetPage(2);
                break;
            
            // The type-selection buttons dismiss the current popup before switching to page 0 for
            // 2D or page 1 for 3D.
            case "SelectType2D":
                removePopupSignal.Dispatch();
                selectVoxelUiControl.SetPage(0);
                break;
            case "SelectType3D":
                removePopupSignal.Dispatch();
                selectVoxelUiControl.SetPage(1);
                break;
            case "HideMapUi":
                selectVoxelUiControl.itemPixelGrid.gameObject.SetActive(false);
                selectVoxelUiControl.paintVoxelGrid.gameObject.SetActive(false);
                break;
            case "SettingBtnShare" :
                Debug.LogError("SSSSSaa");
                TallenorNativePlugins.ShareFileByNative("aaa \n a1a1a1a1", string.Empty, "https://m.onelink.me/ed3615ec", "cc", "image/png", true, "ddd");
                
                break;
            case "SettingBtnShare2" :
                TallenorNativePlugins.ShareFileByNative("aaa \nhttp://m.onelink.me/ed3615ec", string.Empty, string.Empty, "cc", "image/png", true, "ddd");

                break;
            case "TestDDNABtn":
                GlobalData.RequestEngagementStoreABTest();
                break;
            case "TestGetCrossBtn":
                break;
            default:
                base.OnButtonClickWithButtonName(button, pButtonName);
                break;
        }
    }

    void ShowRateUs()
    {
        // The panel is created only when rate-us is enabled and a level-up asked for it. It is
        // parented two levels above the banner parent.
        if (!recordStateModel.rateusEnabled) return;
        if (!recordStateModel.shouldShowRateUs) return;
        TallenorLoad.Instantiate("Panel_RateUSPop", selectVoxelUiControl.bannerUiParent.transform.parent.parent,  TallenorLoad.TransStayOption.Non);
    }
    
    void ShowVideoGuide()
    {
        _VoxelItemsParent.SetActive(false);
        _topUICanvas.SetActive(false);
    }
    void HideVideoGuide()
    {
        _VoxelItemsParent.SetActive(true);
        _topUICanvas.SetActive(true);
    }

    /// <summary>
    /// Static, so it keeps its value across loads of the map scene. It is set whenever the
    /// session-start signal is dispatched.
    /// </summary>
    private static bool sessionStartShowed = false;
    
    /// <summary>
    /// Back closes the collection popup first, then the all-categories popup. Returning true marks
    /// the press as handled, so the base handling runs only when neither is open.
    /// </summary>
    protected override bool OnBackButtonPress()
    {
        if (selectVoxelUiControl.collectionPopup.popupShowed)
        {
            selectVoxelUiControl.HideCollectionUis();
            return true;
        }
        
        if (selectVoxelUiControl.categoryAllPopup.popupShowed)
        {
            selectVoxelUiControl.HideCateAllUis();
            return true;
        }

        return base.OnBackButtonPress();
    }
}
