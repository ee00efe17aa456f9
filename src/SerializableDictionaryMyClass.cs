/*
 * Sample serializable class and a concrete Quaternion-keyed dictionary of it that Unity can store.
 */
using System;
using UnityEngine;

[System.Serializable]
public class MyClass
{
    public int i;
    public string str;
}
 
[System.Serializable]
public class QuaternionMyClassDictionary : SerializableDictionary<Quaternion, MyClass> {}
