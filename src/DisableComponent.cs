/*
 * Exposes a method that turns off one chosen component, for wiring to events.
 */
using UnityEngine;

public class DisableComponent : MonoBehaviour
{
    public MonoBehaviour component;

    public void Disable()
    {
        component.enabled = false;
    }
}
