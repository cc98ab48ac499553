/*
 * Covers the map's popups with the host's text commands, together with the billing events and
 * engagement answers that reach the game's global data. Tests that need the network set
 * NetworkCheck.Available to true only inside try/finally, so later steps and tests run without it
 * again. Moving Record.specialLockClickStore a day into the past is what these tests do before a
 * locked tile is expected to bring the ad-or-store choice. Logged captures console output with
 * engine logging on for messages that Run does not print, such as failed purchases and opened
 * pages. Some tests restart with a new GameHost on the same DataDir to check what was saved.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Game;
using TabTale;
using TabTale.Plugins.PSDK;
using UnityEngine;
using Xunit;
using ZenmeNia;
using Object = UnityEngine.Object;

namespace Tests
{
    /// <summary>The map's popups from the start: locked items, buckets, settings, the video guide, the paint-type
    /// chooser, the store screens and the billing events.</summary>
    public class MapPopupTests : GameTest
    {
        /// <summary>
        /// Resolved on every access, so after a restart it reads the new host's data.
        /// </summary>
        static GameGlobalData Global => TallenorRoot.GetInstance<GameGlobalData>();

        static GameRecordStateModel Record => TallenorRoot.GetInstance<GameRecordStateModel>();

        static MapSelectVoxelUiControl Ui => Object.FindObjectsOfType<MapSelectVoxelUiControl>().Single();

        /// <summary>
        /// Finds the single open instance of a popup component; it throws when none or several are
        /// open.
        /// </summary>
        static T Open<T>() where T : Component => Object.FindObjectsOfType<T>().Single();

        /// <summary>Starts, runs past the logo and closes the first-run store.</summary>
        void Enter()
        {
            Start();
            Run("frames 200", "click Popup_StoreClose", "frames 30");
        }

        /// <summary>What the action prints and the game logs while it runs.</summary>
        string Logged(Func<string> action)
        {
            // The current writer is kept so it can be put back; until then, everything written to
            // the console goes into tLog.
            TextWriter tConsole = Console.Out;
            StringWriter tLog = new StringWriter();
            Console.SetOut(tLog);
            EngineHost.LogEnabled = true;
            try
            {
                // The action's own output comes first and the captured log after it, so a search
                // can match either.
                return action() + tLog;
            }
            finally
            {
                // Restored in finally so an assertion or exception inside the action does not
                // leave logging on or the console redirected for later tests.
                EngineHost.LogEnabled = false;
                Console.SetOut(tConsole);
            }
        }

        [Fact]
        public void ALockedItemNeedsTheNetworkThenAnAdUnlocksItForGoodWhileTheStoreStaysUnpaid()
        {
            Enter();
            // Without the network, a locked tile only shows the no-internet popup.
            Assert.Contains("popups: Popup_NoInternet", Run("click flower", "frames 10"));
            Run("click Popup_Close", "frames 30");
            NetworkCheck.Available = true;
            try
            {
                // For the first fourteen days the item opens the store itself, then the ad-or-store choice.
                Assert.Contains("popups: Store_Main", Run("click flower", "frames 30"));
                // The purchase fails with no owned product, and the store stays the only open
                // popup.
                Assert.Contains("purchase of com.norsano.voxelcoloring.weekly failed", Logged(() => Run("click BuyWeekly", "frames 5")));
                Assert.Equal(new[] { "Store_Main" }, TallenorMainController.OpenPopups);
                Run("click Popup_StoreClose", "frames 30");
                Record.specialLockClickStore = DateTime.Now.AddDays(-1);
                Assert.Contains("popups: SelectRVOrStoreModel", Run("click flower", "frames 30"));
                // From the choice, ToMainStore stacks the main store on top without closing the
                // choice.
                Assert.Contains("popups: SelectRVOrStoreModel, Store_Main", Run("click ToMainStore", "frames 30"));
                Run("click Popup_StoreClose", "frames 30");
                Assert.False(Global.IsSubscriptionActive());
                Assert.Empty(TallenorRoot.GetInstance<VoxelPaintStateModel>().rvUnlockList);
                // PaintAfterRV plays the ad, records flower in rvUnlockList and opens the 2D scene
                // with flower as the current item, all while no subscription is active.
                Assert.Contains("scene: Painting2dSceneManager", Run("click PaintAfterRV", "frames 60"));
                Assert.Equal(new[] { "flower" }, TallenorRoot.GetInstance<VoxelPaintStateModel>().rvUnlockList);
                Assert.Equal("flower", Global.curVoxelItem.itemName);
            }
            finally
            {
                NetworkCheck.Available = false;
            }
            // Left without painting, the unlock is still there after a restart.
            Game = new Host.GameHost(DataDir);
            // After a restart without the network, the tap opens the scene directly because the
            // unlock was saved.
            Assert.Contains("scene: Painting2dSceneManager", Run("frames 200", "click flower", "frames 60"));
        }

        [Fact]
        public void AWatchedAdUnlocksAnRvTileForTheRestOfTheSession()
        {
            Enter();
            // Star opens right away at first; after a return, ads are made not ready, and the tile
            // must still open without the network.
            Assert.Contains("scene: Painting2dSceneManager", Run("click star", "frames 60"));
            Run("click TurtorialBtnClose", "frames 20", "back", "frames 60");
            // Without a ready ad a locked RV tile would ask for the network.
            ((TabTale.Publishing.RewardedAds)TallenorRoot.GetInstance<TabTale.Publishing.IRewardedAds>()).Ready = false;
            Assert.Contains("scene: Painting2dSceneManager", Run("click star", "frames 60"));
        }

        [Fact]
        public void TheStoresRestoreOpenPagesShowDetailsAndCloseWhenAPurchaseGoesThrough()
        {
            Start();
            Run("frames 200");
            string tLog = Logged(() => Run("click GetFullVersion", "frames 30", "click Restore", "click Privacy", "click Terms", "click Popup_StoreDetail"));
            foreach (string tLine in new[] { "restore found nothing", "privacy policy", "terms of use" })
            {
                Assert.Contains(tLine, tLog);
            }
            Assert.True(Open<StoreMainScreenSize>().detailContentParentParent.gameObject.activeSelf);
            Assert.Equal(new[] { "Store_FirstSession_hightScreen", "Store_Main" }, TallenorMainController.OpenPopups);
            PsdkBillingService.Instance.SetOwnedForTest("com.norsano.voxelcoloring.yearly");
            Run("frames 30");
            Assert.Empty(TallenorMainController.OpenPopups);
            Assert.True(Global.IsSubscriptionActive());
        }

        [Fact]
        public void WithoutAReadyAdTheRvItemIsSoldLikeAnIapOneAndPaintAfterRvDoesNothing()
        {
            Enter();
            ((TabTale.Publishing.RewardedAds)TallenorRoot.GetInstance<TabTale.Publishing.IRewardedAds>()).Ready = false;
            Assert.Contains("popups: Popup_NoInternet", Run("click star", "frames 10"));
            Run("click Popup_Close", "frames 30");
            NetworkCheck.Available = true;
            try
            {
                Record.specialLockClickStore = DateTime.Now.AddDays(-1);
                Assert.Contains("popups: SelectRVOrStoreModel", Run("click star", "frames 30"));
                // PaintAfterRV with no ad ready opens no scene and unlocks nothing.
                Assert.DoesNotContain("scene:", Run("click PaintAfterRV", "frames 60"));
                Assert.Empty(TallenorRoot.GetInstance<VoxelPaintStateModel>().rvUnlockList);
            }
            finally
            {
                NetworkCheck.Available = false;
            }
        }

        [Fact]
        public void TheBucketPopupTellsTheRewardAndItsAdAddsThatManyBuckets()
        {
            Enter();
            Run("click 3x3", "frames 60", "click TurtorialBtnClose", "frames 30");
            // With no buckets left, the bucket button opens the ad popup, whose text states the
            // reward of 2.
            Record.NumberOfRemainingBucket = 0;
            Assert.Contains("popups: BucketAdPopup", Run("click BucketButton", "frames 30"));
            Assert.Equal("Watch a video to get 2 buckets", Open<BucketAdPopup>().BucketAdText.text);
            // The reward ad adds exactly the two stated buckets and closes the popup.
            Assert.Contains("buckets: 2", Run("click GetBuckets", "frames 30", "state"));
            Assert.Empty(TallenorMainController.OpenPopups);
            Record.NumberOfRemainingBucket = 0;
            Run("click BucketButton", "frames 30");
            // GetFullVersion stacks the main store over the bucket popup; closing both without
            // buying leaves buckets at 0.
            Assert.Contains("popups: BucketAdPopup, Store_Main", Run("click GetFullVersion", "frames 30"));
            Run("click Popup_StoreClose", "frames 30");
            Assert.Contains("buckets: 0", Run("click Popup_StoreClose", "frames 30", "state"));
            Assert.Empty(TallenorMainController.OpenPopups);
        }

        [Fact]
        public void SettingsFlipAndKeepTheTogglesReportRateUsOpenPagesAndLeadToTheGuides()
        {
            Enter();
            Run("click MapSettingBtn", "frames 30");
            MapSettingPopup tPopup = Open<MapSettingPopup>();
            // Defaults: sounds and music on, scroll off, and rate-us enabled.
            Assert.True(tPopup.soundsBgOn.activeSelf && tPopup.musicBgOn.activeSelf && tPopup.scrollOff.activeSelf && Record.rateusEnabled);
            string tLog = Logged(() => Run("click SettingBtnSounds", "click SettingBtnMusic", "click SettingBtnScroll", "click SettingBtnRateus",
                "click SettingBtnPrivacy", "click SettingBtnTerms", "click SettingBtnMoreapps", "click DebugToggle"));
            // Each toggle flips once; tapping Rate us turns rateusEnabled off, and the link
            // buttons only write their page names to the log.
            Assert.True(tPopup.soundsBgOff.activeSelf && tPopup.musicBgOff.activeSelf && tPopup.scrollOn.activeSelf && !Record.rateusEnabled);
            foreach (string tLine in new[] { "RateUs: Rate", "privacy policy", "terms of use", "more apps" })
            {
                Assert.Contains(tLine, tLog);
            }
            Assert.True(TallenorDebugSettingsData.Instance.IsGodModeEnabled);
            Assert.Equal("Debug On", tPopup.debugBtn.GetComponentInChildren<UnityEngine.UI.Text>().text);
            // The debug panel, with the 2D switch and the debug clocks, shows from the next opening in god mode.
            Assert.StartsWith("error: click SettingBtnChange2d", Run("click SettingBtnChange2d"));
            Assert.DoesNotContain("text testTimeText1", Run("state"));
            Assert.Contains("text testTimeText1", Run("click Popup_Close", "frames 30", "click MapSettingBtn", "frames 30", "click SettingBtnChange2d", "state"));
            // The 2D switch also turns on the debug store mode.
            Assert.True(TallenorDebugSettingsData.Instance.IsDebugStoreMode);
            Assert.Contains("popups: MapSelectTutorialVideoPopup", Run("click SettingBtnGP", "frames 30"));

            Game = new Host.GameHost(DataDir);
            Run("frames 200", "click MapSettingBtn", "frames 30");
            tPopup = Open<MapSettingPopup>();
            // After a restart the flipped toggles, the muted music layer and NeverShow are all
            // read back from saved state.
            Assert.True(tPopup.soundsBgOff.activeSelf && tPopup.musicBgOff.activeSelf && tPopup.scrollOn.activeSelf);
            Assert.True(TallenorRoot.GetInstance<SoundManager>().IsLayerMuted(SoundLayer.Music));
            Assert.True(((RateUsService)TallenorRoot.GetInstance<IRateUsService>()).NeverShow);
        }

        [Fact]
        public void TheGuideHidesTheMapPlaysEachPagesVideoAndOnlyItsCloseButtonRecordsIt()
        {
            Enter();
            Run("click MapSettingBtn", "frames 30", "click SettingBtnGP", "frames 30", "click Select2dVideo", "frames 30");
            VideoGuidePopup tGuide = Open<VideoGuidePopup>();
            // Select2dVideo opens the guide with the 2D key and hides the map grid while it plays.
            Assert.Equal(VideoGuidePopup.GUIDEKEY_2D, tGuide.m_GuideKey);
            Assert.False(Ui.itemPixelGrid.gameObject.activeInHierarchy);
            Assert.True(tGuide._VideoPlayers[0].isPlaying);
            // A leftward drag moves to the second page and plays only its video; a rightward drag
            // goes back to the first.
            Run("drag 900 1000 100 1000");
            Assert.True(tGuide._VideoPlayers[1].isPlaying && !tGuide._VideoPlayers[0].isPlaying);
            Run("drag 100 1000 900 1000");
            Assert.True(tGuide._VideoPlayers[0].isPlaying && !tGuide._VideoPlayers[1].isPlaying);
            Run("click TurtorialBtnClose", "frames 30");
            // The close button stores 1 under the guide's key in PlayerPrefs and destroys the
            // guide; leaving through back stores nothing, as the 3D key's 0 shows.
            Assert.Equal(1, PlayerPrefs.GetInt(VideoGuidePopup.GUIDEKEY_2D));
            Assert.Empty(Object.FindObjectsOfType<VideoGuidePopup>());
            Assert.True(Ui.itemPixelGrid.gameObject.activeInHierarchy);

            Run("click MapSettingBtn", "frames 30", "click SettingBtnGP", "frames 30", "click Select3dVideo", "frames 30");
            Assert.Equal(VideoGuidePopup.GUIDEKEY_3D, Open<VideoGuidePopup>().m_GuideKey);
            Assert.Contains("back handled", Run("back", "frames 30"));
            Assert.Empty(Object.FindObjectsOfType<VideoGuidePopup>());
            Assert.Equal(0, PlayerPrefs.GetInt(VideoGuidePopup.GUIDEKEY_3D));
        }

        [Fact]
        public void ThePaintTypeChooserClosesOnAChoiceAndSetsThePage()
        {
            Enter();
            // Nothing on the map opens the chooser (its flag in PrepareAssets is never set), so it is opened as the map would.
            TallenorMainController.ShowPopup("MapSelectPaintTypePopup");
            // Choosing 3D closes the chooser, switches to page 1 and stores 1 under
            // haveSelectTypeKey.
            Run("click SelectType3D", "frames 5");
            Assert.Empty(TallenorMainController.OpenPopups);
            Assert.Equal(1, Ui.CurPage);
            Assert.Equal(1, Record.GetInt("haveSelectTypeKey"));
            TallenorMainController.ShowPopup("MapSelectPaintTypePopup");
            Assert.Contains("grid: AllPixel", Run("click SelectType2D", "frames 5", "state"));
            Assert.Equal(0, Ui.CurPage);
            Assert.Empty(TallenorMainController.OpenPopups);
        }

        [Theory]
        [InlineData(1536, 2048, "Store_FirstSession", 0.75f, 0.8f, 7f)]
        [InlineData(1080, 1920, "Store_FirstSession_hightScreen", 0.9f, 1.6f, -165f)]
        public void StoreScreensTakeTheLayoutOfTheScreenShape(int width, int height, string firstStore, float iconScale, float headerScale, float weeklyY)
        {
            Start(width, height);
            Run("frames 200");
            // Which first-session store opens depends on the screen shape; the theory rows pair
            // each shape with its icon scale, header scale and weekly button y.
            Assert.Equal(new[] { firstStore }, TallenorMainController.OpenPopups);
            Assert.Equal(iconScale, Open<StoreFirstSessionScreen>().iconImage.rectTransform.localScale.x);
            Run("click Popup_StoreClose", "frames 30", "click SpecialOffer", "frames 30", "click SpecialOfferBuy", "frames 30");
            // The special offer's store sells the offer in the weekly place.
            Assert.Contains("purchase of com.norsano.voxelcoloring.weekly1 failed", Logged(() => Run("click BuyWeekly", "frames 5")));
            StoreMainScreenSize tMain = Open<StoreMainScreenSize>();
            Assert.Equal(headerScale, tMain.headerIcon.localScale.x);
            Assert.Equal(weeklyY, tMain.buyWeeklyBtn.localPosition.y);
            // The star particle shows only on screens wider than 1080 pixels.
            Assert.Equal(width > 1080, tMain.particleStarWidth.activeSelf);
            // Nothing in the game opens the x-days screen; its prefab is made and injected as its container would.
            StoreMainStorexdaysScreen tDays = TallenorLoad.Instantiate<StoreMainStorexdaysScreen>("StoreMainStorexdaysScreen", null);
            // Injection is what triggers the screen's layout, which two frames then apply; it must
            // match the main store's layout.
            TallenorRoot.Inject(tDays);
            Run("frames 2");
            Assert.Equal(headerScale, tDays.headerIcon.localScale.x);
            Assert.Equal(weeklyY, tDays.buyWeeklyBtn.localPosition.y);
            Assert.Equal(width > 1080, tDays.particleStarWidth.activeSelf);
        }

        [Fact]
        public void BillingEventsReachTheGlobalDataAndASubscriptionReachesTheViewsListening()
        {
            // An earlier session had no ads; billing now says unpaid.
            Directory.CreateDirectory(DataDir);
            // A saved noAds flag from an earlier session, which the unpaid billing status must
            // override.
            File.WriteAllText(Path.Combine(DataDir, "SettingsState.json"), "{\"noAds\":true}");
            string tLog = Logged(() =>
            {
                // The host is created inside Logged with logging on, so the start-up billing
                // events are captured.
                Game = new Host.GameHost(DataDir, log: true);
                return Run("frames 200", "click Popup_StoreClose", "frames 30");
            });
            Assert.Contains("subscriptionStatus {status=FREE, type=None}", tLog);
            Assert.False(Global.IsSubscriptionActive());
            Assert.False(TallenorRoot.GetInstance<SettingsStateModel>().NoAds);
            // For a non-subscriber the store banner 4 is present in the carousel.
            Assert.Contains(Object.FindObjectsOfType<MapBannerItem>(), b => b.name == "Banner_map_banner_4");

            NetworkCheck.Available = true;
            try
            {
                Record.specialLockClickStore = DateTime.Now.AddDays(-1);
                Run("click flower", "frames 30");
            }
            finally
            {
                NetworkCheck.Available = false;
            }
            // The choice popup's ad button is visible while no subscription is owned.
            Transform tRvButton = Open<RVOrStorePop>().transform.Find("m_RvButton");
            Assert.True(tRvButton.gameObject.activeSelf);
            tLog = Logged(() =>
            {
                PsdkBillingService.Instance.SetOwnedForTest("com.norsano.voxelcoloring.monthly");
                // The button hides as soon as the owned state is set, before any frame runs, so
                // the views update straight from the subscription event.
                Assert.False(tRvButton.gameObject.activeSelf);
                return Run("frames 30");
            });
            // Only the monthly product counts as purchased; weekly stays false.
            Assert.True(Global.IsSubscriptionActive() && Global.IsPurchased(TallenorStoreID.Monthly) && !Global.IsPurchased(TallenorStoreID.Weekly));
            Assert.Contains("freeTrialStarted {productID=com.norsano.voxelcoloring.monthly", tLog);
            // The free-trial and zero-price transaction events are logged for the monthly product.
            Assert.Contains("transaction {price=0, currency=USD, productID=com.norsano.voxelcoloring.monthly", tLog);
            // The ad-or-store choice closes on the purchase.
            Assert.Empty(TallenorMainController.OpenPopups);
            // The subscription closes the choice popup and removes the store banner from the
            // carousel.
            Assert.DoesNotContain(Object.FindObjectsOfType<MapBannerItem>(), b => b.name == "Banner_map_banner_4");

            // The store A/B decision arrives as an engagement answer (there is no analytics server to send one).
            var tAnswer = new Dictionary<string, object> { { "parameters", new Dictionary<string, object> { { "storeABTesting", "MIDDLE_WEEKLY" } } } };
            // The engagement event is a private field of the event system, read through reflection
            // and invoked directly as a delegate.
            var tEvent = (Action<string, object>)typeof(PsdkEventSystem).GetField("OnRequestEngagementCompleteEvent", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic)
                .GetValue(PsdkSingleton<PsdkEventSystem>.Instance);
            tEvent("Store A/B Testing Decision Point", tAnswer);
            Assert.True(Global.haveEngagementResult);
            // The MIDDLE_WEEKLY answer in the parameters maps to store type 1 and sets
            // haveEngagementResult.
            Assert.Equal(1, Global.GetABTestStoreType);
        }
    }
}
