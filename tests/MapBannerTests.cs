/*
 * Drives the map scene through the test host. Each Run call feeds text commands (frames, click,
 * drag, back) and returns the printed output, and the assertions search that output for markers
 * such as "popups:", "scene:", "error:" and "exception". The static properties query the live
 * scene and the TallenorRoot instances again on every access. After a test assigns a new GameHost
 * on the same DataDir, they therefore read the restarted game together with what it saved. Tests
 * call Start, then Enter, and change record fields such as the app version or the promotion time
 * before running frames, so the map acts on the change. Import, Drag, Shown and Tiles prepare
 * files and read back what the carousel and the grids show.
 */
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using Game;
using TabTale.Plugins.PSDK;
using UnityEngine;
using UnityEngine.UI;
using Xunit;
using ZenmeNia;
using Object = UnityEngine.Object;

namespace Tests
{
    /// <summary>The map's promo banners, promotion window, imported pictures, painting-scene banner ads and UI helpers.</summary>
    public class MapBannerTests : GameTest
    {
        /// <summary>
        /// Single throws when the scene holds no map UI control or more than one, so this fails
        /// fast while a scene change is still in progress.
        /// </summary>
        static MapSelectVoxelUiControl Ui => Object.FindObjectsOfType<MapSelectVoxelUiControl>().Single();

        /// <summary>
        /// Resolved on every access rather than cached, so after a restart it returns the new
        /// host's instance, not the disposed one.
        /// </summary>
        static GameGlobalData Global => TallenorRoot.GetInstance<GameGlobalData>();

        static GameRecordStateModel Record => TallenorRoot.GetInstance<GameRecordStateModel>();

        static bool Listed(string item)
        {
            // True when any row of the 2D grid lists the item, whichever category holds it.
            return Ui.itemPixelGrid.childVoxelCates.Any(c => c.childVoxelItems.Any(h => h.itemName == item));
        }

        /// <summary>Runs past the logo and closes the first-run store.</summary>
        string Enter()
        {
            // The 200 frames cover the logo and the map's start-up; the output of all three
            // commands is returned as one string for the caller to search.
            return Run("frames 200", "click Popup_StoreClose", "frames 30");
        }

        /// <summary>Drags by dx, dy pixels from where the object is on screen.</summary>
        string Drag(Component on, float dx, float dy)
        {
            // The object's world position is converted to screen pixels so the drag starts on it;
            // a negative dx drags left.
            Vector3 tFrom = Camera.main.WorldToScreenPoint(on.transform.position);
            // InvariantCulture keeps '.' as the decimal separator on any machine locale, so the
            // drag command always parses. The trailing 30 frames let the snap or scroll settle
            // before the caller reads positions.
            return Run(string.Format(CultureInfo.InvariantCulture, "drag {0} {1} {2} {3}", tFrom.x, tFrom.y, tFrom.x + dx, tFrom.y + dy), "frames 30");
        }

        /// <summary>The banner in the strip's centre, checking that its dot alone is lit.</summary>
        static string Shown()
        {
            Transform tGrid = Ui.bannerUiGrid;
            // The centred banner is the child whose local x lies within one unit of zero; Single
            // fails if the strip is caught mid-move with no such child.
            int tIndex = Enumerable.Range(0, tGrid.childCount).Single(i => Mathf.Abs(tGrid.GetChild(i).localPosition.x) < 1);
            // Takes the colour of each dot's Image in child order, so the dots must be ordered
            // like the banners.
            Color[] tDots = Enumerable.Range(0, Ui.bannerPointParent.childCount).Select(i => Ui.bannerPointParent.GetChild(i).GetComponentInChildren<Image>().color).ToArray();
            // A dot counts as lit when its blue channel is exactly 1. The whole sequence is
            // compared, so this fails if the centred banner's dot is dark or if any other dot is
            // also lit.
            Assert.Equal(Enumerable.Range(0, tDots.Length).Select(i => i == tIndex), tDots.Select(c => c.b == 1f));
            return tGrid.GetChild(tIndex).name;
        }

        /// <summary>Imports pictures mine0.. as the import screen would: their file and icon under the data folder (all
        /// drawn from one), then the import.</summary>
        void Import(int count)
        {
            // Every imported item points at the same two files, so they are copied once under
            // fixed names; overwrite is true, so calling Import again is harmless.
            Directory.CreateDirectory(Path.Combine(DataDir, "import"));
            string tPixel = Path.Combine(EngineHost.ProjectRoot, "Assets", "StreamingAssets", "pixel", "heart");
            File.Copy(tPixel + ".json", Path.Combine(DataDir, "import", "mine.json"), true);
            File.Copy(tPixel + ".png", Path.Combine(DataDir, "import", "mine.png"), true);
            for (int i = 0; i < count; i++)
            {
                // Names run mine0 to mine(count-1) on each call, so two calls of Import(1) both
                // add mine0, which is how the deletion test checks duplicate handling.
                Global.AddNewImportPixel(new VoxelItemHolder { itemName = "mine" + i, isImport = true, itemType = 1, fileLocalPath = "/import/mine.json", iconLocalPath = "/import/mine.png", colorNum = 2 });
            }
        }

        /// <summary>The numbers of the tiles in a grid or row: mineN and promo_flower_N are N, promo_flower is 1.</summary>
        static int[] Tiles(Component grid)
        {
            // The number comes from the name: "mine12" gives 12 after its four-letter prefix,
            // "promo_flower_7" gives 7 after the 13 characters of "promo_flower_", and the bare
            // "promo_flower" counts as 1. Any other name makes int.Parse throw.
            // GetComponentsInChildren skips inactive tiles by default, so only tiles currently
            // built in view are counted.
            return grid.GetComponentsInChildren<MapSelectVoxelButton>().Select(b => b.curItemHolder.itemName).Select(n => n.StartsWith("mine") ? int.Parse(n.Substring(4)) : n == "promo_flower" ? 1 : int.Parse(n.Substring(13))).OrderBy(i => i).ToArray();
        }

        [Fact]
        public void BannerCarouselSnapsToADragStepsByItselfAndATapActsByItsType()
        {
            Start();
            Enter();
            Transform tGrid = Ui.bannerUiGrid;
            // The strip's child order the map is expected to build; banner 5 is absent because no
            // promotion is running yet.
            Assert.Equal(new[] { "Banner_map_banner_6", "Banner_map_banner_1", "Banner_map_banner_4", "Banner_map_banner_3" },
                Enumerable.Range(0, tGrid.childCount).Select(i => tGrid.GetChild(i).name));
            // Banner 4 is tapped while centred at start-up and opens the main store.
            Assert.Contains("popups: Store_Main", Run("click Banner_map_banner_4"));
            Run("click Popup_StoreClose", "frames 30");
            string tFirst = Shown();
            // A 300-pixel drag to the left goes past the snap threshold, so the next banner must
            // settle in the centre.
            Assert.DoesNotContain("exception", Drag(Ui.bannerUiParent.transform, -300, 0));
            string tSecond = Shown();
            Assert.NotEqual(tFirst, tSecond);
            // A 40-pixel drag is too short to change banners, so the strip springs back to the
            // same one.
            Drag(Ui.bannerUiParent.transform, -40, 0);
            Assert.Equal(tSecond, Shown());
            Drag(Ui.bannerUiParent.transform, 300, 0);
            Assert.Equal(tFirst, Shown());
            // After 150 idle frames the carousel has advanced one step by itself, from the first
            // banner to the second.
            Run("frames 150");
            Assert.Equal(tSecond, Shown());

            // Only the banner on screen is taken.
            Assert.StartsWith("error: click " + tFirst, Run("click " + tFirst));
            // The second banner opens the category page, and this page shows the 3d row.
            Run("click " + tSecond, "frames 5");
            Assert.True(Ui.categoryAllPopup.popupShowed);
            Assert.Equal("3d", Ui.categoryAllPopup.curCategory.selfCate);
        }

        [Fact]
        public void PromotionPicturesHideInTheWindowAfterAnUpdateAndShowWhenItEnds()
        {
            Start();
            Enter();
            Assert.True(Listed("promo_flower"));
            Assert.DoesNotContain(Ui.itemPixelGrid.childVoxelCates.Single(c => c.selfCate == "new").childVoxelItems, h => h.itemName == "promo_flower");

            // An earlier recorded app version plus a restart on the same data makes the new host
            // treat this start as an update, which is expected to open the promotion window and
            // take promo_flower out of the rows.
            Record.AppVersion = "0.0.5";
            Game = new Host.GameHost(DataDir);
            Assert.Contains("popups: MapPromotionImagesPopup", Run("frames 200"));
            Assert.False(Listed("promo_flower"));
            Run("click Popup_Close", "frames 30");
            // The carousel steps twice to the promotion banner, last in the strip.
            Assert.Contains("popups: MapPromotionImagesPopup", Run("frames 300", "click Banner_map_banner_5"));
            Run("click Popup_Close", "frames 5");

            // Putting the promotion's end one second in the past ends the window; the 31 frames
            // give the map time to notice.
            Record.promotionImagesTime = DateTime.Now.AddSeconds(-1);
            Run("frames 31");
            // Once the promotion ends, the picture is listed in the new row with its new flag set,
            // and its banner has left the strip.
            Assert.True(Ui.itemPixelGrid.childVoxelCates.Single(c => c.selfCate == "new").childVoxelItems.Single(h => h.itemName == "promo_flower").isNew);
            Assert.Null(Ui.bannerUiGrid.Find("Banner_map_banner_5"));
        }

        [Fact]
        public void AnImportedPictureIsKeptListedOpensAndGoesWithItsFilesWhenDeleted()
        {
            Start();
            Enter();
            // Importing mine0 twice must still save a single entry in importPixelConfig.json.
            Import(1);
            Import(1);
            Assert.Single(LitJson.JsonMapper.ToObject<System.Collections.Generic.List<VoxelItemHolder>>(File.ReadAllText(Path.Combine(DataDir, "importPixelConfig.json")), false));
            // Dispatching the import signal with the saved item is how the import screen opens a
            // picture; the 2D painting scene must follow.
            Global.importNewPixelSignal.Dispatch(Global.importItemList[0]);
            Assert.Contains("scene: Painting2dSceneManager", Run("frames 60"));

            Game = new Host.GameHost(DataDir);
            Enter();
            Run("click MapPageBtn2", "frames 5");
            // After a restart, the My Art tile for mine0 shows its icon loaded from the copied
            // file, whose texture width the test expects to be 8.
            Assert.Equal(8, Ui.paintVoxelGrid.GetComponentsInChildren<MapSelectVoxelButton>().Single(b => b.curItemHolder.itemName == "mine0").curUiHandle.contentImage.texture.width);
            string tOut = Run("click mine0", "frames 60");
            Assert.Contains("scene: Painting2dSceneManager", tOut);
            Assert.DoesNotContain("exception", tOut);
            Assert.Equal("mine0", Global.curVoxelItem.itemName);

            Game = new Host.GameHost(DataDir);
            Enter();
            // DeleteBtn only opens the confirm panel; the item is removed only by
            // DeletePanelBtnOK.
            Run("click MapPageBtn2", "frames 5", "click DeleteBtn", "click DeletePanelBtnOK");
            Assert.Empty(Ui.paintVoxelGrid.childVoxelItems);
            Assert.Equal("[]", File.ReadAllText(Path.Combine(DataDir, "importPixelConfig.json")));
            // Both shared files must be gone after the delete, not just the config entry.
            Assert.False(File.Exists(Path.Combine(DataDir, "import", "mine.png")) || File.Exists(Path.Combine(DataDir, "import", "mine.json")));
        }

        [Fact]
        public void APaintingSceneShowsTheBannerToANonSubscriberAndMovesItsLayoutClearUntilItHides()
        {
            Start();
            Enter();
            int tShown = 0, tHidden = 0;
            PsdkEventSystem tEvents = PsdkSingleton<PsdkEventSystem>.Instance;
            // Counters on the billing-ad events show that each painting scene raises exactly one
            // show and one hide.
            tEvents.onBannerShownEvent += () => tShown++;
            tEvents.onBannerHiddenEvent += () => tHidden++;
            Run("click heart", "frames 90");
            Transform tLayout = Object.FindObjectsOfType<BannerAdsUiLayoutAdjustor>().Single().transform;
            // A slim screen's band is 0.109 of its height, in canvas units.
            Assert.Equal(-1920 * 0.10909092f, tLayout.localPosition.y, 1);
            Assert.Equal(1, tShown);
            // Closing the guide and going back to the map must hide the banner and return the
            // layout to y 0.
            Assert.Contains("scene: MapSceneManager", Run("click TurtorialBtnClose", "frames 20", "back", "frames 90"));
            Assert.Equal(0f, tLayout.localPosition.y);
            Assert.Equal((1, 1), (tShown, tHidden));
            // The 3D scene's top bar is pushed down by the ad's height (150 device pixels at 480 dpi) and a margin.
            Run("click 3x3", "frames 90");
            RectTransform tTop = Object.FindObjectsOfType<BannersManager>().Single().topTrans;
            // The expected offset works out to -(450 + 80) = -530, checked to one decimal.
            Assert.Equal(-(150 * 3 + 80f), tTop.offsetMax.y, 1);
            Run("click TurtorialBtnClose", "frames 20", "click Common_Back", "frames 90");
            Assert.Equal(0f, tTop.offsetMax.y);
            Assert.Equal((2, 2), (tShown, tHidden));

            // With the monthly subscription owned, the next painting scene shows no banner: the
            // layout stays at 0 and the shown count stays at 2.
            PsdkBillingService.Instance.SetOwnedForTest("com.norsano.voxelcoloring.monthly");
            Assert.Contains("scene: Painting2dSceneManager", Run("frames 30", "click heart", "frames 90"));
            Assert.Equal(0f, Object.FindObjectsOfType<BannerAdsUiLayoutAdjustor>().Single().transform.localPosition.y);
            Assert.Equal(2, tShown);
        }

        [Fact]
        public void OnAWideScreenRowsAndThePaintedGridKeepOnlyTheTilesInViewAsTheyScroll()
        {
            // A 1536×2048 screen is wider than the default shape, so the map's root is scaled to
            // 0.9.
            Start(1536, 2048);
            Enter();
            Assert.Equal(new Vector3(0.9f, 0.9f, 1), Ui.transform.parent.localScale);
            // Thirty imported pictures; an update whose promotion window is over puts the eleven promotion pictures in the new row.
            Import(30);
            Record.AppVersion = "0.0.5";
            Game = new Host.GameHost(DataDir, 1536, 2048);
            Record.promotionImagesTime = DateTime.Now.AddSeconds(-1);
            Run("frames 200");
            MapSelectVoxelCategory tNew = Ui.itemPixelGrid.childVoxelCates.Single(c => c.selfCate == "new");
            // Of the eleven promotion pictures only tiles 1 to 10 are built at first; the rest lie
            // past the window's right edge.
            Assert.Equal(Enumerable.Range(1, 10), Tiles(tNew));
            float tRowY = tNew.contentGrid.transform.localPosition.y;
            // A window whose left edge falls in the first half of a column leaves out that whole column.
            Assert.DoesNotContain("exception", Drag(tNew.childVoxelBtns[0], -300, 0));
            // After 300 pixels left, columns 1 and 2 are dropped and 11 comes in, giving 3 to 11.
            Assert.Equal(Enumerable.Range(3, 9), Tiles(tNew));
            Drag(tNew.childVoxelBtns[0], -400, 0);
            // A further 400 pixels leaves 5 to 11, seven tiles. The row's y must not move, since a
            // horizontal drag only scrolls that row.
            Assert.Equal(Enumerable.Range(5, 7), Tiles(tNew));
            Assert.Equal(tRowY, tNew.contentGrid.transform.localPosition.y);

            Run("click MapPageBtn2", "frames 5");
            // My Art first builds tiles 0 to 23 of the thirty imports; an upward drag of 1200
            // pixels drops 0 to 3 and brings in the rest, giving 4 to 29.
            Assert.Equal(Enumerable.Range(0, 24), Tiles(Ui.paintVoxelGrid));
            Drag(Ui.paintVoxelGrid.childVoxelBtns[0], 0, 1200);
            Assert.Equal(Enumerable.Range(4, 26), Tiles(Ui.paintVoxelGrid));
        }

        [Fact]
        public void SpringSpriteFramesAndBulletPoolsWorkAsPrefabs()
        {
            Start();
            GameObject tPanel = new GameObject("Panel");
            int tDone = 0;
            // SpringPanel moves a bare object to (100,0,0) with strength 10 and calls onFinished
            // when it arrives.
            SpringPanel.Begin(tPanel, new Vector3(100, 0, 0), 10).onFinished = () => tDone++;
            Run("frames 30");
            // After 30 frames the panel must sit exactly on the target, have called back once, and
            // have disabled itself.
            Assert.True(tPanel.transform.localPosition == new Vector3(100, 0, 0) && tDone == 1 && !tPanel.GetComponent<SpringPanel>().enabled);

            Image tImage = ((GameObject)Object.Instantiate(Resources.Load<GameObject>("SpriteChangeAnimation"))).GetComponent<Image>();
            System.Collections.Generic.List<float> tFrames = new System.Collections.Generic.List<float>();
            for (int i = 0; i < 16; i++)
            {
                Run("frames 1");
                // A width is recorded only when it differs from the last one recorded, so tFrames
                // holds the sequence of sprite changes, not one entry per frame.
                if (tFrames.Count == 0 || tFrames[tFrames.Count - 1] != tImage.sprite.rect.width)
                {
                    tFrames.Add(tImage.sprite.rect.width);
                }
            }
            // The animation steps through widths 4, 6, 8 and then wraps to 4, and the image is
            // resized to match the current sprite.
            Assert.Equal(new[] { 4f, 6f, 8f, 4f }, tFrames.Take(4));
            Assert.Equal(tImage.sprite.rect.width, tImage.rectTransform.sizeDelta.x);

            foreach (string tPool in new[] { "ShmupBulletManager", "InvadersBulletManager" })
            {
                MonoBehaviour tManager = ((GameObject)Object.Instantiate(Resources.Load<GameObject>(tPool))).GetComponent<MonoBehaviour>();
                Run("frames 1");
                Transform[] tBullets = Enumerable.Range(0, tManager.transform.childCount).Select(i => tManager.transform.GetChild(i)).ToArray();
                // One frame after it is made, each pool holds fifty bullets, all inactive.
                Assert.Equal(50, tBullets.Count(b => !b.gameObject.activeSelf));
                for (int i = 0; i <= 50; i++)
                {
                    // Spawn is invoked through reflection because the manager is held only as a
                    // MonoBehaviour. Fifty-one calls place bullet i at x = i.
                    tManager.GetType().GetMethod("Spawn").Invoke(tManager, new object[] { null, new Vector3(i, 0, 0), Vector3.zero, 1f });
                }
                // Each of the fifty took one spawn; the fifty-first found none free.
                Assert.Equal(Enumerable.Range(0, 50).Select(i => (float)i), tBullets.Where(b => b.gameObject.activeSelf).Select(b => b.position.x).OrderBy(x => x));
                // After 31 frames every spawned bullet has gone back to its pool.
                Run("frames 31");
                Assert.DoesNotContain(tBullets, b => b.gameObject.activeSelf);
            }
        }
    }
}
