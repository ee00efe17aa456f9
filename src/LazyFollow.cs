/*
 * Trails the target on the x and z axes, keeping the offset captured in Start, and lets the object
 * drift up to maxSeparation from that spot before pulling it along; height is left unchanged.
 */
using UnityEngine;

public class LazyFollow : MonoBehaviour
{
    public float smoothTime = 0.01f;
    public Transform target;
    public Vector2 maxSeparation;

    private float xVel;
    private float zVel;
    private Vector3 offset;
    
    /// <summary>
    /// Draws the region the target can move within without pulling this object, centred on this
    /// position minus the offset at the target's height.
    /// </summary>
    void OnDrawGizmosSelected() {
        Gizmos.color = Color.white;
        var p = transform.position - offset;
        p.y = target.position.y;
        Gizmos.DrawWireCube(
            p, 
            new Vector3(2 * maxSeparation.x, 0, 2 * maxSeparation.y));
    }

    void Start()
    {
        offset = transform.position - target.position;
    }
    
    void Update()
    {
        // smooth damp on (x, z)
        var pos = transform.position;
        var targetPos = target.position + offset;
        
        // Inside the band the clamped value equals the current one, so there is no pull; with max
        // 1 and target x at 5, an object at x 7 is pulled toward 6.
        var clampedX = Mathf.Clamp(pos.x, targetPos.x - maxSeparation.x, targetPos.x + maxSeparation.x);
        pos.x = Mathf.SmoothDamp(pos.x, clampedX, ref xVel, smoothTime);
        var clampedZ = Mathf.Clamp(pos.z, targetPos.z - maxSeparation.y, targetPos.z + maxSeparation.y);
        pos.z = Mathf.SmoothDamp(pos.z, clampedZ, ref zVel, smoothTime);

        transform.position = pos;
    }
}
