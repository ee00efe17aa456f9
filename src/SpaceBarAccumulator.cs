/*
 * While space is held, adds frame time to the accumulator, so its level counts seconds held; uses
 * the local Accumulator if none is assigned.
 */
using UnityEngine;
using UnityEngine.InputSystem;

public class SpaceBarAccumulator : MonoBehaviour
{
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
        if (Keyboard.current.spaceKey.isPressed)
        {
            accumulator.Add(Time.deltaTime);
        }
    }
}
