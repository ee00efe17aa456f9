using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Dictionary kept for Unity serialization as two arrays, keys and value storage, following the
/// rules of <see cref="SerializableDictionaryBase"/>: on load the first value of a duplicate key
/// wins and null keys are skipped; the arrays are written again only when the dictionary has
/// changed, so entries dropped on load stay in the arrays until then.
/// </summary>
[Serializable]
public abstract class SerializableDictionaryBase<TKey, TValue, TValueStorage> :
    SerializableDictionaryBase, IDictionary<TKey, TValue>, ISerializationCallbackReceiver
{
    readonly Dictionary<TKey, TValue> m_dict = new Dictionary<TKey, TValue>();

    [SerializeField]
    TKey[] m_keys;

    [SerializeField]
    TValueStorage[] m_values;

    /// <summary>True when the dictionary changed since the arrays were last read or written.</summary>
    bool m_changed;

    protected abstract TValue GetValue(TValueStorage[] storage, int i);
    protected abstract void SetValue(TValueStorage[] storage, int i, TValue value);

    public void OnAfterDeserialize()
    {
        m_dict.Clear();
        m_changed = false;
        if (m_keys == null || m_values == null) return;

        for (int i = 0; i < Mathf.Min(m_keys.Length, m_values.Length); i++)
        {
            var key = m_keys[i];
            if (key != null && !m_dict.ContainsKey(key)) m_dict.Add(key, GetValue(m_values, i));
        }
    }

    public void OnBeforeSerialize()
    {
        if (m_keys != null && m_values != null && !m_changed) return;

        m_keys = new TKey[m_dict.Count];
        m_values = new TValueStorage[m_dict.Count];
        int i = 0;
        foreach (var pair in m_dict)
        {
            m_keys[i] = pair.Key;
            SetValue(m_values, i, pair.Value);
            i++;
        }

        m_changed = false;
    }

    public TValue this[TKey key]
    {
        get => m_dict[key];
        set { m_dict[key] = value; m_changed = true; }
    }

    public ICollection<TKey> Keys => m_dict.Keys;
    public ICollection<TValue> Values => m_dict.Values;
    public int Count => m_dict.Count;
    public bool IsReadOnly => false;

    public void Add(TKey key, TValue value) { m_dict.Add(key, value); m_changed = true; }
    public void Add(KeyValuePair<TKey, TValue> item) => Add(item.Key, item.Value);
    public void Clear() { m_dict.Clear(); m_changed = true; }
    public bool Contains(KeyValuePair<TKey, TValue> item) => ((ICollection<KeyValuePair<TKey, TValue>>)m_dict).Contains(item);
    public bool ContainsKey(TKey key) => m_dict.ContainsKey(key);
    public void CopyTo(KeyValuePair<TKey, TValue>[] array, int arrayIndex) => ((ICollection<KeyValuePair<TKey, TValue>>)m_dict).CopyTo(array, arrayIndex);
    public bool Remove(TKey key) => Changed(m_dict.Remove(key));
    public bool Remove(KeyValuePair<TKey, TValue> item) => Changed(((ICollection<KeyValuePair<TKey, TValue>>)m_dict).Remove(item));
    public bool TryGetValue(TKey key, out TValue value) => m_dict.TryGetValue(key, out value);
    public IEnumerator<KeyValuePair<TKey, TValue>> GetEnumerator() => m_dict.GetEnumerator();
    IEnumerator IEnumerable.GetEnumerator() => m_dict.GetEnumerator();

    bool Changed(bool removed)
    {
        m_changed |= removed;
        return removed;
    }
}

/// <summary>
/// Serializable dictionary whose values Unity can serialize directly. Wrap it in a non-generic
/// [Serializable] subclass.
/// </summary>
[Serializable]
public abstract class SerializableDictionary<TKey, TValue> : SerializableDictionaryBase<TKey, TValue, TValue>
{
    protected override TValue GetValue(TValue[] storage, int i) => storage[i];
    protected override void SetValue(TValue[] storage, int i, TValue value) => storage[i] = value;
}

/// <summary>
/// Serializable dictionary whose values Unity cannot serialize in an array directly (e.g. arrays):
/// each value is kept in a <see cref="SerializableDictionary.Storage{T}"/>.
/// </summary>
[Serializable]
public abstract class SerializableDictionary<TKey, TValue, TValueStorage> : SerializableDictionaryBase<TKey, TValue, TValueStorage>
    where TValueStorage : SerializableDictionary.Storage<TValue>, new()
{
    protected override TValue GetValue(TValueStorage[] storage, int i) => storage[i] != null ? storage[i].data : default;
    protected override void SetValue(TValueStorage[] storage, int i, TValue value) => storage[i] = new TValueStorage { data = value };
}

public static class SerializableDictionary
{
    /// <summary>Holds one dictionary value; subclass it non-generically for Unity to serialize it.</summary>
    [Serializable]
    public class Storage<T> : SerializableDictionaryBase.Storage
    {
        public T data;
    }
}
