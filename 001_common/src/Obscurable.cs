using UnityEngine;

[ExecuteInEditMode]
public class Obscurable : MonoBehaviour
{
    // Start is called before the first frame update
    void Start()
    {
        foreach (Renderer rend in GetComponentsInChildren<Renderer>())
        {
            // Queue 2002 renders just after the default Geometry queue of 2000.
            rend.material.renderQueue = 2000 + 2;
        }
    }

    // Update is called once per frame
    void Update()
    {

    }
}
