using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Hash set kept for Unity serialization as one array, with the rules of
/// <see cref="SerializableDictionaryBase"/>: on load duplicates after the first and null entries
/// are dropped; the array is written again only when the set has changed. Wrap it in a
/// non-generic [Serializable] subclass.
/// </summary>
[Serializable]
public abstract class SerializableHashSet<T> : ICollection<T>, ISerializationCallbackReceiver
{
    readonly HashSet<T> m_set = new HashSet<T>();

    [SerializeField]
    T[] m_keys;

    bool m_changed;

    public void OnAfterDeserialize()
    {
        m_set.Clear();
        m_changed = false;
        if (m_keys == null) return;

        foreach (var key in m_keys)
        {
            if (key != null) m_set.Add(key);
        }
    }

    public void OnBeforeSerialize()
    {
        if (m_keys != null && !m_changed) return;

        m_keys = new T[m_set.Count];
        m_set.CopyTo(m_keys);
        m_changed = false;
    }

    public int Count => m_set.Count;
    public bool IsReadOnly => false;

    public bool Add(T item) => Changed(m_set.Add(item));
    void ICollection<T>.Add(T item) => Add(item);
    public void Clear() { m_set.Clear(); m_changed = true; }
    public bool Contains(T item) => m_set.Contains(item);
    public void CopyTo(T[] array, int arrayIndex) => m_set.CopyTo(array, arrayIndex);
    public bool Remove(T item) => Changed(m_set.Remove(item));
    public IEnumerator<T> GetEnumerator() => m_set.GetEnumerator();
    IEnumerator IEnumerable.GetEnumerator() => m_set.GetEnumerator();

    bool Changed(bool changed)
    {
        m_changed |= changed;
        return changed;
    }
}
