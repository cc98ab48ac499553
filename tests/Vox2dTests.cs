/*
 * Each test drives the game through GameTest's scripted Run commands (frame waits, clicks, taps,
 * drags, pinches, "back" and "state") and then reads the result from scene objects and models.
 * Open brings every test to the painting scene. Screen turns grid cells into screen points, and
 * Tap issues those points one tap at a time. Alpha reads painted cells from the paint layer
 * texture, and Left reads a palette button's remaining-pixel counter. Screen reads the main camera
 * when it is called, so taps made after a pinch aim through the zoomed view.
 */
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using Game;
using UnityEngine;
using Xunit;
using ZenmeNia;

namespace Tests
{
    /// <summary>The 2D sprite (Vox) scene, opened from the map; "heart" and "mystery_cat" are 8x8, two colours.</summary>
    public class Vox2dTests : GameTest
    {
        /// <summary>
        /// The cast only succeeds once the map click has loaded the painting scene; while any other
        /// scene is current it throws.
        /// </summary>
        static Painting2dSceneManager Vox => (Painting2dSceneManager)GameGenericSceneBase.Current;

        /// <summary>Starts, closes the first-session store and clicks the picture on the map.</summary>
        string Open(string item, params string[] before)
        {
            Start();
            // Any extra commands in before run on the map ahead of the picture click. For example,
            // Open("heart", "click MapSettingBtn") clicks settings after the store closes and
            // before "click heart".
            return Run(new[] { "frames 150", "click Popup_StoreClose", "frames 30" }.Concat(before).Concat(new[] { "click " + item, "frames 60" }).ToArray());
        }

        static string Screen(int x, int y)
        {
            // The 0.5 offset aims at the centre of unit cell (x, y), so cell (3, 1) maps to the
            // world point (3.5, 1.5, 0).
            Vector3 tPoint = Camera.main.WorldToScreenPoint(new Vector3(x + 0.5f, y + 0.5f, 0));
            // Invariant culture keeps '.' as the decimal separator whatever the machine locale is.
            return string.Format(CultureInfo.InvariantCulture, "{0} {1}", tPoint.x, tPoint.y);
        }

        /// <summary>Taps the cells one by one, aiming at each as the camera stands then.</summary>
        string Tap(params (int x, int y)[] cells)
        {
            // Select is lazy, so each cell's screen point is computed only after the previous tap
            // and its 30 frames have run. The joined output lets callers search it for popups.
            return string.Concat(cells.Select(c => Run("tap " + Screen(c.x, c.y), "frames 30")));
        }

        /// <summary>
        /// Rounding to one decimal lets exact comparisons work; the tests expect 0 for unpainted,
        /// 0.5 and 1.
        /// </summary>
        static float Alpha(int x, int y) => (float)System.Math.Round(Vox.paintLayer.GetComponent<SpriteRenderer>().sprite.texture.GetPixel(x, y).a, 1);

        /// <summary>
        /// Single throws unless exactly one palette button has this name.
        /// </summary>
        static int Left(string key) => Object.FindObjectsOfType<PalettePixelButton>().Single(b => b.name == key).remainingPixels;

        [Fact]
        public void SpritePaintingTapDragWrongColourPinchAndClear()
        {
            Open("heart");
            Run("click TurtorialBtnClose", "frames 20");
            Assert.False(Vox.DebugView.gameObject.activeSelf);
            // The finish button is hidden below the finish threshold.
            Assert.StartsWith("error: click Common_Ok", Run("click Common_Ok"));
            Assert.Equal(8, Vox.grayscaleLayer.GetComponent<SpriteRenderer>().sprite.texture.width);
            Assert.Equal(32, Left("Palette_1"));
            // Both taps use the default palette.
            Tap((3, 1), (0, 0));
            Run("drag " + Screen(2, 2) + " " + Screen(5, 2) + " 0.6", "frames 5");
            Assert.Equal(new[] { 1f, 0.5f, 1f, 1f, 1f, 1f }, new[] { Alpha(3, 1), Alpha(0, 0), Alpha(2, 2), Alpha(3, 2), Alpha(4, 2), Alpha(5, 2) });
            // The count drops from 32 to 27, because five cells reached alpha 1: (3,1) and the
            // four dragged cells. The 0.5 cell at (0,0) does not count.
            Assert.Equal(27, Left("Palette_1"));
            float tSize = Camera.main.orthographicSize;
            Run("pinch 2", "frames 5");
            Assert.True(Camera.main.orthographicSize < tSize);
            Run("click Palette_Clear");
            // After Palette_Clear, the tap on the 0.5 cell erases it while the full cell stays at
            // 1.
            Tap((0, 0), (3, 1));
            Assert.Equal(new[] { 0f, 1f }, new[] { Alpha(0, 0), Alpha(3, 1) });
        }

        [Fact]
        public void BucketFillsTheRegionWithOneBucketAndWithoutBucketsOpensThePopup()
        {
            Open("heart");
            Run("click TurtorialBtnClose", "frames 20", "click Palette_Pot");
            Tap((0, 7));
            // One bucket fill uses one bucket and fills (0,7) and (0,6) but not (1,6) or (0,0).
            Assert.Contains("buckets: 2", Run("state"));
            Assert.Equal(20, Left("Palette_2"));
            Assert.Equal(new[] { 1f, 1f, 0f, 0f }, new[] { Alpha(0, 7), Alpha(0, 6), Alpha(1, 6), Alpha(0, 0) });
            // With no buckets left, a bucket tap opens BucketAdPopup and leaves the texture and
            // the counter unchanged.
            TallenorRoot.GetInstance<GameRecordStateModel>().NumberOfRemainingBucket = 0;
            Assert.Contains("popups: BucketAdPopup", Tap((0, 0)));
            Assert.Equal(0f, Alpha(0, 0));
            Assert.Equal(20, Left("Palette_2"));
        }

        [Fact]
        public void LeavingSavesTheMapShowsItPaintedAndReopeningRestores()
        {
            Open("heart");
            Run("click TurtorialBtnClose", "frames 20");
            Tap((3, 1), (0, 0));
            string tOut = Run("back", "frames 60", "state");
            Assert.Contains("saved heart_shot.png", tOut);
            Assert.Contains("grid: Painted", tOut);
            Assert.Equal("heart", Object.FindObjectsOfType<MapSelectVoxelUiControl>().Single().paintVoxelGrid.childVoxelBtns[0].curItemHolder.itemName);
            Assert.Contains("scene: Painting2dSceneManager", Run("click heart", "frames 60"));
            Assert.Equal(new[] { 1f, 0.5f, 0f }, new[] { Alpha(3, 1), Alpha(0, 0), Alpha(4, 1) });
            // Only (3,1) reached alpha 1, so 32 becomes 31.
            Assert.Equal(31, Left("Palette_1"));
        }

        [Fact]
        public void FinishingRecordsOnceReplaysAndEndsWithAVideo()
        {
            Open("heart");
            Run("click TurtorialBtnClose", "frames 20", "click Palette_Pot");
            // Three bucket fills cover the whole heart.
            Tap((0, 7), (0, 0), (3, 3));
            Assert.True(Vox.m_FinishButtonState.finished);
            // The 300 frames let the replay frames be written before the video path is checked.
            Run("frames 300");
            // This overload checks that "heart" occurs exactly once in the list.
            Assert.Single(TallenorRoot.GetInstance<VoxelPaintStateModel>().finishedItemList, "heart");
            string tVideo = Vox.replayManager.videoPath;
            Assert.StartsWith(EngineHost.PersistentDataPath, tVideo);
            Assert.True(Directory.GetFiles(tVideo, "*.png").Length > 30);
            Assert.Contains("scene: MapSceneManager", Run("click ReplayHome", "frames 30"));
        }

        [Fact]
        public void FirstEntryOpensTheVideoGuideUntilClosedAndSendsTheBannerSignals()
        {
            List<bool> tBanner = new List<bool>();
            Start();
            // The listener is added before the picture is opened so that the first signal is
            // caught.
            TallenorRoot.GetInstance<GameGlobalData>().showBannerAdsSignal.AddListener(tBanner.Add);
            Run("frames 150", "click Popup_StoreClose", "frames 30", "click heart", "frames 60");
            Assert.Single(Object.FindObjectsOfType<VideoGuidePopup>());
            Assert.Equal(new[] { true }, tBanner);
            Run("click TurtorialBtnClose", "frames 20", "back", "frames 30", "click heart", "frames 60");
            Assert.Empty(Object.FindObjectsOfType<VideoGuidePopup>());
            // Leaving sends false and re-entering sends true, but the guide stays closed.
            Assert.Equal(new[] { true, false, true }, tBanner);
        }

        [Fact]
        public void MysteryCoverShowsUntilZoomedInAndTheFinishButtonOnlyAtFull()
        {
            Open("mystery_cat");
            Run("click TurtorialBtnClose", "frames 60");
            Assert.True(Vox.surpriseSprite.gameObject.activeSelf);
            Assert.Equal(1f, Vox.surpriseSprite.color.a);
            // A 1.5 pinch zooms in enough to start fading the cover.
            Run("pinch 1.5", "frames 5");
            Assert.True(Vox.surpriseSprite.color.a < 1f);
            Run("click Palette_Pot");
            Tap((0, 1), (0, 0), (0, 6));
            Run("click Palette_2");
            Tap((0, 2), (0, 3), (1, 3), (0, 4), (7, 2), (6, 3), (7, 3), (7, 4), (5, 6), (6, 6), (7, 6), (5, 7), (6, 7));
            Assert.False(Vox.m_FinishButtonState.gameObject.activeSelf);
            // The button appears only when the last cell, (7,7), is painted.
            Tap((7, 7));
            Assert.True(Vox.m_FinishButtonState.gameObject.activeSelf);
            Assert.False(Vox.surpriseSprite.gameObject.activeSelf);
        }

        [Fact]
        public void DebugToolsShowOnlyInGodModeAndCompleteOrHide()
        {
            // The extra commands turn on the debug toggle in settings before the heart is opened.
            Open("heart", "click MapSettingBtn", "frames 30", "click DebugToggle", "click Popup_Close", "frames 30");
            Run("click TurtorialBtnClose", "frames 20", "click hidemesh");
            Assert.Empty(Object.FindObjectsOfType<Painting2DMeshGenerator>());
            Assert.Contains("finished: heart", Run("click drawarea", "frames 90", "state"));
            // The debug state persists, so the God button completes mystery_cat too.
            Run("back", "frames 30", "click MapPageBtn0", "frames 10", "click mystery_cat", "frames 90", "click God", "frames 5");
            Assert.Contains("finished: heart, mystery_cat", Run("state"));
        }
    }
}
