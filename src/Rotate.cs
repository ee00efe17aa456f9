using UnityEngine;

/// <summary>
/// Spins the object around its local axis every frame while enabled.
/// </summary>
public class Rotate : MonoBehaviour
{
    public Vector3 axis = Vector3.up;
    public float degreesPerSecond = 90f;

    private void Update()
    {
        transform.Rotate(axis, degreesPerSecond * Time.deltaTime);
    }
}
