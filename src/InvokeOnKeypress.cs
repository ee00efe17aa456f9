/*
 * Fires the invoker's event on the frame the chosen keyboard key is pressed.
 */
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.InputSystem;

public class InvokeOnKeypress : Invoker
{
    public Key key;

    void Update()
    {
        if (Keyboard.current[key].wasPressedThisFrame)
        {
            InvokeIfAllowed();
        }
    }
}
