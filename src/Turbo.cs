/*
 * While a turbo or slow-motion input is held, sets Time.timeScale to a fixed value and restores
 * the earlier scale on release. Each press pushes the current scale onto a stack and each release
 * pops it, so overlapping holds unwind in last-in order. OnDisable unsubscribes, disables both
 * actions and pops whatever is left.
 */
using UnityEngine;
using UnityEngine.InputSystem;
using System.Collections.Generic;

public class Turbo : MonoBehaviour
{
    [SerializeField]
    private InputActionReference turboAction;
    [SerializeField]
    private InputActionReference slowmoAction;
    [SerializeField]
    private float turboTimescale = 5f;
    [SerializeField]
    private float slowmoTimescale = 0.2f;

    /// <summary>
    /// Scales in force before each active press, newest on top: at scale 1, holding turbo pushes 1
    /// and sets 5, then holding slow-mo pushes 5 and sets 0.2.
    /// </summary>
    private Stack<float> _timescaleStack = new Stack<float>();

    void OnEnable()
    {
        if (turboAction != null)
        {
            // Actions raise callbacks only while enabled.
            turboAction.action.Enable();
            // started fires on press and canceled on release, pairing each push with one pop.
            turboAction.action.started += SetTurbo;
            turboAction.action.canceled += PopTimescale;
        }
        if (slowmoAction != null)
        {
            slowmoAction.action.Enable();
            slowmoAction.action.started += SetSlowmo;
            slowmoAction.action.canceled += PopTimescale;
        }
    }

    void OnDisable()
    {
        if (turboAction != null)
        {
            turboAction.action.started -= SetTurbo;
            turboAction.action.canceled -= PopTimescale;
            turboAction.action.Disable();
        }
        if (slowmoAction != null)
        {
            slowmoAction.action.started -= SetSlowmo;
            slowmoAction.action.canceled -= PopTimescale;
            slowmoAction.action.Disable();
        }
        // Holds still pushed are popped, so the scale from before them comes back.
        while (_timescaleStack.Count > 0) PopTimescale();
    }

    private void SetTurbo(InputAction.CallbackContext ctx)
    {
        PushTimescale(turboTimescale);
    }

    private void SetSlowmo(InputAction.CallbackContext ctx)
    {
        PushTimescale(slowmoTimescale);
    }

    private void PopTimescale(InputAction.CallbackContext ctx)
    {
        // The pop does not check which action ended: in the trace above, releasing turbo first
        // restores 5 while slow-mo is still held.
        PopTimescale();
    }

    private void PushTimescale(float timescale)
    {
        _timescaleStack.Push(Time.timeScale);
        Time.timeScale = timescale;
    }

    private void PopTimescale()
    {
        // Stack.Pop throws InvalidOperationException on an empty stack, which a release with no
        // recorded press would reach.
        Time.timeScale = _timescaleStack.Pop();
    }
}
