using UnityEngine;
using UnityEngine.Rendering;

[ExecuteInEditMode]
public class Obscurable : MonoBehaviour
{
    // Start is called before the first frame update
    void Start()
    {
        foreach (Renderer rend in GetComponentsInChildren<Renderer>())
        {
            // Queue 2002 renders just after the default Geometry queue of 2000. In edit mode the
            // shared material is changed, since instancing one there leaks it into the scene.
            (Application.isPlaying ? rend.material : rend.sharedMaterial).renderQueue = (int)RenderQueue.Geometry + 2;
        }
    }

    // Update is called once per frame
    void Update()
    {

    }
}
