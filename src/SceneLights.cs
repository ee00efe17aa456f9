/*
 * Makes cameras under this object render with only the lights under this object: before such a
 * camera culls, every other light found at enable time is switched off, and after it renders they
 * are switched back on. The list is built once in OnEnable, so lights created later are never
 * hidden.
 */
using System.Collections.Generic;
using UnityEngine;

[ExecuteInEditMode]
public class SceneLights : MonoBehaviour
{
    List<Light> _otherLights;

    void OnEnable()
    {
        _otherLights = new();
        Camera.onPreCull += OnPreCullCallback;
        Camera.onPostRender += OnPostRenderCallback;
        foreach (var l in FindObjectsOfType<Light>())
        {
            // IsChildOf is true for this transform itself, so lights on this object stay on.
            if (!l.transform.IsChildOf(transform))
            {
                _otherLights.Add(l);
            }
        }
    }

    private void OnPreCullCallback(Camera camera)
    {
        // Cameras elsewhere render with every light, since the check leaves them alone.
        if (camera.transform.IsChildOf(transform))
        {
            foreach (var l in _otherLights)
            {
                l.enabled = false;
            }
        }
    }

    private void OnPostRenderCallback(Camera camera)
    {
        if (camera.transform.IsChildOf(transform))
        {
            foreach (var l in _otherLights)
            {
                l.enabled = true;
            }
        }
    }

    void OnDisable()
    {
        // These are static events, so unsubscribing stops them calling into a disabled component.
        Camera.onPreCull -= OnPreCullCallback;
        Camera.onPostRender -= OnPostRenderCallback;
    }
}
