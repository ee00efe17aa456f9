/*
 * Fires the invoker's event once, when the component starts.
 */
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.InputSystem;

public class InvokeOnStart : Invoker
{
    void Start()
    {
        InvokeIfAllowed();
    }    
}
