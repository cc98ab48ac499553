/*
 * Drives the 3D voxel painting scene through the GameTest command runner and checks the outcome on
 * live scene objects and the game's shared models. Each test starts the game and opens the 3x3
 * model from the map through Open. Tap then turns a voxel's array position into a screen point on
 * a face the camera sees. Model, Scene, Cube, Colour and Shown look their objects up again on
 * every call, so each assertion sees the state after the latest command. Rest is the count of
 * cubes still to paint: 27 on open, and one less for each cube painted in its right colour.
 */
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using Game;
using PicaVoxel;
using UnityEngine;
using Xunit;
using ZenmeNia;
using Object = UnityEngine.Object;

namespace Tests
{
    /// <summary>The 3D voxel Painting scene, opened from the map on the 3x3 model (18 cubes of colour 1
    /// in the two lower layers, 9 of colour 2 on top).</summary>
    public class Paint3dTests : GameTest
    {
        /// <summary>
        /// Takes the first Volume Unity finds, so the painting scene must already be loaded; with
        /// none, the index throws.
        /// </summary>
        static Volume Model => Object.FindObjectsOfType<Volume>()[0];
        static PaintingSceneManager Scene => Object.FindObjectsOfType<PaintingSceneManager>()[0];
        /// <summary>
        /// Wrong-colour marks leave this count unchanged, as the tests that tap a colour-2 cube
        /// with colour 1 assert.
        /// </summary>
        static int Rest => GameData.instance.getVoxelCubesData.RestCount;

        /// <summary>Closes the first-run store, picks 3x3 on the map and, unless told, closes the video guide.</summary>
        string Open(bool closeGuide = true)
        {
            Start();
            // Each click follows enough frames for its target to exist; the 60 frames after
            // clicking 3x3 let the painting scene load before any tap.
            string tOut = Run("frames 150", "click Popup_StoreClose", "frames 10", "click 3x3", "frames 60");
            // Pass false when the guide is not expected, as on a later visit, where the restore
            // test asserts that no VideoGuidePopup appears.
            return closeGuide ? tOut + Run("click TurtorialBtnClose", "frames 30") : tOut;
        }

        /// <summary>Taps the middle of the cube's face toward the camera: the front one in the front layer,
        /// else the right one.</summary>
        string Tap(int x, int y, int z)
        {
            // Front-layer cubes are tapped on their camera-facing back face and deeper cubes on
            // their right face, which these tests only use for the x = 2 column. The factor 0.45
            // keeps the point inside the half-size face, so with a voxel size of 1 it lies 0.45
            // from the centre and still within this cube.
            Vector3 tFace = (z == 0 ? Vector3.back : Vector3.right) * Model.VoxelSize * 0.45f;
            Vector3 tPoint = Camera.main.WorldToScreenPoint(Model.GetVoxelWorldPosition(x, y, z) + tFace);
            // Invariant culture keeps a dot as the decimal separator whatever the machine's
            // locale.
            return Run(string.Format(CultureInfo.InvariantCulture, "tap {0} {1}", tPoint.x, tPoint.y));
        }

        static Voxel Cube(int x, int y, int z)
        {
            return Model.Frames[0].GetVoxelAtArrayPosition(x, y, z).Value;
        }

        static PaletteButton Colour(int value)
        {
            // Single throws unless exactly one button carries this colour index; buttons without
            // data are skipped.
            return Object.FindObjectsOfType<PaletteButton>().Single(b => b.data != null && b.data.colorIndex == value);
        }

        static bool Shown(string name)
        {
            // activeSelf reads the child's own flag and ignores its parents; a missing name makes
            // Find return null and this line throw.
            return Scene.transform.Find(name).gameObject.activeSelf;
        }

        [Fact]
        public void CatalogueIsReadyWithTheVoxelAndPixelItems()
        {
            Start();
            Run("frames 2");
            Assert.True(VoxelAssetControl.Instance.IsReady);
            Assert.Contains(VoxelAssetControl.Instance.voxelItemsList, h => h.itemName == "3x3" && h.fileLocalPath == "voxel/3x3.vox");
            Assert.Contains(VoxelAssetControl.Instance.pixelItemsList, h => h.itemName == "heart");
        }

        [Fact]
        public void ATapCompletesTheRightColourMarksAWrongOneEraseRestoresItAndTheFinishButtonShowsAt15()
        {
            Assert.Contains("scene: PaintingSceneManager", Open());
            // 27 active voxels make up the full 3x3x3 model.
            Assert.Equal(27, Model.Frames[0].Voxels.Count(v => v.Active));
            Assert.Equal(new byte[] { 1, 2 }, Object.FindObjectsOfType<PaletteButton>().Where(b => b.data != null).Select(b => b.data.colorIndex).OrderBy(v => v));
            // The remaining count starts at colour 1's 18 cubes and drops by one for each right
            // tap.
            Assert.Equal(18, Colour(1).data.count);
            Run("click Palette_2");
            Assert.Equal(2, Scene.mPaletteControl.mCurButton.data.colorIndex);
            Run("click Palette_1");

            // A right tap turns the cube Normal, takes Rest from 27 to 26 and the colour count
            // from 18 to 17, saves the operation file and starts the progress bar.
            Assert.Contains("saved 3x3_ope.txt", Tap(0, 0, 0));
            Assert.Equal(VoxelColorState.Normal, Cube(0, 0, 0).ColorState);
            Assert.Equal(26, Rest);
            Assert.Equal(17, Colour(1).data.count);
            Assert.True(Scene.m_ProcressImage.fillAmount > 0f);

            // (0,2,0) is in the top layer and has colour 2, so tapping it with colour 1 greys it
            // to alpha 77 and leaves Rest at 26.
            Tap(0, 2, 0);
            Assert.Equal(VoxelColorState.Gray, Cube(0, 2, 0).ColorState);
            Assert.Equal(77, Cube(0, 2, 0).Color.a);
            Assert.Equal(26, Rest);
            // Erasing a wrong mark puts back the cube's original colour.
            Run("click EraseButton");
            Tap(0, 2, 0);
            Assert.Equal(Cube(0, 2, 0).OriginColor, Cube(0, 2, 0).Color);

            // The 9 top cubes by bucket make 10 done; four more taps 14, a fifth 15.
            Run("click BucketButton");
            // Tapping a top cube with the bucket fills the 9 colour-2 cubes, taking Rest from 26
            // to 17.
            Tap(0, 2, 0);
            // Colour 1 is picked again because a fill can move the palette to another colour, as
            // the next test shows.
            Run("frames 5", "click Palette_1");
            Tap(1, 0, 0);
            Tap(2, 0, 0);
            Tap(0, 1, 0);
            Tap(1, 1, 0);
            // Four single taps take Rest from 17 to 13, which is 14 cubes done, and the finish
            // button is still hidden.
            Assert.Equal(13, Rest);
            Assert.False(Shown("m_FinishButton"));
            Tap(2, 1, 0);
            // The fifth tap makes 15 done (Rest 12), the point at which the finish button appears.
            Assert.Equal(12, Rest);
            Assert.True(Shown("m_FinishButton"));
        }

        [Fact]
        public void ABucketFillsTheConnectedColourAndThePaletteMovesToTheNextColour()
        {
            Open();
            Assert.Equal(1, Scene.mPaletteControl.mCurButton.data.colorIndex);
            // The outputs of the three runs are joined because any of them may report the record
            // save.
            Assert.Contains("saved GameRecordState.json", Run("click BucketButton") + Tap(0, 0, 0) + Run("frames 5"));
            // Filling colour 1 finishes its 18 cubes at once, so 27 - 18 = 9 remain, all of colour
            // 2.
            Assert.Equal(9, Rest);
            Assert.True(Colour(1).allFinish);
            Assert.Equal(9, Colour(2).data.count);
            // Only the colour-1 cubes turn Normal; the untouched colour-2 cubes stay Gray.
            Assert.All(Model.Frames[0].Voxels.Where(v => v.Active), v => Assert.Equal(v.Value == 1 ? VoxelColorState.Normal : VoxelColorState.Gray, v.ColorState));
            Assert.Contains("buckets: 2", Run("state"));
            // With colour 1 complete, the palette selects colour 2.
            Assert.Equal(2, Scene.mPaletteControl.mCurButton.data.colorIndex);
        }

        [Fact]
        public void FiveLeftGetAHintAndTheLastCubeFinishesOnceAndOpensTheReplay()
        {
            Open();
            Run("click BucketButton");
            Tap(0, 0, 0);
            Run("frames 5");
            // After the fill, four colour-2 taps bring Rest from 9 to 5; (2,2,1) is hit on its
            // right face because z is not 0.
            Tap(0, 2, 0);
            Tap(1, 2, 0);
            Tap(2, 2, 0);
            Tap(2, 2, 1);
            Assert.Equal(5, Rest);
            // With 5 left, a remaining cube's alpha is sampled twice and rises from 128 to 179, so
            // the hint fades in over frames.
            Run("frames 140");
            Assert.Equal(128, Cube(0, 2, 1).Color.a);
            Run("frames 20");
            Assert.Equal(179, Cube(0, 2, 1).Color.a);

            Run("click BucketButton");
            // The second fill paints the last 5 cubes, so Rest reaches 0 and the finish is
            // recorded.
            Tap(2, 2, 2);
            Run("frames 30");
            Assert.Equal(0, Rest);
            Assert.Contains("finished: 3x3", Run("state"));
            Assert.Single(Object.FindObjectsOfType<VoxelReplayPopup>());
            // The finish image shows white once the model is complete.
            Assert.Equal(Color.white, Scene.GetComponentsInChildren<UnityEngine.UI.Image>(true).Single(i => i.name == "finish_ok_image").color);

            // The map spends the count; reopening the finished picture does not count it again.
            Run("click Popup_Close", "frames 5", "click Common_Back", "frames 60", "click 3x3", "frames 60");
            Assert.Equal(0, Rest);
            Assert.Empty(Object.FindObjectsOfType<VoxelReplayPopup>());
            Assert.Equal(0, TallenorRoot.GetInstance<VoxelPaintStateModel>().curFinishedCount);
            // The finished list holds 3x3 once, not once per visit.
            Assert.Single(TallenorRoot.GetInstance<VoxelPaintStateModel>().finishedItemList);
        }

        [Fact]
        public void WithoutBucketsTheBucketPopupOpensAndNothingIsFilled()
        {
            Open();
            // Zeroing the record's bucket count makes the bucket tool open the ad popup instead of
            // filling.
            TallenorRoot.GetInstance<GameRecordStateModel>().NumberOfRemainingBucket = 0;
            Assert.Contains("popups: BucketAdPopup", Run("click BucketButton"));
            Tap(0, 0, 0);
            Run("frames 5");
            // The tap after the popup fills nothing: Rest stays at 27 and the bucket count at 0.
            Assert.Equal(27, Rest);
            Assert.Contains("buckets: 0", Run("state"));
        }

        [Fact]
        public void LeavingSavesProgressAndThumbnailTheMapListsItFirstAndReopeningRestoresIt()
        {
            // An earlier session painted heart.
            Directory.CreateDirectory(DataDir);
            // Written before Start so the game loads it as an earlier session's progress on heart.
            File.WriteAllText(Path.Combine(DataDir, "VoxelPaintState.json"), "{\"haveOperationFileList\":[\"heart\"],\"paintedEverList\":[\"heart\"],\"operationTimeDic\":{\"heart\":101},\"levelMaxCount\":2}");
            var tBanners = new List<bool>();
            Start();
            // Subscribed after Start but before any frames run, so the banner changes on entering
            // and leaving the scene are both caught.
            TallenorRoot.GetInstance<GameGlobalData>().showBannerAdsSignal.AddListener(tBanners.Add);
            Run("frames 150", "click Popup_StoreClose", "frames 10");
            Run("click 3x3", "frames 60");
            Assert.Single(Object.FindObjectsOfType<VideoGuidePopup>());
            Run("click TurtorialBtnClose", "frames 30");
            // The scene turns banners on, and leaving for the map turns them off.
            Assert.True(tBanners.Last());
            Tap(0, 0, 0);
            Tap(0, 2, 0);

            string tOut = Run("click Common_Back", "frames 90", "state");
            Assert.Contains("scene: MapSceneManager", tOut);
            Assert.Contains("saved 3x3_shot.png", tOut);
            Assert.Contains("grid: Painted", tOut);
            Assert.False(tBanners.Last());
            // The map lists the just-painted 3x3 before the older heart.
            Assert.Equal(new[] { "3x3", "heart" }, Object.FindObjectsOfType<MapSelectVoxelUiControl>()[0].paintVoxelGrid.childVoxelItems.Select(h => h.itemName));

            Assert.Contains("scene: PaintingSceneManager", Run("click 3x3", "frames 60"));
            Assert.Empty(Object.FindObjectsOfType<VideoGuidePopup>());
            Assert.Equal(VoxelColorState.Normal, Cube(0, 0, 0).ColorState);
            // The wrong mark comes back grey at alpha 77, and Rest is 26 from the one right tap.
            Assert.Equal(77, Cube(0, 2, 0).Color.a);
            Assert.Equal(26, Rest);
        }

        [Fact]
        public void PaintResetBringsTheViewBackAndKeepsTheProgress()
        {
            Open();
            Tap(0, 0, 0);
            Vector3 tStart = Camera.main.transform.position;
            Assert.False(Shown("m_ResetButton"));
            // A drag and a pinch move the camera by more than 0.1 and show the reset button.
            Run("drag 300 900 700 700", "pinch 2", "frames 5");
            Assert.True((Camera.main.transform.position - tStart).magnitude > 0.1f);
            Assert.True(Shown("m_ResetButton"));
            Run("click PaintReset");
            // PaintReset puts the camera back within 0.001 and hides the button, while the painted
            // cube and Rest 26 stay.
            Assert.True((Camera.main.transform.position - tStart).magnitude < 0.001f);
            Assert.False(Shown("m_ResetButton"));
            Assert.Equal(26, Rest);
            Assert.Equal(VoxelColorState.Normal, Cube(0, 0, 0).ColorState);
        }

        [Fact]
        public void AVisitThatOnlyErasesTheOnlyMarkIsSavedWithItsThumbnailAndSurvivesARestart()
        {
            Open();
            Tap(0, 2, 0);
            Run("click Common_Back", "frames 90");
            Open(false);
            Run("click EraseButton");
            // This visit only erases the mark left by the first one, yet leaving still saves a new
            // thumbnail, so an erase counts as a change.
            Tap(0, 2, 0);
            Assert.Contains("saved 3x3_shot.png", Run("click Common_Back", "frames 90"));
            Open(false);
            Assert.Equal(Cube(0, 2, 0).OriginColor, Cube(0, 2, 0).Color);
        }

        [Fact]
        public void AnUntouchedVisitLeavesTheModelUnpaintedAfterARestart()
        {
            Open();
            string tOut = Run("click Common_Back", "frames 90", "state");
            Assert.DoesNotContain("3x3_shot.png", tOut);
            Assert.DoesNotContain("grid: Painted", tOut);
            Start();
            // After a restart, the one painted: line of the state output must not name 3x3; Single
            // throws unless exactly one such line exists.
            Assert.DoesNotContain("3x3", Run("frames 150", "state").Split('\n').Single(l => l.StartsWith("painted:")));
        }

        [Fact]
        public void TheDebugButtonCompletesTheModelOnlyInGodMode()
        {
            Open();
            // Without god mode the debug button changes nothing.
            Run("click God", "frames 5");
            Assert.Equal(27, Rest);
            // The debug toggle in the map's settings turns god mode on.
            Run("click Common_Back", "frames 60", "click MapSettingBtn", "frames 30", "click DebugToggle", "click Popup_Close", "frames 30");
            Assert.Contains("finished: 3x3", Run("click 3x3", "frames 60", "click God", "frames 30", "state"));
            Assert.Equal(0, Rest);
        }

        [Fact]
        public void AVoxUIButtonTapStoresItsItemAndEntersThePaintingScene()
        {
            Start();
            Run("frames 150", "click Popup_StoreClose", "frames 10");
            // A button made from the VoxUIButton prefab and given the 3x3 data opens that model
            // when clicked.
            VoxUIButton tButton = TallenorLoad.Instantiate<VoxUIButton>("VoxUIButton");
            VoxelUIData tData = new VoxelUIData("voxel/3x3.vox", "voxel/3x3");
            tButton.Init(tData);
            Assert.Contains("scene: PaintingSceneManager", Run("click VoxUIButton(Clone)", "frames 60"));
            Assert.Same(tData, GameData.instance.curVoxelData);
            Assert.Equal(27, Rest);
        }
    }
}
