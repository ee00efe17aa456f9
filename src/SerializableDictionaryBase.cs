using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;
using UnityEngine;

/// <summary>
/// Base class for implementing a serializable dictionary.
/// </summary>
/// <remarks>
/// Unity does not serialize generic types, so you must wrap your dictionary in (potentially empty) derived class.
/// <para>The dictionary is stored as two arrays of keys and values.</para>
/// <para>Duplicate and null keys are allowed during serialization. Upon deserialization
/// if a duplicate key is found, the first value is added into the dictionary, 
/// and subsequent ones are dropped.</para>
/// </remarks>
public abstract class SerializableDictionaryBase
{
	#region Protected

	/// <summary>
	/// Actual dictionary object.
	/// Don't need to hide it, but make it more obvious for those porting code from older system version.
	/// </summary>
	protected class Dictionary<TKey, TValue> : System.Collections.Generic.Dictionary<TKey, TValue>
	{
		public Dictionary() { }
		/// <summary>
		/// Copies entries from any IDictionary into a new instance.
		/// </summary>
		public Dictionary(IDictionary<TKey, TValue> dict) : base(dict) { }
		/// <summary>
		/// Forwards to the base serialization constructor so runtime deserialization of this
		/// subtype keeps working.
		/// </summary>
		public Dictionary(SerializationInfo info, StreamingContext context) : base(info, context) { }
	}

	/// <summary>
	/// Base class for dictionary storage objects.
	/// </summary>
	public abstract class Storage
	{
	}
	#endregion
}
