/*
 * Wobbles an object around its starting local position along two axes, driven by Perlin noise over
 * time.
 */
using UnityEngine;

public class PerlinMovement : MonoBehaviour
{
    public Vector3 axis1 = Vector3.up;
    public Vector3 axis2 = Vector3.right;
    public float scale = 1f;
    public float timescale = 1f;
    Vector3 _initPosition;

    void Start()
    {
        _initPosition = this.transform.localPosition;
    }

    void Update()
    {
        // Noise lies roughly in 0..1, so subtracting 0.5 centres it on zero; the second sample
        // reads a distant noise row so the axes move independently.
        float u1 = Mathf.PerlinNoise(Time.time * timescale, 0) - 0.5f;
        float u2 = Mathf.PerlinNoise(Time.time * timescale, -1000f) - 0.5f;
        // With scale 2, each axis moves about one unit either way.
        this.transform.localPosition = _initPosition + scale * u1 * axis1 + scale * u2 * axis2;
    }
}
