/*
 * Logs, then calls InvokeIfAllowed, each time this component becomes enabled.
 */
using UnityEngine;

public class InvokeOnEnable : Invoker
{
    private void OnEnable()
    {
        Debug.Log("InvokeOnEnable: Invoking action");
        InvokeIfAllowed();
    }
}
