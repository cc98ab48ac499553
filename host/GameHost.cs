using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using Game;
using UnityEngine;
using UnityEngine.EventSystems;
using ZenmeNia;

namespace Host
{
    /// <summary>
    /// Plays Unity's part for the game: sets the screen and data folders, supplies the scenes and
    /// prefabs, boots the game's own root, runs frames and turns typed commands into input. Each
    /// command returns what changed.
    /// </summary>
    public class GameHost
    {
        readonly StringBuilder m_Out = new StringBuilder();
        Dictionary<string, string> m_Last = new Dictionary<string, string>();
        int m_ExceptionsSeen;

        public GameHost(string dataDir, int width = 1080, int height = 1920, bool log = false)
        {
            EngineHost.Reset();
            TallenorRoot.Reset();
            Catalog.Clear();
            EngineHost.LogEnabled = log;
            Directory.CreateDirectory(dataDir);
            EngineHost.PersistentDataPath = Path.GetFullPath(dataDir);
            Screen.width = width;
            Screen.height = height;
            EngineHost.PrefabProvider = Catalog.Prefab;
            EngineHost.SceneProvider = LoadScene;
            TallenorRoot.Boot();
            EngineHost.Frame();
            m_Last = Snapshot();
        }

        static void LoadScene(string name)
        {
            GameObject tScene = Catalog.Scene(name);
            if (tScene == null)
            {
                Debug.LogError("Host: no scene named " + name);
                return;
            }
            GameObject tLive = UnityEngine.Object.Instantiate(tScene);
            tLive.name = name;
            UnityEngine.Object.Destroy(tScene);
        }

        /// <summary>Runs one command line and returns what changed (or an error line).</summary>
        public string Run(string line)
        {
            m_Out.Clear();
            string[] tArgs = line.Split(new[] { ' ', '\t' }, StringSplitOptions.RemoveEmptyEntries);
            if (tArgs.Length == 0)
            {
                return string.Empty;
            }
            try
            {
                switch (tArgs[0])
                {
                    case "frames": EngineHost.Frames(int.Parse(tArgs[1])); break;
                    case "click": Click(string.Join(" ", tArgs.Skip(1))); break;
                    case "tap": Tap(Number(tArgs[1]), Number(tArgs[2])); break;
                    case "drag": Drag(new Vector2(Number(tArgs[1]), Number(tArgs[2])), new Vector2(Number(tArgs[3]), Number(tArgs[4])), tArgs.Length > 5 ? Number(tArgs[5]) : 0f); break;
                    case "pinch": Pinch(Number(tArgs[1])); break;
                    case "back": m_Out.AppendLine("back " + (TallenorMainController.Instance.HandleBackButton() ? "handled" : "not handled")); EngineHost.Frame(); break;
                    case "key": EngineHost.PressKey((KeyCode)Enum.Parse(typeof(KeyCode), tArgs[1], true)); EngineHost.Frame(); break;
                    case "state": State(); return m_Out.ToString();
                    case "photo": EtceteraAndroid.albumPhotoPath = Path.GetFullPath(string.Join(" ", tArgs.Skip(1))); break;
                    default: return "error: unknown command '" + tArgs[0] + "'\n";
                }
            }
            catch (Exception e) when (e is FormatException || e is IndexOutOfRangeException || e is ArgumentException || e is OverflowException)
            {
                return "error: " + line + ": " + e.Message + "\n";
            }
            catch (Exception e)
            {
                // A handler the command called directly threw: logged as the engine logs a script's, and play goes on.
                m_Out.AppendLine("exception: " + e.GetType().Name + ": " + e.Message);
            }
            Changes();
            return m_Out.ToString();
        }

        static float Number(string text)
        {
            return float.Parse(text, CultureInfo.InvariantCulture);
        }

        /// <summary>Presses a shown TallenorUINormalButton by key or id: active, and in the newest popup while one is
        /// open. Else clicks a shown object of that name with a pointer-click handler, or a shown map picture by its
        /// item name, as a tap on it. Any other name is an error.</summary>
        void Click(string name)
        {
            if (string.IsNullOrEmpty(name))
            {
                throw new ArgumentException("click needs a name");
            }
            GameObject tPopup = TopPopup();
            TallenorUINormalButton tButton = UnityEngine.Object.FindObjectsOfType<TallenorUINormalButton>()
                .FirstOrDefault(b => (b.ButtonKey == name || (b.ButtonID != TallenorUIButtonID.None && b.ButtonID.ToString() == name)) && OnScreen(b, tPopup));
            if (tButton != null)
            {
                m_Out.AppendLine("click " + name);
                tButton.OnClick();
                EngineHost.Frame();
                return;
            }
            GameObject tTarget = UnityEngine.Object.FindObjectsOfType<MonoBehaviour>()
                .Where(m => m is IPointerClickHandler && m.isActiveAndEnabled && OnScreen(m, tPopup) && (m.name == name || (m is MapSelectVoxelButton b && b.curItemHolder != null && b.curItemHolder.itemName == name)))
                .Select(m => m.gameObject).FirstOrDefault();
            if (tTarget == null)
            {
                throw new ArgumentException("no " + name + " on screen");
            }
            m_Out.AppendLine("click " + name);
            foreach (IPointerClickHandler tHandler in tTarget.GetComponents<IPointerClickHandler>())
            {
                tHandler.OnPointerClick(new PointerEventData(null));
            }
            EngineHost.Frame();
        }

        /// <summary>The newest open popup: a popup of the game's, the video guide or a replay.</summary>
        static GameObject TopPopup()
        {
            return UnityEngine.Object.FindObjectsOfType<MonoBehaviour>()
                .Where(m => m.isActiveAndEnabled && (m is GameGenericPopupBase || m is VideoGuidePopup || m is VoxelReplayPopup || m is ColorZPixel.PixelReplayPopup))
                .Select(m => m.gameObject).LastOrDefault();
        }

        /// <summary>Active, inside popup, the newest one, while one is open, and, in a canvas, at least in part on the screen (by
        /// its own UI rect or its nearest parent's).</summary>
        static bool OnScreen(Component c, GameObject popup)
        {
            return c.gameObject.activeInHierarchy && (popup == null || c.transform.IsChildOf(popup.transform)) && !OffScreen(c.GetComponentInParent<RectTransform>());
        }

        /// <summary>Whether a UI object in a canvas lies wholly off the screen.</summary>
        static bool OffScreen(RectTransform rect)
        {
            Canvas tCanvas = rect == null ? null : RootCanvas(rect);
            if (tCanvas == null)
            {
                return false;
            }
            Camera tCamera = tCanvas.renderMode == RenderMode.ScreenSpaceOverlay ? null : tCanvas.worldCamera;
            var tCorners = new Vector3[4];
            rect.GetWorldCorners(tCorners);
            Vector2[] tScreen = tCorners.Select(w => tCamera != null ? (Vector2)tCamera.WorldToScreenPoint(w)
                : (Vector2)tCanvas.transform.InverseTransformPoint(w) * tCanvas.scaleFactor + new Vector2(Screen.width, Screen.height) / 2).ToArray();
            return tScreen.Max(p => p.x) < 0 || tScreen.Min(p => p.x) > Screen.width || tScreen.Max(p => p.y) < 0 || tScreen.Min(p => p.y) > Screen.height;
        }

        /// <summary>The outermost canvas a transform is in, or null.</summary>
        static Canvas RootCanvas(Transform transform)
        {
            Canvas tCanvas = null;
            for (Transform t = transform; t != null; t = t.parent)
            {
                tCanvas = t.GetComponent<Canvas>() ?? tCanvas;
            }
            return tCanvas;
        }

        void Tap(float x, float y)
        {
            EngineHost.Fingers.Add(new Vector2(x, y));
            EngineHost.Frame();
            EngineHost.Fingers.Clear();
            EngineHost.Frames(2);
        }

        /// <summary>A one-finger drag; the finger is first held still for hold seconds (a long press). As Unity's event
        /// system, the UI object under the finger gets pointer down, begin drag, a drag each move, pointer up and end drag,
        /// each at the first object up its parents that takes it.</summary>
        void Drag(Vector2 from, Vector2 to, float hold)
        {
            const int tSteps = 10;
            GameObject tHit = UiHit(from);
            PointerEventData tData = new PointerEventData(null) { position = from };
            GameObject tPress = Send<IPointerDownHandler>(tHit, h => h.OnPointerDown(tData)), tDrag = null;
            EngineHost.Fingers.Add(from);
            EngineHost.Frames(1 + Mathf.CeilToInt(hold * 30f));
            for (int i = 1; i <= tSteps; i++)
            {
                EngineHost.Fingers[0] = Vector2.Lerp(from, to, (float)i / tSteps);
                tData.delta = EngineHost.Fingers[0] - tData.position;
                tData.position = EngineHost.Fingers[0];
                if (i == 1)
                {
                    tDrag = Send<IBeginDragHandler>(tHit, h => h.OnBeginDrag(tData));
                    if (tPress != null && tPress != tDrag)
                    {
                        Send<IPointerUpHandler>(tPress, h => h.OnPointerUp(tData));
                        tPress = null;
                    }
                }
                Send<IDragHandler>(tDrag, h => h.OnDrag(tData));
                EngineHost.Frame();
            }
            EngineHost.Fingers.Clear();
            Send<IPointerUpHandler>(tPress, h => h.OnPointerUp(tData));
            Send<IEndDragHandler>(tDrag, h => h.OnEndDrag(tData));
            EngineHost.Frames(2);
        }

        /// <summary>The topmost UI object under a screen point that takes pointer or drag events (the newest popup's first).</summary>
        static GameObject UiHit(Vector2 screen)
        {
            GameObject tPopup = TopPopup();
            List<Transform> tRoots = UnityEngine.Object.FindObjectsOfType<Transform>().Where(t => t.parent == null).ToList();
            return UnityEngine.Object.FindObjectsOfType<MonoBehaviour>()
                .Where(m => m is IEventSystemHandler && m.isActiveAndEnabled && m.transform is RectTransform && Under((RectTransform)m.transform, screen))
                .OrderBy(m => tPopup != null && m.transform.IsChildOf(tPopup.transform))
                .ThenBy(m => DrawOrder(m.transform, tRoots), StringComparer.Ordinal)
                .Select(m => m.gameObject).LastOrDefault();
        }

        static bool Under(RectTransform rect, Vector2 screen)
        {
            Canvas tCanvas = RootCanvas(rect);
            if (tCanvas == null)
            {
                return false;
            }
            Vector3 tWorld;
            Camera tCamera = tCanvas.renderMode == RenderMode.ScreenSpaceOverlay ? null : tCanvas.worldCamera;
            if (tCamera != null)
            {
                tWorld = tCamera.ScreenToWorldPoint(new Vector3(screen.x, screen.y, Vector3.Dot(tCanvas.transform.position - tCamera.transform.position, tCamera.transform.forward)));
            }
            else
            {
                tWorld = tCanvas.transform.TransformPoint((screen - new Vector2(Screen.width, Screen.height) / 2) / tCanvas.scaleFactor);
            }
            Vector3 tLocal = rect.InverseTransformPoint(tWorld);
            Rect tRect = rect.rect;
            return tLocal.x >= tRect.xMin && tLocal.x <= tRect.xMax && tLocal.y >= tRect.yMin && tLocal.y <= tRect.yMax;
        }

        /// <summary>Later in the hierarchy is drawn on top: the root's place, then each sibling index.</summary>
        static string DrawOrder(Transform t, List<Transform> roots)
        {
            string tOrder = string.Empty;
            for (; t.parent != null; t = t.parent)
            {
                tOrder = "/" + t.GetSiblingIndex().ToString("D6") + tOrder;
            }
            return roots.IndexOf(t).ToString("D6") + tOrder;
        }

        /// <summary>Calls the handlers of the first object from go up its parents that has one; returns that object.
        /// A handler's exception is logged and caught, as the event system does.</summary>
        static GameObject Send<T>(GameObject go, Action<T> call) where T : class
        {
            for (Transform t = go != null ? go.transform : null; t != null; t = t.parent)
            {
                T[] tHandlers = t.gameObject.GetComponents<MonoBehaviour>().Where(m => m.isActiveAndEnabled).OfType<T>().ToArray();
                if (tHandlers.Length == 0)
                {
                    continue;
                }
                foreach (T tHandler in tHandlers)
                {
                    try
                    {
                        call(tHandler);
                    }
                    catch (Exception e)
                    {
                        EngineHost.CaughtExceptions.Add(e);
                        Debug.LogException(e);
                    }
                }
                return t.gameObject;
            }
            return null;
        }

        /// <summary>Two fingers about the screen centre, their gap multiplied by factor.</summary>
        void Pinch(float factor)
        {
            const int tSteps = 10;
            Vector2 tCentre = new Vector2(Screen.width / 2f, Screen.height / 2f);
            float tGap = Screen.width / 4f;
            EngineHost.Fingers.Add(tCentre - new Vector2(tGap / 2, 0));
            EngineHost.Fingers.Add(tCentre + new Vector2(tGap / 2, 0));
            EngineHost.Frame();
            for (int i = 1; i <= tSteps; i++)
            {
                float tHalf = Mathf.Lerp(tGap, tGap * factor, (float)i / tSteps) / 2;
                EngineHost.Fingers[0] = tCentre - new Vector2(tHalf, 0);
                EngineHost.Fingers[1] = tCentre + new Vector2(tHalf, 0);
                EngineHost.Frame();
            }
            EngineHost.Fingers.Clear();
            EngineHost.Frames(2);
        }

        void State()
        {
            GameRecordStateModel tRecord = TallenorRoot.GetInstance<GameRecordStateModel>();
            VoxelPaintStateModel tPaint = TallenorRoot.GetInstance<VoxelPaintStateModel>();
            m_Out.AppendLine("scene: " + SceneName());
            m_Out.AppendLine("popups: " + string.Join(", ", TallenorMainController.OpenPopups));
            m_Out.AppendLine("painted: " + string.Join(", ", tPaint.haveOperationFileList));
            m_Out.AppendLine("finished: " + string.Join(", ", tPaint.finishedItemList));
            m_Out.AppendLine("buckets: " + tRecord.NumberOfRemainingBucket);
            m_Out.AppendLine("grid: " + tRecord.curGridType);
            GameObject tPopup = TopPopup();
            foreach (UnityEngine.UI.Text tText in UnityEngine.Object.FindObjectsOfType<UnityEngine.UI.Text>().Where(t => t.isActiveAndEnabled && t.text.Length > 0 && OnScreen(t, tPopup)))
            {
                m_Out.AppendLine("text " + tText.name + ": " + tText.text.Replace("\n", " "));
            }
        }

        static string SceneName()
        {
            return GameGenericSceneBase.Current != null ? GameGenericSceneBase.Current.GetType().Name : "(none)";
        }

        Dictionary<string, string> Snapshot()
        {
            var tNow = new Dictionary<string, string>
            {
                { "scene", SceneName() },
                { "popups", string.Join(", ", TallenorMainController.OpenPopups) },
            };
            foreach (string tFile in Directory.GetFiles(EngineHost.PersistentDataPath, "*", SearchOption.AllDirectories))
            {
                tNow["saved " + Path.GetRelativePath(EngineHost.PersistentDataPath, tFile)] = File.GetLastWriteTimeUtc(tFile).Ticks + "/" + new FileInfo(tFile).Length;
            }
            return tNow;
        }

        void Changes()
        {
            Dictionary<string, string> tNow = Snapshot();
            foreach (var tPair in tNow)
            {
                string tOld;
                if (!m_Last.TryGetValue(tPair.Key, out tOld) || tOld != tPair.Value)
                {
                    m_Out.AppendLine(tPair.Key.StartsWith("saved ") ? tPair.Key : tPair.Key + ": " + tPair.Value);
                }
            }
            m_Last = tNow;
            for (; m_ExceptionsSeen < EngineHost.CaughtExceptions.Count; m_ExceptionsSeen++)
            {
                Exception e = EngineHost.CaughtExceptions[m_ExceptionsSeen];
                m_Out.AppendLine("exception: " + e.GetType().Name + ": " + e.Message);
            }
        }
    }
}
