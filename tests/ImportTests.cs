/*
 * Imports a generated 5x3 photo through the album button and checks the result in both painting
 * scenes. Import builds the photo pixel by pixel from Expected and writes it as PNG into the
 * test's data folder. It then gives that path to the host's photo command and clicks through the
 * import; passing true first switches to the chunk scene. Tap turns a world point into a screen
 * point through the main camera. The tests then read textures, the global import list and files in
 * the data folder.
 */
using System.Globalization;
using System.IO;
using System.Linq;
using Game;
using UnityEngine;
using Xunit;
using ZenmeNia;

namespace Tests
{
    /// <summary>A photo imported from the album as a pixel picture; the photo is 5x3: red left two columns, yellow
    /// bottom row and blue above it on the right, so it imports as a 5x3 picture of three regions.</summary>
    public class ImportTests : GameTest
    {
        static readonly Color Red = new Color(1, 0, 0), Blue = new Color(0, 0, 1), Yellow = new Color(1, 1, 0);

        static GameGlobalData Global => TallenorRoot.GetInstance<GameGlobalData>();

        static string Name => Global.importItemList.Single().itemName;

        /// <summary>
        /// Each pixel's color by its place: x of 0 or 1 is red; otherwise y 0 is yellow and y 1 or
        /// 2 is blue. So (3, 0) gives Yellow and (3, 2) gives Blue.
        /// </summary>
        static Color Expected(int x, int y) => x < 2 ? Red : y == 0 ? Yellow : Blue;

        /// <summary>Starts (the 2D switch on for the chunk scene), names the photo and imports it.</summary>
        string Import(bool chunks = false)
        {
            Texture2D tPhoto = new Texture2D(5, 3);
            // i runs through the 15 pixels row by row: i = 7 gives x 2, y 1, so Blue.
            for (int i = 0; i < 15; i++)
            {
                tPhoto.SetPixel(i % 5, i / 5, Expected(i % 5, i / 5));
            }
            string tFile = Path.Combine(DataDir, "photo.png");
            Start();
            File.WriteAllBytes(tFile, tPhoto.EncodeToPNG());
            Run("frames 150", "click Popup_StoreClose", "frames 30");
            if (chunks)
            {
                UseChunkScene();
            }
            return Run("photo " + tFile, "click MapSelectImport", "frames 20", "click ImportAlbum", "frames 60");
        }

        string Tap(float x, float y)
        {
            // Taps land where the world point shows on screen; the sprite-scene test expects
            // Tap(0.5f, 2.5f) to paint pixel (0, 2).
            Vector3 tPoint = Camera.main.WorldToScreenPoint(new Vector3(x, y, 0));
            return Run(string.Format(CultureInfo.InvariantCulture, "tap {0} {1}", tPoint.x, tPoint.y), "frames 30");
        }

        [Fact]
        public void WithoutAPhotoNothingIsImportedAndAnImportPaintsIsListedAndDeletes()
        {
            Start();
            Run("frames 150", "click Popup_StoreClose", "frames 30", "click MapSelectImport", "frames 20");
            // With no photo handed to the host, the album choice leaves no popup open and adds no
            // import.
            Assert.Contains("popups: \n", Run("click ImportAlbum", "frames 20", "state"));
            Assert.Empty(Global.importItemList);

            Assert.Contains("scene: Painting2dSceneManager", Import());
            Painting2dSceneManager tVox = (Painting2dSceneManager)GameGenericSceneBase.Current;
            Texture2D tGray = tVox.grayscaleLayer.GetComponent<SpriteRenderer>().sprite.texture;
            Assert.Equal(new[] { 5, 3 }, new[] { tGray.width, tGray.height });
            Run("click TurtorialBtnClose", "frames 20");
            Tap(0.5f, 2.5f);
            Assert.Equal(1f, tVox.paintLayer.GetComponent<SpriteRenderer>().sprite.texture.GetPixel(0, 2).a);
            Assert.Contains("grid: Painted", Run("back", "frames 60", "state"));
            MapSelectVoxelUiControl tMap = Object.FindObjectsOfType<MapSelectVoxelUiControl>().Single();
            Assert.Equal(Name, tMap.paintVoxelGrid.childVoxelBtns.Single().curItemHolder.itemName);
            // Deleting from the second map page must clear both the import list and the saved
            // files in the data folder's import directory.
            Run("click MapPageBtn2", "frames 5", "click DeleteBtn", "click DeletePanelBtnOK");
            Assert.Empty(Global.importItemList);
            Assert.Empty(Directory.GetFiles(Path.Combine(DataDir, "import")));
        }

        [Fact]
        public void AnImportedNonSquarePictureFillsToTheEndAndReplaysInTheSpriteScene()
        {
            Import();
            Painting2dSceneManager tVox = (Painting2dSceneManager)GameGenericSceneBase.Current;
            Run("click TurtorialBtnClose", "frames 20", "click Palette_Pot");
            // One tap in each region, red, yellow and blue, with the pot tool, is enough to finish
            // the picture.
            Tap(0.5f, 2.5f);
            Tap(4.5f, 0.5f);
            Tap(4.5f, 2.5f);
            Assert.True(tVox.m_FinishButtonState.finished);
            Run("frames 300");
            Assert.Equal(new[] { Name }, TallenorRoot.GetInstance<VoxelPaintStateModel>().finishedItemList);
            Texture2D tReplay = tVox.recordPaintLayer.GetComponent<SpriteRenderer>().sprite.texture;
            Assert.All(Enumerable.Range(0, 15), i => Assert.Equal(Expected(i % 5, i / 5), tReplay.GetPixel(i % 5, i / 5)));
        }

        [Fact]
        public void AnImportedNonSquarePictureFillsToTheEndReplaysAndKeepsItsThumbnailInTheChunkScene()
        {
            Assert.Contains("scene: PixelSceneManager", Import(true));
            Run("click Palette_Pot", "frames 40");
            // The same three regions, given in this scene's world coordinates.
            Tap(-2f, 1f);
            Tap(2f, -1f);
            Tap(2f, 1f);
            Assert.Contains("finished: " + Name, Run("frames 60", "state"));
            ColorZPixel.PixelReplayPopup tReplay = Object.FindObjectsOfType<ColorZPixel.PixelReplayPopup>().Single();
            Run("frames 100");
            // The replay path may be either a folder or a file.
            Assert.True(Directory.Exists(tReplay.videoPath) || File.Exists(tReplay.videoPath));
            Run("click ReplayBack", "back", "frames 60");
            Texture2D tShot = new Texture2D(2, 2);
            // The thumbnail, saved under the item's name, must match every pixel of the photo.
            tShot.LoadImage(File.ReadAllBytes(Path.Combine(DataDir, Name + "_shot.png")));
            Assert.All(Enumerable.Range(0, 15), i => Assert.Equal(Expected(i % 5, i / 5), tShot.GetPixel(i % 5, i / 5)));
        }
    }
}
