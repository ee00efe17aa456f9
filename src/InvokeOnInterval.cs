/*
 * Fires the invoker's event whenever more than interval seconds of scaled time have passed; the
 * time past the threshold is discarded.
 */
using UnityEngine;

public class InvokeOnInterval : Invoker
{
    public float interval;
    float _waited;

    void Start()
    {
        _waited = 0;
    }

    void Update()
    {
        _waited += Time.deltaTime;
        if (_waited > interval)
        {
            InvokeIfAllowed();
            _waited = 0;
        }
        
    }
}
