/*
 * Fires the invoker's event when a 3D collider enters this trigger.
 */
using UnityEngine;

public class InvokeOnTriggerEnter : Invoker
{
    private void OnTriggerEnter(Collider other)
    {
        InvokeIfAllowed();
    }
}
