using torrirex.common;
using UnityEngine;
using UnityEngine.InputSystem;

public class InvokeOnColliderClick : Invoker
{
    public float maxDistance = Mathf.Infinity;
    /// <summary>
    /// The default of ~0 sets all bits, so every layer is included.
    /// </summary>
    public LayerMask layerMask = ~0; // everything

    void Update() {
        // check if a click happened
        if (Mouse.current == null || !Mouse.current.leftButton.wasPressedThisFrame) return;

        // check the mouse position: the normal case is when it's in the editor scene. If it's not,
        // fall back to checking in the editor game
        var subscene = this.ContainingSubscene();
        Vector2 mousePosition;
        if (subscene != null)
        {
            if (!subscene.TryGetMousePosition(out mousePosition)) return;
        }
        else
        {
            mousePosition = Subscene.ScreenMousePosition;
        }

        var cam = subscene.GetCamera();
        if (cam == null) return;

        // check if we hit something

        if (!Physics.Raycast(cam.ScreenPointToRay(mousePosition), out var hit, maxDistance, layerMask))
            return; // not actually clicking on us

        // check whether it's us

        if (hit.collider != null && hit.collider.transform.IsChildOf(transform))
        {
            InvokeIfAllowed();
        }
    }
}
