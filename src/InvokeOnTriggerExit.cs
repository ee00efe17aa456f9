/*
 * Fires the invoker's event when a 3D collider leaves this trigger.
 */
using UnityEngine;

public class InvokeOnTriggerExit : Invoker
{
    private void OnTriggerExit(Collider other)
    {
        InvokeIfAllowed();
    }
}
