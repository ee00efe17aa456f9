/*
 * Calls InvokeIfAllowed on every frame that the accumulator's level is at or above limit, using an
 * Accumulator on this object when none is assigned.
 */
using UnityEngine;

public class InvokeOnAccumulator : Invoker
{
    public float limit = 1;
    public Accumulator accumulator;

    void Start()
    {
        if (accumulator == null)
        {
            accumulator = GetComponent<Accumulator>();
        }
    }

    void Update()
    {
        Check();
    }

    private void Check() {
        if (accumulator.level >= limit) {
            InvokeIfAllowed();
        }
    }
}
