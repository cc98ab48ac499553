// Stands in for the Unity engine (Application, PlayerPrefs, Resources, WWW, Debug, Handheld).
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Text;
using System.Text.Json;

namespace UnityEngine
{
    public enum RuntimePlatform { OSXEditor = 0, WindowsPlayer = 2, IPhonePlayer = 8, Android = 11, LinuxPlayer = 13 }

    public static class Application
    {
        public static bool isPlaying => true;
        /// <summary>
        /// Only WindowsPlayer or LinuxPlayer comes back here, so a Mac host reads LinuxPlayer,
        /// where Unity gives OSXPlayer on a Mac.
        /// </summary>
        public static RuntimePlatform platform =>
            OperatingSystem.IsWindows() ? RuntimePlatform.WindowsPlayer : RuntimePlatform.LinuxPlayer;
        public static string dataPath => Path.Combine(EngineHost.ProjectRoot, "Assets");
        public static string streamingAssetsPath => Path.Combine(EngineHost.ProjectRoot, "Assets", "StreamingAssets");
        /// <summary>
        /// Unity keeps this folder between runs of the app, but here it defaults to a temp folder
        /// named after the process id. A new process therefore starts with no saved data unless the
        /// host sets EngineHost.PersistentDataPath.
        /// </summary>
        public static string persistentDataPath => EngineHost.PersistentDataPath;
        public static string temporaryCachePath
        {
            get
            {
                string p = Path.Combine(Path.GetTempPath(), "enginehost-" + Environment.ProcessId, "cache");
                Directory.CreateDirectory(p);
                return p;
            }
        }
        public static int targetFrameRate { get; set; } = -1;
    }

    /// <summary>Kept in PlayerPrefs.json in the persistent folder (read again when that folder changes); written on every change.</summary>
    public static class PlayerPrefs
    {
        internal static string s_Path;
        static Dictionary<string, int> s_Ints;

        static Dictionary<string, int> Ints
        {
            get
            {
                string path = Path.Combine(Application.persistentDataPath, "PlayerPrefs.json");
                if (path != s_Path)
                {
                    s_Path = path;
                    s_Ints = File.Exists(path) ? JsonSerializer.Deserialize<Dictionary<string, int>>(File.ReadAllText(path)) : new Dictionary<string, int>();
                }
                return s_Ints;
            }
        }

        /// <summary>
        /// Only int values are kept, unlike Unity's PlayerPrefs, which also stores floats and
        /// strings and has DeleteKey. Unity also holds changes in memory until Save or quit, while
        /// SetInt here writes the file each time.
        /// </summary>
        public static bool HasKey(string key) => Ints.ContainsKey(key);
        public static int GetInt(string key, int defaultValue = 0) => Ints.TryGetValue(key, out var v) ? v : defaultValue;
        public static void SetInt(string key, int value) { Ints[key] = value; Save(); }
        public static void Save() => File.WriteAllText(s_Path ?? "", JsonSerializer.Serialize(Ints));
    }

    public class TextAsset : Object
    {
        readonly byte[] m_Bytes;

        internal TextAsset(byte[] bytes) { m_Bytes = bytes; }

        public string text => Encoding.UTF8.GetString(m_Bytes).TrimStart('\uFEFF');
    }

    /// <summary>
    /// Loads from Assets/Resources: X.json is a ScriptableObject of the class named X (public fields and
    /// properties filled from the JSON), .txt/.json/.bytes a TextAsset, .png a Texture2D or Sprite; a
    /// GameObject comes from EngineHost.PrefabProvider. The same path gives the same object again.
    /// </summary>
    public static class Resources
    {
        internal static readonly Dictionary<string, Object> s_Cache = new Dictionary<string, Object>();
        static readonly JsonSerializerOptions s_Json = new JsonSerializerOptions
        {
            IncludeFields = true,
            ReadCommentHandling = JsonCommentHandling.Skip,
            AllowTrailingCommas = true,
        };

        public static T Load<T>(string path) where T : Object => Load(path, typeof(T)) as T;

        public static Object Load(string path, Type type)
        {
            string key = type.FullName + ":" + path;
            if (s_Cache.TryGetValue(key, out var hit) && hit) return hit;
            Object o = LoadNew(path, type);
            if (o) s_Cache[key] = o;
            return o;
        }

        /// <summary>Keeps everything: what is loaded stays the same object.</summary>
        public static void UnloadUnusedAssets() { }

        static Object LoadNew(string path, Type type)
        {
            string file = Path.Combine(EngineHost.ProjectRoot, "Assets", "Resources", path);
            string Find(params string[] exts)
            {
                foreach (var e in exts)
                    if (File.Exists(file + e)) return file + e;
                return null;
            }
            string f;
            if (type == typeof(GameObject) || typeof(Component).IsAssignableFrom(type))
            {
                GameObject go = EngineHost.PrefabProvider?.Invoke(path);
                return type == typeof(GameObject) ? go : go?.GetComponent(type);
            }
            // Any .png gives a Sprite covering the whole texture with a centered pivot, without
            // the sprite import setting Unity needs before it gives a Sprite.
            if (type == typeof(Sprite) && (f = Find(".png")) != null)
            {
                var tex = (Texture2D)Load(path, typeof(Texture2D));
                return Sprite.Create(tex, new Rect(0, 0, tex.width, tex.height), new Vector2(0.5f, 0.5f));
            }
            if (type.IsAssignableFrom(typeof(Texture2D)) && (f = Find(".png")) != null)
            {
                var tex = new Texture2D(2, 2) { name = Path.GetFileName(path) };
                tex.LoadImage(File.ReadAllBytes(f));
                return tex;
            }
            if ((typeof(ScriptableObject).IsAssignableFrom(type) || type == typeof(Object)) && (f = Find(".json")) != null)
            {
                Type so = type.IsAbstract || type == typeof(ScriptableObject) || type == typeof(Object) ? FindType(Path.GetFileName(path)) : type;
                if (so != null) return LoadScriptable(so, File.ReadAllText(f), Path.GetFileName(path));
            }
            if (type.IsAssignableFrom(typeof(TextAsset)) && (f = Find(".txt", ".json", ".bytes", ".xml", ".csv")) != null)
                return new TextAsset(File.ReadAllBytes(f)) { name = Path.GetFileName(path) };
            if (type == typeof(Object)) return EngineHost.PrefabProvider?.Invoke(path);
            return null;
        }

        static Type FindType(string name)
        {
            foreach (var a in AppDomain.CurrentDomain.GetAssemblies())
                foreach (var t in a.GetTypes())
                    if (t.Name == name && typeof(ScriptableObject).IsAssignableFrom(t) && !t.IsAbstract) return t;
            return null;
        }

        static ScriptableObject LoadScriptable(Type type, string json, string name)
        {
            var so = (ScriptableObject)Activator.CreateInstance(type, true);
            so.name = name;
            using (var doc = JsonDocument.Parse(json, new JsonDocumentOptions { CommentHandling = JsonCommentHandling.Skip, AllowTrailingCommas = true }))
            {
                foreach (var p in doc.RootElement.EnumerateObject())
                {
                    const BindingFlags flags = BindingFlags.Instance | BindingFlags.Public;
                    MemberInfo m = (MemberInfo)type.GetField(p.Name, flags) ?? type.GetProperty(p.Name, flags);
                    m ??= (MemberInfo)type.GetField(p.Name, flags | BindingFlags.IgnoreCase) ?? type.GetProperty(p.Name, flags | BindingFlags.IgnoreCase);
                    if (m is FieldInfo fi) fi.SetValue(so, p.Value.Deserialize(fi.FieldType, s_Json));
                    else if (m is PropertyInfo pi && pi.CanWrite) pi.SetValue(so, p.Value.Deserialize(pi.PropertyType, s_Json));
                }
            }
            Messages.Send(so, Msg.Awake);
            Messages.Send(so, Msg.OnEnable);
            return so;
        }
    }

    /// <summary>file:// URLs and plain paths are read at once; http(s) answers with an error (no server here).</summary>
    public class WWW : CustomYieldInstruction, IDisposable
    {
        readonly byte[] m_Bytes = new byte[0];

        public WWW(string url)
        {
            if (url.StartsWith("http://", StringComparison.OrdinalIgnoreCase) || url.StartsWith("https://", StringComparison.OrdinalIgnoreCase))
            {
                error = "Cannot resolve destination host";
                return;
            }
            string path = url.StartsWith("file://", StringComparison.OrdinalIgnoreCase) ? Uri.UnescapeDataString(url.Substring(7)) : url;
            try { m_Bytes = File.ReadAllBytes(path); }
            catch (Exception e) when (e is IOException || e is UnauthorizedAccessException || e is ArgumentException || e is NotSupportedException)
            {
                error = "Couldn't open file " + path;
            }
        }

        public string error { get; }
        public bool isDone => true;
        public byte[] bytes => m_Bytes;
        public string text => Encoding.UTF8.GetString(m_Bytes).TrimStart('\uFEFF');

        public Texture2D texture
        {
            get
            {
                var t = new Texture2D(2, 2);
                if (error == null) t.LoadImage(m_Bytes);
                return t;
            }
        }

        public override bool keepWaiting => false;
        public void Dispose() { }
    }

    public static class Debug
    {
        static void Write(string kind, object message)
        {
            if (!EngineHost.LogEnabled) return;
            string s = message == null ? "Null" : message.ToString();
            // Each message is one line on standard output with newlines escaped, errors included,
            // and there is no stack trace as Unity records. Nothing is written when
            // EngineHost.LogEnabled is false.
            Console.Out.WriteLine(kind + s.Replace("\r", "").Replace("\n", "\\n"));
        }

        public static void Log(object message) => Write("[Log] ", message);
        public static void LogWarning(object message) => Write("[Warning] ", message);
        public static void LogError(object message) => Write("[Error] ", message);
        public static void LogException(Exception e) => Write("[Exception] ", e);
    }

    public static class Handheld
    {
        /// <summary>No device: nothing vibrates.</summary>
        public static void Vibrate() { }
    }
}
