// Stand-in for UnityEngine.Events (UnityEvent, UnityAction): no Unity engine can run here.
using System;
using System.Collections.Generic;

namespace UnityEngine.Events
{
    public delegate void UnityAction();

    public abstract class UnityEventBase
    {
        internal readonly List<Delegate> listeners = new List<Delegate>();
    }

    [Serializable]
    public class UnityEvent : UnityEventBase
    {
        public void AddListener(UnityAction call) => listeners.Add(call);
        public void Invoke() { foreach (UnityAction d in listeners.ToArray()) d(); }
    }

    [Serializable]
    public class UnityEvent<T0, T1> : UnityEventBase
    {
    }
}
