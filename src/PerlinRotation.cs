/*
 * Wobbles an object's local rotation about two axes with Perlin noise, on top of its starting
 * rotation.
 */
using UnityEngine;

public class PerlinRotation : MonoBehaviour
{
    public Vector3 axis1 = Vector3.up;
    public Vector3 axis2 = Vector3.right;
    public float scale = 1f;
    public float timescale = 1f;
    Quaternion _initRotation;

    void Start()
    {
        _initRotation = this.transform.localRotation;
    }

    void Update()
    {
        // The result is in degrees: scale 10 gives swings of about five degrees either way.
        float u1 = scale * (Mathf.PerlinNoise(Time.time * timescale, 0) - 0.5f);
        float u2 = scale * (Mathf.PerlinNoise(Time.time * timescale, -1000f) - 0.5f);
        // Multiplying on the right turns the object about axes in its own starting frame rather
        // than world axes.
        this.transform.localRotation = _initRotation * Quaternion.AngleAxis(u1, axis1) * Quaternion.AngleAxis(u2, axis2);
    }
}
