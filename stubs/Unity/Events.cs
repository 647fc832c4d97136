// Stands in for the engine's UnityEngine.Events: UnityAction delegates and UnityEvent, a list of listeners.
using System;
using System.Collections.Generic;

namespace UnityEngine.Events
{
    public delegate void UnityAction();
    public delegate void UnityAction<T0>(T0 arg0);

    /// <summary>Listeners in the order added; Invoke calls a snapshot of them. Thread-safe.</summary>
    [Serializable]
    public abstract class UnityEventBase
    {
        private readonly List<Delegate> m_Listeners = new List<Delegate>();
        private readonly object m_Gate = new object();

        private protected void AddDelegate(Delegate call)
        {
            if (call == null) return;
            lock (m_Gate) m_Listeners.Add(call);
        }

        private protected void RemoveDelegate(Delegate call)
        {
            if (call == null) return;
            lock (m_Gate)
            {
                // Only the last matching listener is removed, whereas Unity's RemoveListener
                // removes every match.
                int i = m_Listeners.FindLastIndex(d => d.Equals(call));
                if (i >= 0) m_Listeners.RemoveAt(i);
            }
        }

        private protected Delegate[] Snapshot()
        {
            lock (m_Gate) return m_Listeners.ToArray();
        }
    }

    [Serializable]
    public class UnityEvent : UnityEventBase
    {
        public void AddListener(UnityAction call) => AddDelegate(call);
        public void RemoveListener(UnityAction call) => RemoveDelegate(call);

        public void Invoke()
        {
            foreach (var d in Snapshot()) ((UnityAction)d)();
        }
    }

    [Serializable]
    public class UnityEvent<T0> : UnityEventBase
    {
        public void AddListener(UnityAction<T0> call) => AddDelegate(call);

        public void Invoke(T0 arg0)
        {
            foreach (var d in Snapshot()) ((UnityAction<T0>)d)(arg0);
        }
    }
}
