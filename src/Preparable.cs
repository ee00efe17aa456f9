/*
 * Base for components that do setup work and report completion by calling the given callback.
 */
using System;
using UnityEngine;

public abstract class Preparable : MonoBehaviour
{
    public abstract void Prepare(Action onPrepareComplete);
}
