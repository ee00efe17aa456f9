/*
 * Fires the invoker's event when a 2D collider enters this trigger.
 */
using UnityEngine;

public class InvokeOnTriggerEnter2D : Invoker
{
    private void OnTriggerEnter2D(Collider2D other)
    {
        InvokeIfAllowed();
    }
}
