using System.Linq;
using Game;
using UnityEngine;
using Xunit;
using Xunit.Abstractions;
using ZenmeNia;

namespace Tests
{
    public class MapPopupTests : GameTest
    {
        readonly ITestOutputHelper m_Out;

        public MapPopupTests(ITestOutputHelper output)
        {
            m_Out = output;
        }

        [Fact]
        public void ScratchD()
        {
            Start();
            EngineHost.LogEnabled = true;
            m_Out.WriteLine(Run("frames 200", "click Popup_Close", "frames 30", "click MapSettingBtn", "frames 30"));
            var tPop = Object.FindObjectsOfType<MapSettingPopup>().Single();
            m_Out.WriteLine("on " + tPop.soundsBgOn.activeSelf + tPop.musicBgOn.activeSelf + tPop.scrollOn.activeSelf + " " + tPop.debugBtn.GetComponentInChildren<UnityEngine.UI.Text>().text);
            m_Out.WriteLine(Run("click SettingBtnSounds", "click SettingBtnMusic", "click SettingBtnScroll", "click SettingBtnRateus", "click SettingBtnPrivacy", "click SettingBtnTerms", "click SettingBtnMoreapps", "click DebugToggle", "click SettingBtnChange2d"));
            m_Out.WriteLine("on " + tPop.soundsBgOn.activeSelf + tPop.musicBgOn.activeSelf + tPop.scrollOn.activeSelf + " " + tPop.debugBtn.GetComponentInChildren<UnityEngine.UI.Text>().text + TallenorDebugSettingsData.Instance.IsDebugStoreMode);
            m_Out.WriteLine(Run("click SettingBtnGP", "frames 30", "state", "click Select2dVideo", "frames 30", "state"));
            var tGuide = Object.FindObjectsOfType<VideoGuidePopup>().Single();
            m_Out.WriteLine("guide " + tGuide.m_GuideKey + " " + string.Join(",", tGuide._VideoPlayers.Select(v => v.isPlaying)));
            m_Out.WriteLine(Run("drag 900 1000 100 1000", "frames 5"));
            m_Out.WriteLine("guide " + tGuide.m_GuideKey + " " + string.Join(",", tGuide._VideoPlayers.Select(v => v.isPlaying)));
            m_Out.WriteLine(Run("back", "frames 30", "state"));
            m_Out.WriteLine("key " + PlayerPrefs.GetInt(VideoGuidePopup.GUIDEKEY_2D));
            Game = new Host.GameHost(DataDir);
            m_Out.WriteLine(Run("frames 200", "state", "click MapSettingBtn", "frames 30"));
            tPop = Object.FindObjectsOfType<MapSettingPopup>().Single();
            m_Out.WriteLine("on " + tPop.soundsBgOn.activeSelf + tPop.musicBgOn.activeSelf + tPop.scrollOn.activeSelf + " " + tPop.debugBtn.GetComponentInChildren<UnityEngine.UI.Text>().text);
            TallenorMainController.ShowPopup("MapSelectPaintTypePopup");
            m_Out.WriteLine(Run("frames 5", "state", "click SelectType2D", "frames 5", "state"));
            TallenorMainController.ShowPopup("MapSelectPaintTypePopup");
            m_Out.WriteLine(Run("frames 5", "state", "click SelectType3D", "frames 5", "state"));
        }

        [Fact]
        public void ScratchC()
        {
            Start();
            EngineHost.LogEnabled = true;
            m_Out.WriteLine(Run("frames 200", "click Popup_Close", "frames 30", "click 3x3", "frames 60", "click TurtorialBtnClose", "frames 30"));
            TallenorRoot.GetInstance<GameRecordStateModel>().NumberOfRemainingBucket = 0;
            m_Out.WriteLine(Run("click BucketButton", "frames 30"));
            m_Out.WriteLine("TEXT " + Object.FindObjectsOfType<BucketAdPopup>().Single().BucketAdText.text);
            m_Out.WriteLine(Run("click GetBuckets", "frames 30", "state", "click BucketButton", "frames 10", "state"));
            TallenorRoot.GetInstance<GameRecordStateModel>().NumberOfRemainingBucket = 0;
            m_Out.WriteLine(Run("click BucketButton", "frames 30", "click Popup_StoreClose", "frames 30", "state"));
        }

        [Fact]
        public void ScratchB()
        {
            Start();
            EngineHost.LogEnabled = true;
            m_Out.WriteLine(Run("frames 200", "click Popup_Close", "frames 30"));
            TabTale.NetworkCheck.Available = true;
            m_Out.WriteLine(Run("click flower", "frames 30", "state", "click Popup_Close", "frames 30"));
            TallenorRoot.GetInstance<GameRecordStateModel>().specialLockClickStore = System.DateTime.Now.AddDays(-1);
            m_Out.WriteLine(Run("click flower", "frames 30", "state", "click ToMainStore", "frames 30", "state", "click Popup_Close", "frames 30", "click PaintAfterRV", "frames 60", "state"));
            TabTale.NetworkCheck.Available = false;
        }
    }
}
