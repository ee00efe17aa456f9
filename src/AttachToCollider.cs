/*
 * Keeps this object snapped to the nearest point on the assigned collider every frame, in edit
 * mode too.
 */
using UnityEngine;

[ExecuteInEditMode]
public class AttachToCollider : MonoBehaviour
{
    public Collider collider;

    void LateUpdate()
    {
        if (collider == null)
        {
            return;
        }
        transform.position = collider.ClosestPoint(transform.position);
    }
}
