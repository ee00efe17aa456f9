// Stand-in for Unity Atoms (UnityAtoms, UnityAtoms.BaseAtoms): variables and events as ScriptableObjects.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace UnityAtoms
{
    /// <summary>The payload of an event that carries nothing.</summary>
    [Serializable]
    public struct Void
    {
    }

    /// <summary>An event asset: listeners registered on it get each raised value.</summary>
    public class AtomEvent<T> : ScriptableObject
    {
        readonly List<Action<T>> listeners = new List<Action<T>>();
        readonly List<Action> voidListeners = new List<Action>();

        public void Raise(T item)
        {
            foreach (var l in listeners.ToArray()) l(item);
            foreach (var l in voidListeners.ToArray()) l();
        }

        public void Register(Action<T> action) => listeners.Add(action);
        public void Unregister(Action<T> action) => listeners.Remove(action);
        public void Register(Action action) => voidListeners.Add(action);
        public void Unregister(Action action) => voidListeners.Remove(action);
    }
}

namespace UnityAtoms.BaseAtoms
{
    public class IntEvent : AtomEvent<int>
    {
    }

    public class VoidEvent : AtomEvent<Void>
    {
        public void Raise() => Raise(default(Void));
    }

    /// <summary>An int asset; Changed is raised with the new value whenever Value changes.</summary>
    public class IntVariable : ScriptableObject
    {
        [SerializeField] int _value;
        IntEvent _changed;

        public IntEvent Changed => _changed ??= CreateInstance<IntEvent>();

        public int Value
        {
            get => _value;
            set
            {
                if (value == _value) return;
                _value = value;
                _changed?.Raise(value);
            }
        }
    }

    /// <summary>An int field that reads and writes through to a variable when one is set, else holds its own value.</summary>
    [Serializable]
    public class IntReference
    {
        [SerializeField] int _value;
        public IntVariable Variable;

        public IntReference()
        {
        }

        public IntReference(IntVariable variable) => Variable = variable;

        public int Value
        {
            get => Variable != null ? Variable.Value : _value;
            set
            {
                if (Variable != null) Variable.Value = value;
                else _value = value;
            }
        }
    }

    /// <summary>A field naming a VoidEvent asset.</summary>
    [Serializable]
    public class VoidBaseEventReference
    {
        public VoidBaseEventReference()
        {
        }

        public VoidBaseEventReference(VoidEvent @event) => Event = @event;

        public VoidEvent Event { get; }
    }
}
