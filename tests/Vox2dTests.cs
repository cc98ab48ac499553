using System;
using System.Linq;
using Game;
using UnityEngine;
using Xunit;
using Xunit.Abstractions;
using ZenmeNia;

namespace Tests
{
    public class Vox2dTests : GameTest
    {
        readonly ITestOutputHelper m_Out;

        public Vox2dTests(ITestOutputHelper output)
        {
            m_Out = output;
        }

        string Open(string item)
        {
            Start();
            EngineHost.LogEnabled = true;
            string tOut = Run("frames 150");
            GameGlobalData tGlobal = TallenorRoot.GetInstance<GameGlobalData>();
            tGlobal.curVoxelItem = VoxelAssetControl.Instance.pixelItemsList.First(h => h.itemName == item);
            TallenorMainController.EnterScene(TallenorSceneID.Vox);
            return tOut + Run("frames 60", "state");
        }

        static string Tap(int x, int y)
        {
            Vector3 tPoint = Camera.main.WorldToScreenPoint(new Vector3(x + 0.5f, y + 0.5f, 0));
            return "tap " + tPoint.x.ToString(System.Globalization.CultureInfo.InvariantCulture) + " " + tPoint.y.ToString(System.Globalization.CultureInfo.InvariantCulture);
        }

        [Fact]
        public void Scratch()
        {
            Start();
            EngineHost.LogEnabled = true;
            m_Out.WriteLine(Run("frames 150", "back", "click MapSettingBtn", "frames 10", "click DebugToggle", "frames 10", "back", "frames 30", "state"));
            TallenorDebugSettingsData.Instance.IsGodModeEnabled = true;
            GameGlobalData tGlobal = TallenorRoot.GetInstance<GameGlobalData>();
            tGlobal.curVoxelItem = VoxelAssetControl.Instance.pixelItemsList.First(h => h.itemName == "mystery_cat");
            TallenorMainController.EnterScene(TallenorSceneID.Vox);
            string tOut = Run("frames 90", "click TurtorialBtnClose", "frames 30");
            var tVox = (Painting2dSceneManager)GameGenericSceneBase.Current;
            Log(tOut + " size " + Camera.main.orthographicSize + " cover " + tVox.surpriseSprite.gameObject.activeInHierarchy + " a=" + tVox.surpriseSprite.color.a + " dbg " + tVox.DebugView.gameObject.activeInHierarchy);
            tOut = Run(Tap(1, 1));
            Log(tOut + " size " + Camera.main.orthographicSize + " cover " + tVox.surpriseSprite.gameObject.activeInHierarchy + " a=" + tVox.surpriseSprite.color.a);
            tOut = Run("pinch 3", "frames 5");
            Log(tOut + " size " + Camera.main.orthographicSize + " cover " + tVox.surpriseSprite.gameObject.activeInHierarchy + " a=" + tVox.surpriseSprite.color.a);
            tOut = Run("key R", "frames 100");
            Log(tOut + " size " + Camera.main.orthographicSize + " cover " + tVox.surpriseSprite.gameObject.activeInHierarchy + " a=" + tVox.surpriseSprite.color.a);
            bool tMesh = UnityEngine.Object.FindObjectsOfType<Painting2DMeshGenerator>().Length > 0;
            tOut = Run("click hidemesh");
            Log(tOut + " mesh " + tMesh + " -> " + (UnityEngine.Object.FindObjectsOfType<Painting2DMeshGenerator>().Length > 0));
            tOut = Run("click God", "frames 60", "state");
            Log(tOut + " finishbtn " + tVox.m_FinishButtonState.gameObject.activeInHierarchy + " cover " + tVox.surpriseSprite.gameObject.activeInHierarchy);
        }

        void Log(string text)
        {
            m_Out.WriteLine(text);
            m_Out.WriteLine(string.Join(",", UnityEngine.Object.FindObjectsOfType<PalettePixelButton>().Select(b => b.name + ":" + b.remainingPixels)));
            Texture2D tTex = ((Painting2dSceneManager)GameGenericSceneBase.Current).paintLayer.GetComponent<SpriteRenderer>().sprite.texture;
            string tRows = "";
            for (int y = 7; y >= 0; y--)
            {
                for (int x = 0; x < 8; x++)
                {
                    Color c = tTex.GetPixel(x, y);
                    tRows += c.a == 0 ? "." : c.a < 1 ? "h" : c.r > 0.9f && c.g > 0.9f ? "W" : "R";
                }
                tRows += "\n";
            }
            m_Out.WriteLine(tRows);
        }

        static string Drag(int x1, int y1, int x2, int y2, float hold)
        {
            Vector3 a = Camera.main.WorldToScreenPoint(new Vector3(x1 + 0.5f, y1 + 0.5f, 0));
            Vector3 b = Camera.main.WorldToScreenPoint(new Vector3(x2 + 0.5f, y2 + 0.5f, 0));
            return string.Format(System.Globalization.CultureInfo.InvariantCulture, "drag {0} {1} {2} {3} {4}", a.x, a.y, b.x, b.y, hold);
        }
    }
}
