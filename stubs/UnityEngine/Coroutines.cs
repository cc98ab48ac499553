// Stands in for the Unity engine (coroutines and yield instructions).
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
    /// <summary>
    /// Unity's WaitWhile, WaitForSecondsRealtime and WaitForFixedUpdate have no counterpart here.
    /// </summary>
    public class YieldInstruction { }

    public sealed class Coroutine : YieldInstruction
    {
        internal MonoBehaviour m_Owner;
        internal readonly Stack<IEnumerator> m_Stack = new Stack<IEnumerator>();
        internal object m_Wait;
        internal int m_YieldFrame;
        internal float m_ResumeTime;
        internal bool m_Done;

        internal Coroutine() { }
    }

    /// <summary>
    /// Resume(true) resumes this right after LateUpdate, since nothing is rendered; Unity resumes
    /// it after the frame is rendered.
    /// </summary>
    public sealed class WaitForEndOfFrame : YieldInstruction { }

    public sealed class WaitForSeconds : YieldInstruction
    {
        internal readonly float m_Seconds;
        public WaitForSeconds(float seconds) { m_Seconds = seconds; }
    }

    /// <summary>A yield whose MoveNext is asked each frame; the coroutine goes on when keepWaiting turns false.</summary>
    public abstract class CustomYieldInstruction : IEnumerator
    {
        public abstract bool keepWaiting { get; }
        public object Current => null;
        public bool MoveNext() => keepWaiting;
        public virtual void Reset() { }
    }

    public sealed class WaitUntil : CustomYieldInstruction
    {
        readonly Func<bool> m_Predicate;
        public WaitUntil(Func<bool> predicate) { m_Predicate = predicate; }
        public override bool keepWaiting => !m_Predicate();
    }

    internal static class Coroutines
    {
        static readonly List<Coroutine> s_All = new List<Coroutine>();
        static int s_Pass;

        internal static Coroutine Start(MonoBehaviour owner, IEnumerator routine)
        {
            var co = new Coroutine { m_Owner = owner };
            co.m_Stack.Push(routine);
            s_All.Add(co);
            Step(co);
            return co;
        }

        internal static void Stop(MonoBehaviour owner)
        {
            foreach (var co in s_All)
                if (ReferenceEquals(co.m_Owner, owner)) co.m_Done = true;
        }

        /// <summary>After Update (endOfFrame false) or after LateUpdate (true): resumes the coroutines whose wait is over.</summary>
        internal static void Resume(bool endOfFrame)
        {
            if (!endOfFrame) s_Pass++;
            foreach (var co in s_All.ToArray())
            {
                if (co.m_Done) continue;
                if (co.m_Owner.m_Destroyed) { co.m_Done = true; continue; }
                bool eof = co.m_Wait is WaitForEndOfFrame;
                if (eof != endOfFrame) continue;
                if (co.m_Wait is CustomYieldInstruction custom ? co.m_YieldFrame >= s_Pass || custom.keepWaiting : !eof && co.m_YieldFrame >= Time.frameCount) continue;
                if (co.m_Wait is WaitForSeconds && Time.time + 1e-4f < co.m_ResumeTime) continue;
                if (co.m_Wait is Coroutine other && !other.m_Done) continue;
                Step(co);
            }
        }

        static void Step(Coroutine co)
        {
            while (!co.m_Done)
            {
                IEnumerator top = co.m_Stack.Peek();
                bool more;
                try { more = top.MoveNext(); }
                catch (Exception e)
                {
                    co.m_Done = true;
                    EngineHost.Report(e);
                    return;
                }
                if (!more)
                {
                    co.m_Stack.Pop();
                    if (co.m_Stack.Count == 0) { co.m_Done = true; break; }
                    continue;
                }
                object y = top.Current;
                // As in Unity, a custom yield (WWW, WaitUntil) is asked after Update: never at once.
                if (y is CustomYieldInstruction) { co.m_Wait = y; co.m_YieldFrame = s_Pass; return; }
                if (y is IEnumerator nested) { co.m_Stack.Push(nested); continue; }
                if (y is Coroutine started && started.m_Done) continue;
                co.m_Wait = y;
                co.m_YieldFrame = Time.frameCount;
                if (y is WaitForSeconds w) co.m_ResumeTime = Time.time + w.m_Seconds;
                return;
            }
            // As in Unity, a coroutine that waits on this one goes on in the same frame.
            foreach (var waiter in s_All.ToArray())
                if (!waiter.m_Done && ReferenceEquals(waiter.m_Wait, co)) Step(waiter);
        }

        internal static void Compact() => s_All.RemoveAll(c => c.m_Done);
        internal static void Clear() => s_All.Clear();
    }
}
