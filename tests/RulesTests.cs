/*
 * Checks rules the painting scenes depend on: the saved game record across a restart, bucket use
 * by a subscriber, the 2D operation record shared by the sprite and chunk scenes, and the 3D
 * operation list written from several threads at once. Record and Paint fetch the shared models
 * from TallenorRoot on each use. Vox casts the current scene to the 2D sprite scene, and Tap and
 * Alpha act on it.
 */
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text.Json;
using System.Threading.Tasks;
using ColorZPixel;
using Game;
using Host;
using TabTale.Plugins.PSDK;
using UnityEngine;
using Xunit;
using ZenmeNia;

namespace Tests
{
    /// <summary>Rules the jobs rest on: the saved record, a subscriber's buckets, the 2D record shared by both 2D scenes,
    /// and the 3D operation record filled from several threads.</summary>
    public class RulesTests : GameTest
    {
        static GameRecordStateModel Record => TallenorRoot.GetInstance<GameRecordStateModel>();

        static VoxelPaintStateModel Paint => TallenorRoot.GetInstance<VoxelPaintStateModel>();

        static Painting2dSceneManager Vox => (Painting2dSceneManager)GameGenericSceneBase.Current;

        /// <summary>Taps cell (x, y) of the 2D sprite scene as the camera stands now.</summary>
        string Tap(int x, int y)
        {
            // Cell (x, y) spans x to x+1 in world units, so adding 0.5 aims at its centre; the 30
            // frames let the paint show before the next check.
            Vector3 tPoint = Camera.main.WorldToScreenPoint(new Vector3(x + 0.5f, y + 0.5f, 0));
            return Run(string.Format(CultureInfo.InvariantCulture, "tap {0} {1}", tPoint.x, tPoint.y), "frames 30");
        }

        /// <summary>Runs past the logo, closes the first-run store and opens heart in the 2D sprite scene.</summary>
        void OpenHeart()
        {
            // Both 2D tests expect heart to open in the sprite scene, so this runs after Start and
            // before any UseChunkScene.
            Run("frames 200", "click Popup_StoreClose", "frames 30", "click heart", "frames 60", "click TurtorialBtnClose", "frames 20");
        }

        static int Left(string key) => Object.FindObjectsOfType<PalettePixelButton>().Single(b => b.name == key).remainingPixels;

        /// <summary>
        /// Rounding to one decimal lets the texture alpha be compared with exact values such as 0.
        /// </summary>
        static float Alpha(int x, int y) => (float)System.Math.Round(Vox.paintLayer.GetComponent<SpriteRenderer>().sprite.texture.GetPixel(x, y).a, 1);

        [Fact]
        public void TheRecordKeepsDatesAndCountsAcrossARestartReadsMissingAsDefaultsAndIgnoresASavedGodFlag()
        {
            Start();
            Run("frames 2");
            System.DateTime tLock = Record.specialLockClickStore;
            // The first start sets the store lock date between 13.9 and 14 days ahead.
            Assert.InRange(tLock, System.DateTime.Now.AddDays(13.9), System.DateTime.Now.AddDays(14));
            System.DateTime tExpiry = new System.DateTime(2031, 2, 3, 4, 5, 6, System.DateTimeKind.Utc).AddTicks(1234567);
            Record.ExpirationDate = tExpiry;
            string tFile = Path.Combine(DataDir, "GameRecordState.json");
            var tSaved = JsonSerializer.Deserialize<Dictionary<string, string>>(File.ReadAllText(tFile));
            // Both spellings of a god flag are written into the saved file, and neither may turn
            // god mode on after the restart.
            tSaved["IsGod"] = "1";
            tSaved["isGod"] = "true";
            File.WriteAllText(tFile, JsonSerializer.Serialize(tSaved));

            // A new host over the same data directory restarts the game from the saved files.
            Game = new GameHost(DataDir);
            Run("frames 5");
            Assert.Equal(tLock, Record.specialLockClickStore);
            // The expiry keeps its sub-second ticks and its UTC kind through the save.
            Assert.Equal((tExpiry, System.DateTimeKind.Utc), (Record.ExpirationDate, Record.ExpirationDate.Kind));
            // The second host start makes the session count 2, and a key that was never saved
            // reads 0.
            Assert.Equal(2, Record.GetInt("GameSessionCount"));
            Assert.Equal(0, Record.GetInt("neverSet"));
            Assert.Equal(VoxelGridType.AllPixel, Record.curGridType);
            Assert.False(Record.IsGod);
            Assert.False(TallenorRoot.GetInstance<GameGlobalData>().IsSubscriptionActive());
        }

        [Fact]
        public void ASubscriberWithoutBucketsFillsWithoutTheBucketPopupAndTheCountStaysAtZero()
        {
            Start();
            OpenHeart();
            Record.NumberOfRemainingBucket = 0;
            // Marking the weekly product as owned makes the player a subscriber.
            PsdkBillingService.Instance.SetOwnedForTest("com.norsano.voxelcoloring.weekly");
            Run("frames 5", "click Palette_Pot");
            Assert.DoesNotContain("BucketAdPopup", Tap(0, 7) + Run("state"));
            // The fill took place, leaving 20 for Palette_2, while the bucket count stays at 0.
            Assert.Equal(20, Left("Palette_2"));
            Assert.Equal(0, Record.NumberOfRemainingBucket);
        }

        [Fact]
        public void TheSpriteScenesRecordKeepsAClearedCellAndTheChunkSceneReadsItsPaintedCells()
        {
            Start();
            OpenHeart();
            // (3,1) is painted right, (0,0) gets a wrong mark, and (1,0) is tapped and then
            // cleared.
            Tap(3, 1);
            Tap(0, 0);
            Tap(1, 0);
            Run("click Palette_Clear");
            Tap(1, 0);
            Run("back", "frames 60", "click heart", "frames 60");
            // The cleared cell stays transparent when the sprite scene reopens.
            Assert.Equal(0f, Alpha(1, 0));

            Run("back", "frames 60");
            UseChunkScene();
            Assert.Contains("scene: PixelSceneManager", Run("click heart", "frames 60"));
            Pixel2dCellGenerator tCells = Object.FindObjectsOfType<PixelSceneManager>().Single().cellGenerator;
            Assert.True(tCells.GetPixelQuadNoJudge(3, 1).isFinished);
            Assert.False(tCells.GetPixelQuadNoJudge(0, 0).isFinished);
            // The wrong mark at (0,0) carries the selected colour, the same one the right cell
            // (3,1) has.
            Assert.Equal(tCells.GetPixelQuadNoJudge(3, 1).curColor, tCells.GetPixelQuadNoJudge(0, 0).curColor);
            Assert.Equal(0f, tCells.GetPixelQuadNoJudge(1, 0).curColor.a);
            // Only the one right cell counts against Palette_1, leaving 31.
            Assert.Equal(31, Left("Palette_1"));
        }

        [Fact]
        public void TheOperationRecordKeepsEveryEntryAddedFromSeveralThreads()
        {
            Start();
            Paint.SetpFilePath("cube");
            Assert.True(Paint.LoadOperationData());
            // Four writers at once, as the bucket worker and the main thread may be.
            var tStart = new System.Threading.Barrier(4);
            Task.WaitAll(Enumerable.Range(0, 4).Select(t => Task.Factory.StartNew(() =>
            {
                tStart.SignalAndWait();
                // Writer t adds every fourth index starting at t, so each writer adds 10000 and no
                // index repeats.
                for (int i = t; i < 40000; i += 4)
                {
                    Paint.AddOperationData(new VoxelCubeData { o = i, ok = true });
                }
            }, TaskCreationOptions.LongRunning)).ToArray());
            // All 40000 entries must be present, so no concurrent add was lost.
            Assert.Equal(40000, Paint.GetOperationDatas.Count);
            Assert.True(Paint.havePaintOperation);
        }
    }
}
