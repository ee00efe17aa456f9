/// <summary>
/// Concrete non-generic subclass so Unity can serialize the string set.
/// </summary>
[System.Serializable]
public class StringHashSet : SerializableHashSet<string> { }
