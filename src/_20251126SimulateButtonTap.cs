/*
 * Simulates a short press of one named controller button on an emulator. It queues a press event,
 * then after duration seconds queues the matching release. When no emulator is assigned, it uses
 * an Emulator on the same object.
 */
using torrirex.common;
using UnityEngine;
using UnityHawk;

public class _20251126SimulateButtonTap : MonoBehaviour
{
    public Emulator emulator;
    public Controller controller;
    public string buttonName;

    void OnEnable()
    {
        if (emulator == null)
        {
            emulator = GetComponent<Emulator>();
        }
    }

    public void Tap(float duration = 0.1f)
    {
        // press the button
        emulator.inputProvider.AddInputEvent(new InputEvent(buttonName, 1, controller, false));

        this.DoAfterSeconds(duration, () =>
        {
            emulator.inputProvider.AddInputEvent(new InputEvent(buttonName, 0, controller, false));
        });
    }


}
