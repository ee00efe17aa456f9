/*
 * Draws this camera's view as wireframe by toggling GL.wireframe around its rendering.
 */
using UnityEngine;

[ExecuteInEditMode]
public class ShadedWireframe : MonoBehaviour
{
    void OnPreRender()
    {
        GL.wireframe = true;
    }

    void OnPostRender()
    {
        GL.wireframe = false;
    }
}
