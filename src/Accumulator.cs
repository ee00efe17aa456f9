/*
 * Holds a running float total that other components raise through Add.
 */
using UnityEngine;

public class Accumulator : MonoBehaviour
{
    public float level;

    void Start()
    {
        
    }

    public void Add(float amount) {
        level += amount;
    }
}
