/*
 * Calls InvokeIfAllowed on any frame in which the left mouse button goes down.
 */
using UnityEngine.InputSystem;

public class InvokeOnClick : Invoker
{
    void Update()
    {
        if (Mouse.current.leftButton.wasPressedThisFrame) {
            InvokeIfAllowed();
        }
    }
}
