/*
 * Calls InvokeIfAllowed on every frame once more than delay seconds have passed since enabling;
 * re-enabling restarts the count.
 */
using UnityEngine;

public class InvokeAfterDelay : Invoker
{
    public float delay;
    private float _waited;

    private void OnEnable()
    {
        _waited = 0;
    }

    void Update()
    {
        _waited += Time.deltaTime;
        if (_waited > delay)
        {
            InvokeIfAllowed();
        }
    }
}
