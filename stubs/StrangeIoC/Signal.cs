// Stands in for StrangeIoC's signals (strange.extensions.signal.impl).
using System;
using System.Collections.Generic;

namespace strange.extensions.signal.impl
{
    /// <summary>
    /// Listener list shared by the signals. Listeners run in the order they were added, each once
    /// per dispatch; one removed while a dispatch runs is not called after its removal.
    /// </summary>
    public abstract class SignalListeners<TAction> where TAction : Delegate
    {
        private readonly List<TAction> m_Listeners = new List<TAction>();
        private readonly List<TAction> m_Once = new List<TAction>();

        public void AddListener(TAction callback)
        {
            if (!m_Listeners.Contains(callback))
            {
                m_Listeners.Add(callback);
            }
        }

        public void AddOnce(TAction callback)
        {
            AddListener(callback);
            m_Once.Add(callback);
        }

        public void RemoveListener(TAction callback)
        {
            m_Listeners.Remove(callback);
            m_Once.Remove(callback);
        }

        public void RemoveAllListeners()
        {
            m_Listeners.Clear();
            m_Once.Clear();
        }

        protected void Each(Action<TAction> call)
        {
            foreach (TAction listener in m_Listeners.ToArray())
            {
                if (!m_Listeners.Contains(listener))
                {
                    continue;
                }
                // A callback from AddOnce is removed before its call, even one AddListener had
                // added earlier, so it runs just once; StrangeIoC keeps once-listeners apart,
                // leaving such a regular listener in place.
                if (m_Once.Remove(listener))
                {
                    m_Listeners.Remove(listener);
                }
                call(listener);
            }
        }
    }

    public class Signal : SignalListeners<Action>
    {
        public void Dispatch()
        {
            Each(l => l());
        }
    }

    public class Signal<T> : SignalListeners<Action<T>>
    {
        public void Dispatch(T type1)
        {
            Each(l => l(type1));
        }
    }

    public class Signal<T, U> : SignalListeners<Action<T, U>>
    {
        public void Dispatch(T type1, U type2)
        {
            Each(l => l(type1, type2));
        }
    }
}
