// Stands in for the Unity engine (UnityEngine.Object, ScriptableObject, Instantiate's copy, script attributes).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.CompilerServices;

namespace UnityEngine
{
    public class Object
    {
        static int s_NextId;
        [NonSerialized] internal bool m_Destroyed;
        [NonSerialized] int m_Id = ++s_NextId;
        [NonSerialized] string m_Name = "";

        public string name { get => GetName(); set => SetName(value); }
        internal virtual string GetName() => m_Name;
        internal virtual void SetName(string v) { m_Name = v ?? ""; }

        public override string ToString() => name + " (" + GetType().FullName + ")";

        static bool IsDead(Object o) => o is null || o.m_Destroyed;
        public static implicit operator bool(Object o) => !IsDead(o);
        public static bool operator ==(Object a, Object b) =>
            ReferenceEquals(a, b) || (!(a is null) && !(b is null) ? false : IsDead(a) && IsDead(b));
        public static bool operator !=(Object a, Object b) => !(a == b);
        public override bool Equals(object o) => o is Object u ? this == u : o is null && m_Destroyed;
        public override int GetHashCode() => m_Id;

        public static void Destroy(Object obj) => World.Destroy(obj, 0);
        public static void Destroy(Object obj, float t) => World.Destroy(obj, t);
        /// <summary>
        /// allowDestroyingAssets is ignored, so the object is destroyed either way; Unity refuses
        /// to destroy an asset unless that argument is true.
        /// </summary>
        public static void DestroyImmediate(Object obj, bool allowDestroyingAssets) => World.DestroyNow(obj);
        public static void DontDestroyOnLoad(Object target) => World.DontDestroyOnLoad(target);
        public static T[] FindObjectsOfType<T>() where T : Object => World.FindLive(typeof(T)).ConvertAll(o => (T)o).ToArray();

        public static Object Instantiate(Object original) => Cloner.Clone(original, null);
        public static T Instantiate<T>(T original) where T : Object => (T)Cloner.Clone(original, null);
        public static T Instantiate<T>(T original, Transform parent) where T : Object => (T)Cloner.Clone(original, parent);

        /// <summary>Copy of a non-scene object (asset) for Instantiate.</summary>
        internal virtual Object CloneAsset()
        {
            var o = (Object)MemberwiseClone();
            o.m_Id = ++s_NextId;
            return o;
        }
    }

    public class ScriptableObject : Object
    {
        public static T CreateInstance<T>() where T : ScriptableObject => (T)CreateInstance(typeof(T));
        public static ScriptableObject CreateInstance(Type type)
        {
            var so = (ScriptableObject)Activator.CreateInstance(type, true);
            Messages.Send(so, Msg.Awake);
            Messages.Send(so, Msg.OnEnable);
            return so;
        }

        internal override Object CloneAsset()
        {
            var so = (ScriptableObject)Activator.CreateInstance(GetType(), true);
            Cloner.CopyFields(this, so, new Dictionary<Object, Object>(ReferenceEqualityComparer.Instance), 0);
            Messages.Send(so, Msg.Awake);
            Messages.Send(so, Msg.OnEnable);
            return so;
        }
    }

    public class UnityException : Exception
    {
        public UnityException(string message) : base(message) { }
    }

    [AttributeUsage(AttributeTargets.Field)] public sealed class SerializeField : Attribute { }
    [AttributeUsage(AttributeTargets.Field)] public sealed class HideInInspector : Attribute { }
    [AttributeUsage(AttributeTargets.Field, AllowMultiple = true)]
    public class HeaderAttribute : Attribute { public readonly string header; public HeaderAttribute(string header) { this.header = header; } }
    [AttributeUsage(AttributeTargets.Class)]
    public sealed class AddComponentMenu : Attribute { public AddComponentMenu(string menuName) { } }

    /// <summary>AddComponent adds the named components first when the object lacks them.</summary>
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true, Inherited = true)]
    public sealed class RequireComponent : Attribute
    {
        internal readonly Type m_Type0, m_Type1;
        public RequireComponent(Type requiredComponent) { m_Type0 = requiredComponent; }
        public RequireComponent(Type requiredComponent, Type requiredComponent2) : this(requiredComponent) { m_Type1 = requiredComponent2; }
    }

    /// <summary>Instantiate: copies a GameObject tree with its components the way Unity's serializer does.</summary>
    internal static class Cloner
    {
        static readonly object Keep = new object();

        internal static Object Clone(Object original, Transform parent)
        {
            if (original is null) throw new ArgumentException("The Object you want to instantiate is null.");
            GameObject src = original as GameObject ?? (original as Component)?.gameObject;
            if (src is null)
            {
                Object asset = original.CloneAsset();
                asset.m_Destroyed = false;
                asset.name = original.name + "(Clone)";
                return asset;
            }
            var map = new Dictionary<Object, Object>(ReferenceEqualityComparer.Instance);
            GameObject copy = CloneTree(src, map);
            foreach (var pair in new List<KeyValuePair<Object, Object>>(map))
                if (pair.Key is Component)
                    CopyFields(pair.Key, pair.Value, map, 0);
            copy.name = src.name + "(Clone)";
            if (parent is null)
            {
                copy.transform.rotation = src.transform.rotation;
                copy.transform.position = src.transform.position;
            }
            else copy.transform.SetParent(parent, false);
            if (World.IsLive(copy)) World.Activate(copy);
            return map[original];
        }

        static GameObject CloneTree(GameObject src, Dictionary<Object, Object> map)
        {
            var go = new GameObject(src.name, src.transform is RectTransform);
            go.m_ActiveSelf = src.m_ActiveSelf;
            go.tag = src.tag;
            go.layer = src.layer;
            map[src] = go;
            foreach (var c in src.m_Components)
            {
                if (c is Transform) { map[c] = go.transform; continue; }
                var nc = (Component)Activator.CreateInstance(c.GetType(), true);
                go.Attach(nc, false);
                map[c] = nc;
            }
            foreach (var child in src.transform.m_Children)
            {
                GameObject cc = CloneTree(child.gameObject, map);
                cc.transform.m_Parent = go.transform;
                go.transform.m_Children.Add(cc.transform);
            }
            return go;
        }

        static bool IsEngine(Type t) => t.Assembly == typeof(Object).Assembly && (t.Namespace ?? "").StartsWith("UnityEngine");

        /// <summary>Serialized fields: public or [SerializeField] (all fields of the engine's own types).</summary>
        internal static void CopyFields(object src, object dst, Dictionary<Object, Object> map, int depth)
        {
            for (Type t = src.GetType(); t != null && t != typeof(Object) && t != typeof(object); t = t.BaseType)
            {
                bool engine = IsEngine(t);
                foreach (var f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    if (f.IsInitOnly || f.IsDefined(typeof(NonSerializedAttribute), false) || typeof(Delegate).IsAssignableFrom(f.FieldType)) continue;
                    if (!engine && !f.IsPublic && f.GetCustomAttribute<SerializeField>() == null) continue;
                    object v = CloneValue(f.GetValue(src), map, depth);
                    if (v != Keep) f.SetValue(dst, v);
                }
            }
        }

        static object CloneValue(object v, Dictionary<Object, Object> map, int depth)
        {
            // A null field stays null in the copy here, while Unity's serializer keeps no null for
            // a field of a [Serializable] custom class and gives the copy a fresh instance
            // instead.
            if (v == null) return null;
            if (v is Object o) return map.TryGetValue(o, out var m) ? m : o;
            Type t = v.GetType();
            if (t.IsValueType || v is string) return v;
            if (v is Array a)
            {
                // Arrays with more than one dimension are copied shallowly here; Unity does not
                // serialize them, so its copy would keep the field's initial value.
                if (a.Rank != 1) return a.Clone();
                var r = Array.CreateInstance(t.GetElementType(), a.Length);
                for (int i = 0; i < a.Length; i++) r.SetValue(Element(a.GetValue(i), map, depth), i);
                return r;
            }
            if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>))
            {
                var l = (IList)Activator.CreateInstance(t);
                foreach (var e in (IList)v) l.Add(Element(e, map, depth));
                return l;
            }
            // Nested [Serializable] values are copied only to a depth of eight here, and deeper
            // ones keep the copy's own initial value; Unity's serialization depth limit is ten.
            if (t.IsDefined(typeof(SerializableAttribute), false) && !(t.Namespace ?? "").StartsWith("System") && depth < 8)
            {
                object c = t.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, Type.EmptyTypes) != null
                    ? Activator.CreateInstance(t, true) : RuntimeHelpers.GetUninitializedObject(t);
                CopyFields(v, c, map, depth + 1);
                return c;
            }
            return Keep; // not serialized by Unity: the copy keeps its own initial value
        }

        static object Element(object e, Dictionary<Object, Object> map, int depth)
        {
            object c = CloneValue(e, map, depth);
            return c == Keep ? e : c;
        }
    }
}
