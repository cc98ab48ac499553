// Stands in for the Unity engine (the player loop and scene bookkeeping; EngineHost is the host's handle, not a Unity API).
using System;
using System.Collections.Generic;
using System.IO;

namespace UnityEngine
{
    /// <summary>
    /// NOT a Unity API: what the host (or a test) uses to play Unity's part — folders, the scene and prefab
    /// hooks, the frame driver and input. See /work/notes/CONTRACTS.md.
    /// </summary>
    public static class EngineHost
    {
        public const float FrameTime = 1f / 30f;

        static string s_ProjectRoot, s_PersistentDataPath;

        /// <summary>The folder that holds Assets/.</summary>
        public static string ProjectRoot
        {
            get => s_ProjectRoot ??= FindRoot(AppContext.BaseDirectory) ?? FindRoot(Directory.GetCurrentDirectory()) ?? Directory.GetCurrentDirectory();
            set => s_ProjectRoot = value;
        }

        /// <summary>Application.persistentDataPath (created on use).</summary>
        public static string PersistentDataPath
        {
            get
            {
                s_PersistentDataPath ??= Path.Combine(Path.GetTempPath(), "enginehost-" + Environment.ProcessId, "persistent");
                Directory.CreateDirectory(s_PersistentDataPath);
                return s_PersistentDataPath;
            }
            set => s_PersistentDataPath = value;
        }

        /// <summary>Asked by Resources.Load for a GameObject: returns a template (see MarkAsPrefab) or null.</summary>
        public static Func<string, GameObject> PrefabProvider;

        /// <summary>Called by SceneManager.LoadScene after the old scene's objects were destroyed: builds the new scene.</summary>
        public static Action<string> SceneProvider;

        /// <summary>Screen positions of the fingers that are down now.</summary>
        public static readonly List<Vector2> Fingers = new List<Vector2>();

        /// <summary>Debug.Log output on Console.Out (one line each) when true.</summary>
        public static bool LogEnabled = true;

        /// <summary>Exceptions the engine caught from scripts (messages, coroutines), as Unity logs and goes on.</summary>
        public static readonly List<Exception> CaughtExceptions = new List<Exception>();

        static string FindRoot(string dir)
        {
            for (var d = new DirectoryInfo(dir); d != null; d = d.Parent)
                if (Directory.Exists(Path.Combine(d.FullName, "Assets"))) return d.FullName;
            return null;
        }

        /// <summary>Marks a template: it and its children are out of the scene (no messages, not found); Instantiate copies it.</summary>
        public static GameObject MarkAsPrefab(GameObject go)
        {
            bool was = World.IsLive(go);
            if (!(go.transform.m_Parent is null)) go.transform.SetParent(null, false);
            go.m_IsPrefab = true;
            World.LiveChanged(go, was);
            return go;
        }

        /// <summary>Input.GetKeyDown(k) is true during the next frame.</summary>
        public static void PressKey(KeyCode k) => Input.s_Pending.Add(k);

        public static void Frames(int n)
        {
            for (int i = 0; i < n; i++) Frame();
        }

        /// <summary>One frame: time, input, Start, Update, coroutines, LateUpdate, end-of-frame coroutines, destroys, scene load.</summary>
        public static void Frame()
        {
            World.InFrame = true;
            try
            {
                Time.Advance();
                Input.NewFrame();
                var list = World.Behaviours.ToArray();
                foreach (var mb in list)
                    if (mb.Runnable && !mb.m_Started) { mb.m_Started = true; Messages.Send(mb, Msg.Start); }
                foreach (var mb in list)
                    if (mb.Runnable && mb.m_Started) Messages.Send(mb, Msg.Update);
                Coroutines.Resume(false);
                foreach (var mb in list)
                    if (mb.Runnable && mb.m_Started) Messages.Send(mb, Msg.LateUpdate);
                Coroutines.Resume(true);
                World.ProcessDestroys();
            }
            finally { World.InFrame = false; }
            if (World.PendingScene != null)
            {
                string s = World.PendingScene;
                World.PendingScene = null;
                World.LoadSceneNow(s);
            }
            World.Compact();
        }

        /// <summary>Destroys everything and clears time, input, hooks, caches and the picked photo.</summary>
        public static void Reset()
        {
            // An object made by an OnDestroy of one pass (a singleton looked up again) goes in the next.
            for (int pass = 0; pass < 4; pass++)
                foreach (var g in World.Objects.ToArray())
                    if (g.transform.m_Parent is null) World.DestroyNow(g);
            World.Objects.Clear();
            World.Behaviours.Clear();
            World.Pending.Clear();
            World.PendingScene = null;
            Coroutines.Clear();
            Time.Reset();
            Input.Reset();
            Fingers.Clear();
            PrefabProvider = null;
            SceneProvider = null;
            // Loaded assets go too, as with a new process: a static that keeps one (a config's instance) loads it anew.
            foreach (var o in Resources.s_Cache.Values) o.m_Destroyed = true;
            Resources.s_Cache.Clear();
            PlayerPrefs.s_Path = null;
            Random.Seed();
            Screen.width = 1080;
            Screen.height = 1920;
            Screen.dpi = 480;
            RenderTexture.active = null;
            CaughtExceptions.Clear();
            EtceteraAndroid.albumPhotoPath = null;
        }

        internal static void Report(Exception e)
        {
            CaughtExceptions.Add(e);
            Debug.LogException(e);
        }
    }

    /// <summary>The engine's bookkeeping: objects, life cycle on (de)activation, destroys, scene loads.</summary>
    internal static class World
    {
        internal static readonly List<GameObject> Objects = new List<GameObject>();
        internal static readonly List<MonoBehaviour> Behaviours = new List<MonoBehaviour>();
        internal static readonly List<(Object obj, float time)> Pending = new List<(Object, float)>();
        internal static bool InFrame;
        internal static string PendingScene;

        static GameObject Root(GameObject go) => go.transform.root.gameObject;

        internal static bool IsLive(GameObject go) => !(go is null) && !go.m_Destroyed && go.activeInHierarchy && !Root(go).m_IsPrefab;

        internal static void LiveChanged(GameObject go, bool wasLive)
        {
            bool now = IsLive(go);
            if (now && !wasLive) Activate(go);
            else if (!now && wasLive) Deactivate(go);
        }

        /// <summary>Awake/OnEnable for the live part of the tree, parents first.</summary>
        internal static void Activate(GameObject go)
        {
            if (!IsLive(go)) return;
            foreach (var c in go.m_Components.ToArray())
                if (c is MonoBehaviour mb && !mb.m_Destroyed && IsLive(go)) mb.BecameLive();
            foreach (var ch in go.transform.m_Children.ToArray()) Activate(ch.gameObject);
        }

        /// <summary>OnDisable for the enabled scripts of the tree; their coroutines stop.</summary>
        internal static void Deactivate(GameObject go)
        {
            foreach (var c in go.m_Components.ToArray())
                if (c is MonoBehaviour mb)
                {
                    mb.BecameDormant();
                    Coroutines.Stop(mb);
                }
            foreach (var ch in go.transform.m_Children.ToArray()) Deactivate(ch.gameObject);
        }

        internal static List<Object> FindLive(Type type)
        {
            var found = new List<Object>();
            foreach (var g in Objects)
            {
                if (!IsLive(g)) continue;
                if (type.IsInstanceOfType(g)) found.Add(g);
                foreach (var c in g.m_Components)
                    if (type.IsInstanceOfType(c)) found.Add(c);
            }
            return found;
        }

        internal static void DontDestroyOnLoad(Object target)
        {
            GameObject go = target as GameObject ?? (target as Component)?.gameObject;
            if (go is null) return;
            if (!(go.transform.m_Parent is null)) { Debug.LogWarning("DontDestroyOnLoad only works for root GameObjects or components on root GameObjects."); return; }
            go.m_Persistent = true;
        }

        internal static void Destroy(Object obj, float delay)
        {
            if (obj is null || obj.m_Destroyed) return;
            Pending.Add((obj, Time.time + delay));
        }

        internal static void ProcessDestroys()
        {
            for (int guard = 0; guard < 100; guard++)
            {
                var due = Pending.FindAll(p => p.time <= Time.time + 1e-4f);
                if (due.Count == 0) return;
                Pending.RemoveAll(p => p.time <= Time.time + 1e-4f);
                foreach (var p in due) DestroyNow(p.obj);
            }
        }

        internal static void DestroyNow(Object obj)
        {
            if (obj is null || obj.m_Destroyed) return;
            if (obj is GameObject go)
            {
                var all = new List<GameObject>();
                Collect(go, all);
                foreach (var g in all)
                    foreach (var c in g.m_Components.ToArray())
                        if (c is MonoBehaviour mb) mb.BecameDormant();
                foreach (var g in all)
                    foreach (var c in g.m_Components.ToArray())
                        if (c is MonoBehaviour mb && mb.m_Awoken) Messages.Send(mb, Msg.OnDestroy);
                Transform t = go.transform;
                t.m_Parent?.m_Children.Remove(t);
                t.m_Parent = null;
                foreach (var g in all)
                {
                    g.m_Destroyed = true;
                    foreach (var c in g.m_Components)
                    {
                        c.m_Destroyed = true;
                        if (c is MonoBehaviour mb) Coroutines.Stop(mb);
                    }
                }
            }
            else if (obj is Component comp)
            {
                if (comp is Transform) { Debug.LogError("Destroying the transform component is not permitted."); return; }
                if (comp is MonoBehaviour mb)
                {
                    mb.BecameDormant();
                    if (mb.m_Awoken) Messages.Send(mb, Msg.OnDestroy);
                    Coroutines.Stop(mb);
                }
                comp.gameObject?.m_Components.Remove(comp);
                comp.m_Destroyed = true;
            }
            else obj.m_Destroyed = true;
        }

        static void Collect(GameObject go, List<GameObject> all)
        {
            all.Add(go);
            foreach (var ch in go.transform.m_Children) Collect(ch.gameObject, all);
        }

        internal static void LoadSceneNow(string name)
        {
            foreach (var g in Objects.ToArray())
                if (!g.m_Destroyed && g.transform.m_Parent is null && !g.m_IsPrefab && !g.m_Persistent) DestroyNow(g);
            Pending.RemoveAll(p => p.obj.m_Destroyed);
            Compact();
            EngineHost.SceneProvider?.Invoke(name);
        }

        internal static void Compact()
        {
            Objects.RemoveAll(g => g.m_Destroyed);
            Behaviours.RemoveAll(b => b.m_Destroyed);
            Coroutines.Compact();
        }
    }
}
