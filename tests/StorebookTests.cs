/*
 * Drives the 2D chunk-quad scene on the 8x8 heart picture: taps, long-press drags, zoom, clearing,
 * buckets, saving, restoring and finishing. Open starts the game, switches the map to the chunk
 * scene and opens heart. At turns a cell into screen coordinates for tap and drag commands, and
 * Cell and Left read a cell's state and a palette's remaining count from the live scene. The files
 * heart_ope.txt and heart_shot.png in DataDir are read back to check what a visit left behind.
 */
using System.Globalization;
using System.IO;
using System.Linq;
using ColorZPixel;
using Game;
using UnityEngine;
using Xunit;
using ZenmeNia;

namespace Tests
{
    /// <summary>The 2D chunk-quad scene (Storebook), opened from the map with the 2D switch on, painting heart
    /// (8x8: colour 0 red, colour 1 white; cell (3,3) red, (2,1) white, row 4 all red).</summary>
    public class StorebookTests : GameTest
    {
        /// <summary>
        /// The red of colour 0 as it appears in textures and the thumbnail.
        /// </summary>
        static readonly Color Red = new Color32(0xE0, 0x28, 0x2D, 255);

        string Open()
        {
            Start();
            return Run("frames 150", "click Popup_StoreClose", "frames 30") + UseChunkScene() + Run("click heart", "frames 60");
        }

        /// <summary>Screen pixels of cell (x, y) as the camera shows it now.</summary>
        static string At(int x, int y)
        {
            // The 8x8 picture is centred on the origin, so cell 0 sits at -3.5 and cell 7 at 3.5.
            Vector3 tPos = Camera.main.WorldToScreenPoint(new Vector3(x - 3.5f, y - 3.5f, 0f));
            return tPos.x.ToString(CultureInfo.InvariantCulture) + " " + tPos.y.ToString(CultureInfo.InvariantCulture);
        }

        string Tap(int x, int y)
        {
            return Run("tap " + At(x, y));
        }

        static PixelSceneManager Scene => Object.FindObjectsOfType<PixelSceneManager>().Single();

        static PixelQuad Cell(int x, int y) => Scene.cellGenerator.GetPixelQuadNoJudge(x, y);

        static int Left(string key) => Object.FindObjectsOfType<PalettePixelButton>().Single(b => b.name == key).remainingPixels;

        [Fact]
        public void TapsAndLongPressDragPaintZoomAndClearIntoTheRecordFile()
        {
            Assert.Contains("scene: PixelSceneManager", Open());
            // Each of the two colours starts with 32 cells, 64 in all.
            Assert.Equal(new[] { 32, 32 }, new[] { Left("Palette_1"), Left("Palette_2") });
            Tap(3, 3);
            Run("frames 40");
            // The first tap zooms the camera to size 5; the 40 frames let the zoom settle.
            Assert.Equal(5f, Camera.main.orthographicSize);
            Tap(3, 3);
            Tap(2, 1);
            // A drag held for 0.6 along row 4 paints red cells of that row.
            Run("drag " + At(1, 4) + " " + At(5, 4) + " 0.6");
            Assert.True(Cell(3, 3).isFinished && Cell(5, 4).isFinished);
            // (2,1) is white, so the red tap leaves it unfinished but still draws red into chunk
            // (0,0)'s texture.
            Assert.False(Cell(2, 1).isFinished);
            Assert.Equal(Red, Scene.cellGenerator.chunkArray[0, 0].texture.GetPixel(2, 1));
            // Five red cells are done, so 32 - 5 = 27 are left and progress is 5/64.
            Assert.Equal(27, Left("Palette_1"));
            Assert.Equal(5f / 64, Scene.finishBtnState.GetComponentInChildren<UnityEngine.UI.Image>(true).fillAmount);
            Run("pinch 0.5");
            // Pinching out zooms past size 9, and pinching back in returns to exactly 5.
            Assert.True(Camera.main.orthographicSize > 9f);
            Run("pinch 2");
            Assert.Equal(5f, Camera.main.orthographicSize);
            Run("click Palette_Clear");
            Tap(2, 1);
            Assert.Equal(0f, Cell(2, 1).curColor.a);
            Assert.Contains("saved heart_ope.txt", Run("back", "frames 30"));
            // The saved file holds one JSON line per finished cell with colour index 0 and none
            // for the cleared mark; the ids fit y * 8 + x, with 27 = 3 * 8 + 3 for (3,3) and 34 to
            // 37 for x 2 to 5 in row 4.
            Assert.Equal(new[] { 27, 34, 35, 36, 37 }.Select(i => "{\"id\":" + i + ",\"ci\":0,\"rm\":false}"),
                File.ReadAllLines(Path.Combine(DataDir, "heart_ope.txt")));
        }

        [Fact]
        public void TapAndDragErasesSurviveARestart()
        {
            Open();
            Tap(2, 1);
            Tap(3, 6);
            // The first visit marks (2,1) and (3,6); the second erases (2,1) with a tap and (3,6)
            // with a drag.
            Run("back", "frames 60", "click heart", "frames 60", "click Palette_Clear");
            Tap(2, 1);
            Run("pinch 2");
            Run("drag " + At(3, 6) + " " + At(4, 6) + " 0.6", "back", "frames 60");
            Open();
            // After a full restart both cells are transparent and the operation file is empty.
            Assert.Equal(new[] { 0f, 0f }, new[] { Cell(2, 1).curColor.a, Cell(3, 6).curColor.a });
            Assert.Empty(File.ReadAllLines(Path.Combine(DataDir, "heart_ope.txt")));
        }

        [Fact]
        public void TheDebugButtonCompletesThePictureOnlyInGodMode()
        {
            // The 2D switch is in Settings' debug panel, so god mode is on; it is turned off, then on again.
            Open();
            string[] tToggleGodMode = { "back", "frames 30", "click MapSettingBtn", "frames 30", "click DebugToggle", "click Popup_Close", "frames 30", "click heart", "frames 60" };
            Run(tToggleGodMode);
            // With god mode off the God button cannot be clicked, which the runner reports as an
            // error.
            Assert.StartsWith("error: click God", Run("click God"));
            Run(tToggleGodMode);
            Assert.Contains("finished: heart", Run("click God", "frames 60", "state"));
        }

        [Fact]
        public void BucketFillsTheRegionAndWithoutBucketsOpensThePopup()
        {
            Open();
            Run("click Palette_Pot", "frames 40");
            Tap(2, 0);
            // One fill leaves 2 buckets and 12 cells left for Palette_2.
            Assert.Contains("buckets: 2", Run("frames 30", "state"));
            Assert.Equal(12, Left("Palette_2"));
            // The fill reaches (7,3) but not (0,6), so it stays within the connected region.
            Assert.True(Cell(7, 3).isFinished && !Cell(0, 6).isFinished);
            // With no buckets, the next fill tap opens the ad popup and changes nothing.
            TallenorRoot.GetInstance<GameGlobalData>().BucketNumber = 0;
            Tap(0, 6);
            Assert.Contains("popups: BucketAdPopup", Run("frames 30", "state"));
            Assert.Equal(12, Left("Palette_2"));
            Assert.False(Cell(0, 6).isFinished);
        }

        [Fact]
        public void LeavingSavesProgressAndThumbnailAndReopeningRestoresIt()
        {
            Open();
            Tap(3, 3);
            Run("frames 40");
            Tap(3, 3);
            Tap(2, 1);
            string tOut = Run("back", "frames 60", "state");
            Assert.Contains("saved heart_shot.png", tOut);
            Assert.Contains("painted: heart", tOut);
            Texture2D tShot = new Texture2D(2, 2);
            tShot.LoadImage(File.ReadAllBytes(Path.Combine(DataDir, "heart_shot.png")));
            // The thumbnail shows the wrong red mark at (2,1) as well as the right cell at (3,3).
            Assert.Equal(Red, tShot.GetPixel(3, 3));
            Assert.Equal(Red, tShot.GetPixel(2, 1));
            MapSelectVoxelUiControl tMap = Object.FindObjectsOfType<MapSelectVoxelUiControl>().Single();
            Assert.Equal("heart", tMap.paintVoxelGrid.childVoxelItems.First().itemName);
            Assert.Contains("scene: PixelSceneManager", Run("click heart", "frames 60"));
            Assert.True(Cell(3, 3).isFinished);
            Assert.Equal(Red, Cell(2, 1).curColor);
            // (2,1) comes back red but unfinished, so Palette_1 counts only (3,3), leaving 31.
            Assert.Equal(31, Left("Palette_1"));
        }

        [Fact]
        public void FinishingRecordsItOnceAndReplaysIntoAVideo()
        {
            Open();
            Run("click Palette_Pot", "frames 40");
            // A fill plus taps at (2,7) and (3,3) complete heart.
            Tap(2, 0);
            Run("frames 30");
            Tap(2, 7);
            Run("frames 30");
            Tap(3, 3);
            Assert.Contains("finished: heart", Run("frames 60", "state"));
            Assert.True(Scene.finishBtnState.finished);
            PixelReplayPopup tReplay = Object.FindObjectsOfType<PixelReplayPopup>().Single();
            Run("frames 100");
            // After 100 frames the replay has written something at its video path, either a file
            // or a directory.
            Assert.True(Directory.Exists(tReplay.videoPath) || File.Exists(tReplay.videoPath));
            Run("click ReplayBack");
            Assert.Empty(Object.FindObjectsOfType<PixelReplayPopup>());
            Run("back", "frames 60", "click heart", "frames 60");
            VoxelPaintStateModel tPaint = TallenorRoot.GetInstance<VoxelPaintStateModel>();
            // The map spent the count on its level-up check; reopening the finished picture does not count it again.
            Assert.Equal(0, tPaint.curFinishedCount);
            // The finished list holds heart exactly once.
            Assert.Equal(new[] { "heart" }, tPaint.finishedItemList);
        }
    }
}
