/*
 * Base for components that fire a UnityEvent; unless canRepeatInvoke is set, only the first
 * InvokeIfAllowed call fires it.
 */
using TriInspector;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.Profiling;
using UnityEngine.Rendering;

[ExecuteInEditMode]
public class Invoker : MonoBehaviour
{
    public UnityEvent action;
    public bool canRepeatInvoke;
    /// <summary>
    /// Set after the first firing and never cleared in this class.
    /// </summary>
    bool _invoked;

    public void InvokeIfAllowed()
    {
        if (canRepeatInvoke || !_invoked)
        {
            action.Invoke();
            _invoked = true;
        }
    }
}
