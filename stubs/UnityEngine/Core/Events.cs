// Stand-in for UnityEngine.Events (UnityEvent, UnityAction): no Unity engine can run here.
using System;
using System.Collections.Generic;

namespace UnityEngine.Events
{
    public delegate void UnityAction();

    [Serializable]
    public class UnityEvent
    {
        readonly List<UnityAction> listeners = new List<UnityAction>();
        public void AddListener(UnityAction call) => listeners.Add(call);
        public void Invoke() { foreach (UnityAction d in listeners.ToArray()) d(); }
    }

    [Serializable]
    public class UnityEvent<T0, T1>
    {
    }
}
