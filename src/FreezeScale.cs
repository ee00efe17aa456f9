/*
 * Resets local scale to its start value after each frame's updates, undoing any scaling.
 */
using UnityEngine;

public class FreezeScale : MonoBehaviour
{
    Vector3 _initScale;

    void Start()
    {
        _initScale = this.transform.localScale;
    }

    void LateUpdate()
    {
        transform.localScale = _initScale;
    }
}
