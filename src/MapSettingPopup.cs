/*
 * A settings popup with switches for sound, music and auto-scroll, plus links to rating, more
 * apps, privacy and terms, and debug controls. Each switch first flips the stored setting and then
 * redraws its visuals from that stored value, so the UI always mirrors the model. Init labels the
 * debug button and shows the debug panel from the god-mode flag, then draws every switch. It also
 * starts a coroutine that rewrites four time readouts every second. The tutorial-video button sets
 * a flag, and ClosePopup uses it to open the video selection popup after closing.
 */
using ZenmeNia;
using Game;
using System;
using System.Collections;
using System.Collections.Generic;
using TabTale;
using TabTale.Plugins.Ads;
using UnityEngine;
using UnityEngine.UI;

public class MapSettingPopup : GameGenericPopupBase
{
    public GameObject soundsUiThumb;
    public GameObject musicUiThumb;

    public GameObject soundsBgOn;
    public GameObject soundsBgOff;

    public GameObject musicBgOn;
    public GameObject musicBgOff;

    public GameObject scrollThumb;
    public GameObject scrollOn;
    public GameObject scrollOff;

    private RateUsService mRateUsService;

    public GameObject debugBtn;
    public Text testTimeText1;
    public Text testTimeText2;
    public Text testTimeText3;
    public Text testTimeText4;

    /// <summary>
    /// x is a switch thumb's local X in the off position and y its X in the on position. Both sound
    /// switches and the scroll switch use these values.
    /// </summary>
    public Vector2 thumbLimitVec = new Vector2(232f, 336);
    public TallenorUINormalButton signalUi;
    public GameObject debugPanel;
    private bool showSelectVideoPopup;

    [Inject]
    public SoundManager soundManager { get; set; }

    [Inject]
    public GameRecordStateModel recordStateModel { get; set; }

    [Inject]
    public IRateUsService rateUsService { get; set; }

    [Inject]
    public GameGlobalData globalData { get; set; }

    [Inject]
    public TabTale.NetworkCheck networkCheck { get; set; }

    protected override void Init()
    {
        base.Init();

        debugBtn.GetComponentInChildren<Text>().text = TallenorDebugSettingsData.Instance.IsGodModeEnabled ? "Debug On" : "Debug Off";

        // This is a direct cast, so an injected service of any other implementation throws
        // InvalidCastException here.
        mRateUsService = (RateUsService)rateUsService;
        
        InitUisByLayer(SoundLayer.Main);
        InitUisByLayer(SoundLayer.Music);
        debugPanel.SetActive(TallenorDebugSettingsData.Instance.IsGodModeEnabled);

        //init scroll
        InitScrollUiStatus();

        // The coroutine loops with no exit and stops only when Unity stops it, for example when
        // this object is disabled or destroyed.
        StartCoroutine(StartDayTime());
    }

	protected override void OnButtonClickWithButtonName (string buttonName)
	{
		switch (buttonName) {
		case "SettingBtnSounds":
			// The order matters: the mute state is changed before the redraw, because
			// InitUisByLayer reads it back from soundManager.
			SetSoundManagerByLayer (SoundLayer.Main);
			InitUisByLayer (SoundLayer.Main);
			break;
		case "SettingBtnMusic":
			SetSoundManagerByLayer (SoundLayer.Music);
			InitUisByLayer (SoundLayer.Music);
			break;
		case "SettingBtnScroll":
			ToggleAutoScroll ();
			InitScrollUiStatus ();
			break;
		case "SettingBtnRateus":
			// The rate result is reported and rateusEnabled is cleared in the record model.
			mRateUsService.DialogResultEvent(RateUsDialogResult.Rate, false);
			recordStateModel.rateusEnabled = false;
			break;
		case "SettingBtnGP":
            // The flag is checked in the ClosePopup override, which opens the video selection
            // popup after the base close.
            showSelectVideoPopup = true;
			CloseBtnClick();
			break;
		case "SettingBtnMoreapps":
			TallenorMainController.AdsControl.showMoreApps ();
			break;
		case "SettingBtnPrivacy":
			TallenorMainController.PluginManager.showPrivacyPolicy ();
			break;
		case "SettingBtnTerms":
			TallenorMainController.PluginManager.showTermsOfUs ();
			break;
        case "DebugToggle":
            TallenorDebugSettingsData.Instance.IsGodModeEnabled = !TallenorDebugSettingsData.Instance.IsGodModeEnabled;
			// The label is rebuilt from the flag after toggling, so it shows the new state.
			debugBtn.GetComponentInChildren<Text>().text = TallenorDebugSettingsData.Instance.IsGodModeEnabled ? "Debug On" : "Debug Off";
            break;
        case "MapDebugBtnAll":
            globalData.showAllVoxelDebug = !globalData.showAllVoxelDebug;
            break;
        case "SettingBtnChange2d":
            TallenorDebugSettingsData.Instance.IsDebugStoreMode = !TallenorDebugSettingsData.Instance.IsDebugStoreMode;
            break;
        default:
			base.OnButtonClickWithButtonName (buttonName);
			break;
		}
	}


    protected override void ClosePopup()
    {
        base.ClosePopup();
        if (showSelectVideoPopup)
        {
            TallenorMainController.ShowPopup("MapSelectTutorialVideoPopup", IModalMaskType.NonMasked, TallenorAudioID.None, false);
        }
    }



    private void InitUisByLayer(SoundLayer pLayer)
    {
        GameObject ui, bgOn, bgOff;
        // Any layer other than Main uses the music widgets.
        if (pLayer == SoundLayer.Main)
        {
            ui = soundsUiThumb;
            bgOn = soundsBgOn;
            bgOff = soundsBgOff;
        }
        else
        {
            ui = musicUiThumb;
            bgOn = musicBgOn;
            bgOff = musicBgOff;
        }
        // When muted, the thumb sits at thumbLimitVec.x, its first child is hidden and only the
        // off background shows. When unmuted, the thumb moves to thumbLimitVec.y and the on
        // visuals show.
        bool isOff = soundManager.IsLayerMuted(pLayer);

        float posX = isOff ? thumbLimitVec.x : thumbLimitVec.y;
        ui.transform.SetLocal_X(posX);
        ui.transform.GetChild(0).gameObject.SetActive(!isOff);

        bgOn.SetActive(!isOff);
        bgOff.SetActive(isOff);
    }

    private void SetSoundManagerByLayer(SoundLayer pLayer)
    {
        // The sound manager and the record model are updated together so the stored mute flag
        // matches the live layer.
        if (soundManager.IsLayerMuted(pLayer))
        {
            soundManager.UnMuteSoundLayer(pLayer);
            recordStateModel.SetLayerMuted(pLayer, false);
        }
        else
        {
            soundManager.MuteSoundLayer(pLayer);
            recordStateModel.SetLayerMuted(pLayer, true);
        }
    }

    private IEnumerator StartDayTime()
    {
        while (true)
        {
            TimeSpan pTimeSpan = recordStateModel.appDateTime - UnbiasedTime.Instance.UtcNow();

            // Times are written with the "_yyyyMMdd_HHmmss" pattern: an underscore, the date
            // digits, another underscore, then the time digits.
            testTimeText1.text = "记录时间：" + recordStateModel.appDateTime.ToString("_yyyyMMdd_HHmmss");

            testTimeText2.text = "Now时间：" + UnbiasedTime.Instance.Now().ToString("_yyyyMMdd_HHmmss");
            testTimeText3.text = "UtcNow时间：" + UnbiasedTime.Instance.UtcNow().ToString("_yyyyMMdd_HHmmss");
            // With a connection this row shows UnbiasedTime's UtcNow. Without one it shows "No
            // Internet".
            if (networkCheck.HasInternetConnection())
            {
                testTimeText4.text = "server时间：" + UnbiasedTime.Instance.UtcNow().ToString("_yyyyMMdd_HHmmss");
            }
            else
            {
                testTimeText4.text = "No Internet";
            }

            yield return new WaitForSeconds(1f);
        }
    }

    private void ToggleAutoScroll()
    {
        recordStateModel.enableAutoScroll = ! recordStateModel.enableAutoScroll;

    }

    private void InitScrollUiStatus()
    {
        bool curEnable = recordStateModel.enableAutoScroll;

        // An enabled auto-scroll puts the thumb at thumbLimitVec.y and shows the on background. A
        // disabled one uses x and the off background, the same layout as the sound switches.
        float posX = curEnable ? thumbLimitVec.y : thumbLimitVec.x;
        scrollThumb.transform.SetLocal_X(posX);
        scrollThumb.transform.GetChild(0).gameObject.SetActive(curEnable);
        scrollOn.SetActive(curEnable);
        scrollOff.SetActive(!curEnable);
    }
}
