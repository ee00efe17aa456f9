using System;

/// <summary>
/// Concrete non-generic subclass so Unity can serialize string pairs.
/// </summary>
[Serializable]
public class StringStringDictionary : SerializableDictionary<string, string> {}
