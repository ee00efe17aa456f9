/*
 * Swaps the invisibleMask material's shader for tempShader while a camera named SceneCamera
 * renders, and restores the saved shader afterwards.
 */
using UnityEngine;

[ExecuteInEditMode]
public class ShowInvisibleMasksInSceneView : MonoBehaviour
{
    public Material invisibleMask;
    public Shader tempShader;
    private Shader originalShader;
    
    void Start()
    {
        // These static events fire for every camera, so each callback checks the name; OnDestroy
        // unsubscribes so no callback reaches a destroyed component.
        Camera.onPreRender += OnPreRenderCallback;
        Camera.onPostRender += OnPostRenderCallback;
    }

    private void OnPreRenderCallback(Camera cam)
    {
        Debug.Log("OnPreRenderCallback: Camera name is " + cam.name);
        if (cam.name == "SceneCamera") {
            originalShader = invisibleMask.shader;
            invisibleMask.shader = tempShader;
        }
    }
    
    private void OnPostRenderCallback(Camera cam)
    {
        Debug.Log("OnPostRenderCallback: Camera name is " + cam.name);
        if (cam.name == "SceneCamera") {
            invisibleMask.shader = originalShader;
        }
    }

    private void OnDestroy()
    {
        Camera.onPreRender -= OnPreRenderCallback;
        Camera.onPostRender -= OnPostRenderCallback;
    }
}
