/*
 * Invokes onFire at fixed intervals while Fire1 is held down.
 */
using UnityEngine;
using UnityEngine.Events;

public class GunControl : MonoBehaviour
{
    public float fireRate = 0.1f;
    public Transform aimTarget;
    public UnityEvent onFire;

    float _timeSinceLastFire;

    void Update()
    {
        if (Input.GetButton("Fire1"))
        {
            _timeSinceLastFire += Time.deltaTime;
            if (_timeSinceLastFire >= fireRate)
            {
                onFire.Invoke();
                // Subtracting fireRate instead of zeroing keeps leftover time, so the firing
                // interval stays steady across frames.
                _timeSinceLastFire -= fireRate;
            }
        }
    }
}
