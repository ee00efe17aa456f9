/*
 * Concrete serializable dictionary from Unity objects to colours, so Unity can store it.
 */
using System;
using UnityEngine;

[Serializable]
public class ObjectColorDictionary : SerializableDictionary<UnityEngine.Object, Color> {}
