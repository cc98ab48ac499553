// Stands in for the Unity engine (UnityEngine.Component, Behaviour, MonoBehaviour and the script messages).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
    public class Component : Object
    {
        [NonSerialized] internal GameObject m_GameObject;

        public GameObject gameObject => m_GameObject;
        public Transform transform => m_GameObject?.transform;
        internal override string GetName() => m_GameObject?.name ?? "";
        internal override void SetName(string v) { if (!(m_GameObject is null)) m_GameObject.name = v; }

        public T GetComponent<T>() => m_GameObject.GetComponent<T>();
        public T GetComponentInChildren<T>(bool includeInactive = false) => m_GameObject.GetComponentInChildren<T>(includeInactive);
        public T[] GetComponentsInChildren<T>(bool includeInactive = false) => m_GameObject.GetComponentsInChildren<T>(includeInactive);
        public T GetComponentInParent<T>(bool includeInactive = false) => m_GameObject.GetComponentInParent<T>(includeInactive);
    }

    public class Behaviour : Component
    {
        bool m_Enabled = true;

        public bool enabled
        {
            get => m_Enabled;
            set
            {
                if (m_Enabled == value) return;
                m_Enabled = value;
                if (this is MonoBehaviour mb && mb.m_Awoken && World.IsLive(gameObject))
                {
                    if (value) mb.BecameLive();
                    else mb.BecameDormant();
                }
            }
        }

        public bool isActiveAndEnabled => m_Enabled && !(m_GameObject is null) && m_GameObject.activeInHierarchy;
    }

    public class MonoBehaviour : Behaviour
    {
        [NonSerialized] internal bool m_Awoken, m_OnEnableCalled, m_Started;

        internal bool Runnable => m_OnEnableCalled && !m_Destroyed;

        internal void BecameLive()
        {
            if (!m_Awoken)
            {
                m_Awoken = true;
                Messages.Send(this, Msg.Awake);
                if (m_Destroyed || !World.IsLive(gameObject)) return;
            }
            if (enabled && !m_OnEnableCalled)
            {
                m_OnEnableCalled = true;
                Messages.Send(this, Msg.OnEnable);
            }
        }

        internal void BecameDormant()
        {
            if (!m_OnEnableCalled) return;
            m_OnEnableCalled = false;
            Messages.Send(this, Msg.OnDisable);
        }

        public Coroutine StartCoroutine(IEnumerator routine)
        {
            if (routine == null) throw new NullReferenceException("routine is null");
            if (!World.IsLive(gameObject))
            {
                Debug.LogError("Coroutine couldn't be started because the game object '" + name + "' is inactive!");
                return null;
            }
            return Coroutines.Start(this, routine);
        }

        /// <summary>
        /// Only a Coroutine handle is accepted, where Unity can also stop one by IEnumerator or by
        /// method name.
        /// </summary>
        public void StopCoroutine(Coroutine routine) { if (routine != null) routine.m_Done = true; }
        public void StopAllCoroutines() => Coroutines.Stop(this);

    }

    /// <summary>
    /// Only these seven messages are sent, so Unity's others, such as FixedUpdate or
    /// OnApplicationQuit, never reach a script here.
    /// </summary>
    internal enum Msg { Awake, OnEnable, Start, Update, LateUpdate, OnDisable, OnDestroy }

    /// <summary>Unity's script messages: parameterless instance methods of any access, found on the type or its bases.</summary>
    internal static class Messages
    {
        static readonly Dictionary<Type, MethodInfo[]> s_Cache = new Dictionary<Type, MethodInfo[]>();
        static readonly string[] s_Names = Enum.GetNames(typeof(Msg));

        static MethodInfo[] Lookup(Type type)
        {
            if (s_Cache.TryGetValue(type, out var m)) return m;
            m = new MethodInfo[s_Names.Length];
            for (int i = 0; i < m.Length; i++)
                for (Type t = type; m[i] == null && t != null && t != typeof(Object); t = t.BaseType)
                    m[i] = t.GetMethod(s_Names[i], BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly,
                        null, Type.EmptyTypes, null);
            return s_Cache[type] = m;
        }

        internal static void Send(Object o, Msg msg)
        {
            MethodInfo mi = Lookup(o.GetType())[(int)msg];
            if (mi == null) return;
            try
            {
                object r = mi.Invoke(o, null);
                // Any message whose method returns IEnumerator is run as a coroutine here, while
                // Unity does this for Start but not for Awake or Update.
                if (r is IEnumerator e && o is MonoBehaviour mb) mb.StartCoroutine(e);
            }
            catch (TargetInvocationException ex) { EngineHost.Report(ex.InnerException ?? ex); }
        }
    }
}
