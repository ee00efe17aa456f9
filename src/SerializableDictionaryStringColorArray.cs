/*
 * Concrete types for a string-to-Color[] dictionary; array values get their own storage class to
 * be serialized.
 */
using System;
using UnityEngine;

[System.Serializable]
public class ColorArrayStorage : SerializableDictionary.Storage<Color[]>{}

[Serializable]
public class StringColorArrayDictionary : SerializableDictionary<string, Color[], ColorArrayStorage> {}
