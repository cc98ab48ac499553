/*
 * Checks what the map shows from a start and after returns to it: the start-up popups and their
 * order, the rows and their badges, the page switches, the pack and category pages, and deleting.
 * StartAfter prepares saved state with a first run that paints and finishes items through
 * VoxelPaintStateModel, then assigns a new GameHost on the same DataDir, so the map under test
 * starts from what that run saved. Enter and Return run the host's text commands past the logo or
 * to a painting scene and back. The static helpers read tiles, blank icons and screen positions
 * from the live scene.
 */
using System.IO;
using System.Linq;
using Game;
using Host;
using UnityEngine;
using Xunit;
using ZenmeNia;

namespace Tests
{
    /// <summary>The map from the start: its start-up popups, rows, pages, category and collection pages, deleting.</summary>
    public class MapBrowseTests : GameTest
    {
        /// <summary>
        /// Resolved on every access, so after a restart it returns the new host's model.
        /// </summary>
        static VoxelPaintStateModel Paint => TallenorRoot.GetInstance<VoxelPaintStateModel>();

        static MapSelectVoxelUiControl Ui => Object.FindObjectsOfType<MapSelectVoxelUiControl>().Single();

        static MapSelectVoxelButton Tile(string item, Component under)
        {
            // First, not Single, because the same item can have tiles in more than one row under
            // the given parent.
            return under.GetComponentsInChildren<MapSelectVoxelButton>().First(b => b.curItemHolder.itemName == item);
        }

        /// <summary>A first run that paints and finishes items as the painting scenes do at their end (record,
        /// thumbnail, finish), then a fresh start on what it saved.</summary>
        void StartAfter(string[] painted, params string[] finished)
        {
            Start();
            foreach (string tItem in painted)
            {
                Paint.havePaintOperation = true;
                // Saves an 8×8 texture as the thumbnail for each painted item, so the map has a
                // record and a screenshot to show.
                Paint.SaveOperationData(tItem, new Texture2D(8, 8));
            }
            foreach (string tItem in finished)
            {
                Paint.AddFinishedItem(tItem);
            }
            // The restart is what makes the map read the saved paint and finish state, instead of
            // the first run's in-memory state.
            Game = new GameHost(DataDir);
        }

        /// <summary>Runs past the logo and closes the first-run store.</summary>
        string Enter()
        {
            return Run("frames 200", "click Popup_StoreClose", "frames 30");
        }

        /// <summary>Leaves for the 2D scene (closing its guide the first time) and comes back to the map.</summary>
        string Return(bool guide = false)
        {
            // The tutorial close button is only clicked when guide is true, because the 2D guide
            // appears only on the first visit to that scene.
            return Run(guide ? new[] { "click heart", "frames 60", "click TurtorialBtnClose", "frames 20", "back", "frames 200" }
                : new[] { "click heart", "frames 60", "back", "frames 200" });
        }

        /// <summary>The 2D grid's shown tiles that hold a handle but have no icon.</summary>
        static string[] Blank => Ui.itemPixelGrid.GetComponentsInChildren<MapSelectVoxelButton>()
            .Where(b => b.curUiHandle != null && b.curUiHandle.contentImage.texture == null).Select(b => b.curItemHolder.itemName).ToArray();

        /// <summary>
        /// Counts the rate-us panels in the scene, so 0 means closed and 1 means open.
        /// </summary>
        static int RateUsPanels => Object.FindObjectsOfType<RateUsPop>().Length;

        static float ScreenX(Component c)
        {
            // Screen-space x of the object's world position, used to check centring and whether a
            // tile is on screen.
            return Camera.main.WorldToScreenPoint(c.transform.position).x;
        }

        [Fact]
        public void StartShowsTheStoreThenLevelUpThenRateUsAndTheStoreOnlyOnce()
        {
            // Two finished items start the level-up path; the 60 frames before the logo ends must
            // raise no popup.
            StartAfter(new string[0], "heart", "star");
            string tOut = Run("frames 60");
            Assert.DoesNotContain("popups:", tOut);
            Assert.NotEmpty(Ui.itemPixelGrid.childVoxelCates);
            tOut += Run("frames 140");
            Assert.Contains("popups: Store_FirstSession_hightScreen", tOut);
            Assert.DoesNotContain("exception:", tOut);
            tOut = Run("click Popup_StoreClose", "frames 30");
            // Closing the first-session store is what brings the level-up popup, and the record is
            // saved at that point.
            Assert.Contains("popups: MapLevelUpPopup", tOut);
            Assert.Contains("saved GameRecordState.json", tOut);
            Assert.Equal(0, RateUsPanels);
            Run("click Popup_Close", "frames 60");
            // Closing the level-up popup brings rate-us; closing rate-us leaves no panel.
            Assert.Equal(1, RateUsPanels);
            Run("click Popup_Close", "frames 30");
            Assert.Equal(0, RateUsPanels);

            // Neither comes again on a return or a restart until the next level up (6 finished).
            Assert.DoesNotContain("MapLevelUpPopup", Return(true));
            Game = new GameHost(DataDir);
            tOut = Run("frames 200");
            Assert.DoesNotContain("Store_FirstSession", tOut);
            Assert.DoesNotContain("MapLevelUpPopup", tOut);
            Assert.Equal(0, RateUsPanels);
            // Four more finishes reach six, the next level up, so returning from a painting scene
            // shows the level-up popup again.
            foreach (string tItem in new[] { "flower", "mystery_cat", "heart_2", "star_2" })
            {
                Paint.AddFinishedItem(tItem);
            }
            Assert.Contains("popups: MapLevelUpPopup", Return());
            Run("click Popup_Close", "frames 60");
            // Tapping Rate on the rate-us panel sets the service's NeverShow and turns
            // rateusEnabled off in the record.
            Run("click RateusBtnRate", "frames 30");
            Assert.Equal(0, RateUsPanels);
            Assert.True(((TabTale.RateUsService)TallenorRoot.GetInstance<TabTale.IRateUsService>()).NeverShow);
            Assert.False(TallenorRoot.GetInstance<GameRecordStateModel>().rateusEnabled);
        }

        [Fact]
        public void FinishingBothPicturesOfAPackShowsItsCompletionOnceAndUngraysItsTile()
        {
            StartAfter(new[] { "royal_crown" }, "heart", "star", "flower");
            // A new pack that holds a painted picture shows no new mark, on any visit.
            TallenorRoot.GetInstance<GameGlobalData>().GetCollectionData("2d_royalwedding").isNew = true;
            Enter();
            Assert.False(Tile("2d_royalwedding", Ui.itemPixelGrid).curUiHandle.newUI.activeSelf);
            Paint.AddFinishedItem("royal_crown");
            // With only one of the pack's two pictures finished, the completion popup must not
            // appear.
            Assert.DoesNotContain("MapCollectionCompletePopup", Return(true));
            Assert.False(Tile("2d_royalwedding", Ui.itemPixelGrid).curUiHandle.newUI.activeSelf);
            // The last picture is finished from the pack page; when the page closes, the pack's tile shows its full icon.
            Run("drag 540 600 540 1500", "frames 30", "click 2d_royalwedding", "frames 5", "click royal_heart", "frames 60");
            Paint.AddFinishedItem("royal_heart");
            // Finishing royal_heart completes the pack, so the popup shows on return and the pack
            // is recorded in finishedCollectionList.
            Assert.Contains("popups: MapCollectionCompletePopup", Run("back", "frames 200"));
            Assert.Equal(new[] { "2d_royalwedding" }, Paint.finishedCollectionList);
            Run("click Popup_Close", "frames 30", "back", "frames 30");
            MapSelectVoxelButton tPackTile = Tile("2d_royalwedding", Ui.itemPixelGrid);
            Assert.True(tPackTile.curItemHolder.collectionFinished);
            // A finished pack shows its full icon: the loaded texture name must match the icon
            // file's name.
            Assert.Equal(Path.GetFileName(tPackTile.curItemHolder.iconLocalPath), tPackTile.curUiHandle.contentImage.texture.name);
            // The completion popup shows only once; a later return does not bring it back.
            Assert.DoesNotContain("MapCollectionCompletePopup", Return());
        }

        [Fact]
        public void RowsShowBadgesAndIconsAndAFreeTapOpensItsScene()
        {
            StartAfter(new[] { "heart", "star" });
            Enter();
            // The map's row order from top to bottom.
            Assert.Equal(new[] { "new", "Beginners", "mystery", "3d", "animals", "collection" }, Ui.itemPixelGrid.childVoxelCates.Select(c => c.selfCate));
            Assert.All(Ui.itemPixelGrid.childVoxelCates[0].childVoxelBtns, b => Assert.True(b.curUiHandle.newUI.activeSelf));
            VoxBtnPartUiHandle tFree = Tile("heart", Ui.itemPixelGrid).curUiHandle, tIap = Tile("flower", Ui.itemPixelGrid).curUiHandle;
            VoxBtnPartUiHandle t3d = Tile("3x3", Ui.itemPixelGrid).curUiHandle;
            Assert.True(!tFree.newUI.activeSelf && !tFree.diamondUI.activeSelf && !tFree.modelTagUI.activeSelf);
            Assert.True(tIap.diamondUI.activeSelf && !tIap.newUI.activeSelf);
            // The 3D tile shows the model tag, a 4-pixel-wide icon and a shadow image; the free 2D
            // tile shows an 8-pixel icon and no badges.
            Assert.True(t3d.modelTagUI.activeSelf && t3d.contentImage.texture.width == 4 && t3d.shadowImage.texture != null);
            Assert.Equal(8, tFree.contentImage.texture.width);
            // My Art lists star before heart, the reverse of the order StartAfter saved them.
            Assert.Equal(new[] { "star", "heart" }, Ui.paintVoxelGrid.childVoxelItems.Select(h => h.itemName));
            Assert.Contains("scene: Painting2dSceneManager", Run("click heart", "frames 60"));

            Game = new GameHost(DataDir);
            Run("frames 200");
            // A tile from the 3d row opens the 3D painting scene rather than the 2D one.
            Assert.Contains("scene: PaintingSceneManager", Run("click 3x3", "frames 60"));

            Game = new GameHost(DataDir);
            Run("frames 200");
            // After UseChunkScene the same heart tile must open the pixel scene instead of the 2D
            // painting scene.
            UseChunkScene();
            Assert.Contains("scene: PixelSceneManager", Run("click heart", "frames 60"));
        }

        [Fact]
        public void TheRowsOnScreenShowFromTheStartAndOnAWideScreenTheGridAndItsBannerAreCentred()
        {
            Start();
            Enter();
            // Only the rows on screen at start have their icons active; the animals and collection
            // rows wait until scrolled in.
            Assert.Equal(new[] { "new", "Beginners", "mystery", "3d" }, Ui.itemPixelGrid.childVoxelCates.Where(c => c.iconImage.gameObject.activeSelf).Select(c => c.selfCate));

            Game = new GameHost(DataDir, 1536, 2048);
            Run("frames 200");
            // On a 1536-pixel-wide screen both the grid and the banner must sit at x 768, half the
            // width, to one decimal.
            Assert.Equal(768f, ScreenX(Ui.itemPixelGrid), 1);
            Assert.Equal(768f, ScreenX(Ui.bannerUiParent.transform), 1);
            Assert.Contains("scene: Painting2dSceneManager", Run("click heart", "frames 60"));
        }

        [Fact]
        public void TheGridShowsItsRowsAgainWhenAPageClosesAndAPageFilledWhileHiddenClosesCleanly()
        {
            Start();
            Enter();
            // Opens and closes the category page, My Art and the 2D page in turn; the map must
            // still open the heart scene afterwards.
            Run("click allPageBtn", "frames 5", "click MapPageBtn2", "frames 5", "click MapPageBtn0", "frames 5", "back", "frames 5");
            Assert.Contains("scene: Painting2dSceneManager", Run("click heart", "frames 60"));

            // Left from the pack page for a finish (back on My Art): the page comes back hidden, then closes.
            Run("click TurtorialBtnClose", "frames 20", "back", "frames 200", "drag 540 600 540 1500", "frames 30", "click 2d_royalwedding", "frames 5", "click royal_crown", "frames 60");
            // Setting the grid type while away sends the map back to My Art, page 2, with the pack
            // page rebuilt hidden behind it.
            TallenorRoot.GetInstance<GameRecordStateModel>().curGridType = VoxelGridType.Painted;
            Run("back", "frames 200");
            Assert.Equal(2, Ui.CurPage);
            // Back must close that hidden pack page without an exception.
            Assert.DoesNotContain("exception", Run("back", "frames 5"));
        }

        [Fact]
        public void PagesSwitchTitleAndSavedGridAndTheLevelBarShowsProgress()
        {
            StartAfter(new string[0], "heart", "star", "flower");
            Enter();
            // Page 0 is the 2D grid, which has no level bar.
            Assert.Equal(0, Ui.CurPage);
            Assert.False(Ui.levelUiPanel.activeInHierarchy);
            // Switching pages saves the record, which stores the chosen grid type.
            Assert.Contains("saved GameRecordState.json", Run("click MapPageBtn2"));
            Assert.Equal(2, Ui.CurPage);
            Assert.Equal("My Art", Ui.pageUiTitle.text);
            // Three finished items at level 2, which the bar shows as out of 6.
            Assert.Equal("LV.2 - 3/6", Ui.levelText.text);
            Assert.True(Ui.levelUiPanel.activeInHierarchy && Ui.paintVoxelGrid.gameObject.activeSelf && !Ui.itemPixelGrid.gameObject.activeSelf);
            // The bar's width is expected to be a quarter of the 1080-pixel screen plus 10, that
            // is 280, to one decimal.
            Assert.Equal(1080 * 0.25f + 10, Ui.fontBarRectTrans.sizeDelta.x, 1);
            Assert.Contains("\"curGridType\":\"2\"", File.ReadAllText(Path.Combine(DataDir, "GameRecordState.json")));
            // The "state" command's output reports the current grid type, checked after each page
            // button.
            Assert.Contains("grid: AllPixel", Run("click MapSelectPixel", "state"));
            Assert.Equal("2D", Ui.pageUiTitle.text);
            Assert.Contains("grid: Painted", Run("click MapSelectLibrary", "state"));
            Assert.Contains("grid: AllPixel", Run("click MapPageBtn0", "state"));
            Assert.True(Ui.itemPixelGrid.gameObject.activeSelf && !Ui.paintVoxelGrid.gameObject.activeSelf);
        }

        [Fact]
        public void AVerticalDragBringsTheLastRowWhosePackOpensItsPageAndBackClosesEachPage()
        {
            Start();
            Enter();
            MapSelectVoxelCategory tLast = Ui.itemPixelGrid.childVoxelCates.Last();
            Assert.Equal("collection", tLast.selfCate);
            Assert.StartsWith("error: click 2d_royalwedding", Run("click 2d_royalwedding"));
            // Both positions are taken before the drag so the scroll can be measured against them.
            float tBannerY = Ui.bannerUiParent.transform.position.y, tCellY = Ui.itemPixelGrid.bannerCellTrans.position.y;
            Run("drag 540 600 540 1500", "frames 30");
            // The banner stays at its place while the grid scrolls up under it.
            Assert.True(Ui.itemPixelGrid.bannerCellTrans.position.y > tCellY + 500);
            Assert.Equal(tBannerY, Ui.bannerUiParent.transform.position.y, 1);
            // The collection row is built with an icon loaded, and no shown tile is left blank.
            Assert.True(tLast.contentGrid.gameObject.activeInHierarchy && tLast.childVoxelBtns[0].curUiHandle.contentImage.texture != null);
            Assert.Empty(Blank);
            Assert.Equal(0f, Ui.itemPixelGrid.transform.position.x, 1);
            Run("click 2d_royalwedding", "frames 5");
            MapCollectionPopup tPack = Ui.collectionPopup;
            Assert.True(tPack.popupShowed);
            Assert.InRange(ScreenX(Tile("royal_crown", tPack)), 0, 1080);
            // Back is handled by the open page, closing it without leaving the map.
            Assert.Contains("back handled", Run("back"));
            Assert.False(tPack.popupShowed);

            Run("click allPageBtn", "frames 5");
            MapCategoryAllPopup tAll = Ui.categoryAllPopup;
            Assert.True(tAll.popupShowed && tAll.gameObject.activeInHierarchy);
            Assert.Equal("Beginners", tAll.titleText.text);
            // The category page opens on the Beginners row and must build seven tiles, the heart
            // among them on screen.
            Assert.Equal(7, tAll.GetComponentsInChildren<MapSelectVoxelButton>().Length);
            Assert.InRange(ScreenX(Tile("heart", tAll)), 0, 1080);
            Assert.Contains("back handled", Run("back"));
            // Closing the category page both clears its flag and deactivates it, and the 2D grid
            // shows again.
            Assert.False(tAll.popupShowed || tAll.gameObject.activeSelf);
            Assert.True(Ui.itemPixelGrid.gameObject.activeInHierarchy);
        }

        [Fact]
        public void DeleteRemovesRecordAndThumbnailAndUpdatesTheLevelBarAndCancelKeepsIt()
        {
            // Heart is both painted and finished, so My Art holds it and the level bar counts it.
            StartAfter(new[] { "heart" }, "heart");
            string tShot = Paint.GetScreenShotPath("heart");
            Enter();
            Run("click MapPageBtn2", "frames 5");
            Assert.Equal("LV.1 - 1/2", Ui.levelText.text);
            VoxBtnPartUiHandle tHandle = Tile("heart", Ui.paintVoxelGrid).curUiHandle;
            // The first tap opens the confirm panel in place of the delete button; cancel restores
            // the button and keeps the record and the screenshot.
            Run("click DeleteBtn");
            Assert.True(tHandle.deleteUiPanel.activeSelf && !tHandle.deleteUiBtn.activeSelf);
            Run("click DeletePanelBtnCancel");
            Assert.True(tHandle.deleteUiBtn.activeSelf && File.Exists(tShot));
            Assert.Contains("painted: heart", Run("state"));

            // Confirming clears heart from the painted and finished lists, saves the paint state,
            // deletes the screenshot and drops the bar to 0/2.
            string tOut = Run("click DeleteBtn", "click DeletePanelBtnOK", "state");
            Assert.Contains("saved VoxelPaintState.json", tOut);
            Assert.Contains("painted: \n", tOut);
            Assert.Contains("finished: \n", tOut);
            Assert.False(File.Exists(tShot));
            Assert.Equal("LV.1 - 0/2", Ui.levelText.text);
        }
    }
}
