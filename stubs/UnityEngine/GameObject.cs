// Stands in for the Unity engine (UnityEngine.GameObject, UnityEngine.SceneManagement).
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public sealed class GameObject : Object
    {
        [NonSerialized] internal readonly List<Component> m_Components = new List<Component>();
        [NonSerialized] internal bool m_ActiveSelf = true;
        [NonSerialized] internal bool m_IsPrefab;
        [NonSerialized] internal bool m_Persistent;

        /// <summary>
        /// Any string can be set as the tag in this stub, unlike Unity, which throws when the tag
        /// is not defined in the project's tag list.
        /// </summary>
        public string tag { get; set; } = "Untagged";
        public int layer { get; set; }

        public GameObject() : this("New Game Object") { }

        public GameObject(string name, params Type[] components) : this(name, false)
        {
            foreach (var t in components) AddComponent(t);
        }

        internal GameObject(string name, bool rectTransform)
        {
            this.name = name;
            Attach(rectTransform ? new RectTransform() : new Transform(), false);
            World.Objects.Add(this);
        }

        public Transform transform => (Transform)m_Components[0];
        public GameObject gameObject => this;
        public bool activeSelf => m_ActiveSelf;
        public bool activeInHierarchy
        {
            get
            {
                for (Transform t = transform; !(t is null); t = t.m_Parent)
                    if (!t.gameObject.m_ActiveSelf) return false;
                return true;
            }
        }
        public bool active { get => activeInHierarchy; set => SetActive(value); }

        public void SetActive(bool value)
        {
            if (value == m_ActiveSelf) return;
            bool was = World.IsLive(this);
            m_ActiveSelf = value;
            World.LiveChanged(this, was);
        }

        public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));

        public Component AddComponent(Type type)
        {
            if (type == typeof(Transform)) return transform;
            if (type == typeof(RectTransform)) return transform as RectTransform ?? ReplaceTransform();
            foreach (RequireComponent rc in type.GetCustomAttributes(typeof(RequireComponent), true))
                foreach (var req in new[] { rc.m_Type0, rc.m_Type1 })
                    if (req != null && !req.IsAbstract && GetComponent(req) is null) AddComponent(req);
            var c = (Component)Activator.CreateInstance(type, true);
            Attach(c, true);
            return c;
        }

        internal void Attach(Component c, bool live)
        {
            c.m_GameObject = this;
            m_Components.Add(c);
            if (c is MonoBehaviour mb)
            {
                World.Behaviours.Add(mb);
                if (live && World.IsLive(this)) mb.BecameLive();
            }
        }

        RectTransform ReplaceTransform()
        {
            Transform old = transform;
            var rt = new RectTransform { m_GameObject = this, m_Parent = old.m_Parent, m_Children = old.m_Children };
            rt.m_LocalRotation = old.m_LocalRotation;
            rt.m_LocalScale = old.m_LocalScale;
            if (!(old.m_Parent is null)) old.m_Parent.m_Children[old.m_Parent.m_Children.IndexOf(old)] = rt;
            foreach (var ch in rt.m_Children) ch.m_Parent = rt;
            m_Components[0] = rt;
            rt.localPosition = old.m_LocalPosition;
            old.m_Destroyed = true;
            return rt;
        }

        public T GetComponent<T>() => (T)(object)GetComponent(typeof(T));
        public Component GetComponent(Type type)
        {
            foreach (var c in m_Components)
                if (type.IsInstanceOfType(c)) return c;
            return null;
        }

        public T[] GetComponents<T>()
        {
            var l = new List<T>();
            foreach (var c in m_Components)
                if (c is T t) l.Add(t);
            return l.ToArray();
        }

        public T GetComponentInChildren<T>(bool includeInactive = false)
        {
            var l = Collect<T>(this, includeInactive, false);
            return l.Count > 0 ? l[0] : default;
        }
        public T[] GetComponentsInChildren<T>(bool includeInactive = false) => Collect<T>(this, includeInactive, true).ToArray();

        public T GetComponentInParent<T>(bool includeInactive = false)
        {
            for (Transform t = transform; !(t is null); t = t.m_Parent)
            {
                if (!includeInactive && !t.gameObject.activeInHierarchy) continue;
                if (t.gameObject.GetComponent(typeof(T)) is Component c) return (T)(object)c;
            }
            return default;
        }

        static List<T> Collect<T>(GameObject go, bool inactive, bool all)
        {
            var found = new List<T>();
            void Walk(GameObject g)
            {
                if (!inactive && !g.activeInHierarchy) return;
                foreach (var c in g.m_Components)
                    if (c is T t) { found.Add(t); if (!all) return; }
                foreach (var ch in g.transform.m_Children)
                {
                    if (!all && found.Count > 0) return;
                    Walk(ch.gameObject);
                }
            }
            Walk(go);
            return found;
        }

        /// <summary>An active scene object by name, or by path "root/child/..." from a root.</summary>
        public static GameObject Find(string name)
        {
            string[] parts = name.Trim('/').Split('/', 2);
            foreach (var g in World.Objects)
            {
                if (g.name != parts[0] || !World.IsLive(g)) continue;
                if (parts.Length == 1) return g;
                Transform t = g.transform.m_Parent is null ? g.transform.Find(parts[1]) : null;
                if (!(t is null) && t.gameObject.activeInHierarchy) return t.gameObject;
            }
            return null;
        }
    }
}

namespace UnityEngine.SceneManagement
{
    public static class SceneManager
    {
        /// <summary>Like Unity, the load happens at the end of the current frame (at once outside a frame).</summary>
        public static void LoadScene(string sceneName)
        {
            if (World.InFrame) World.PendingScene = sceneName;
            else World.LoadSceneNow(sceneName);
        }
    }
}
