/*
 * Two private methods that only write a message to the Unity console, one of them including a
 * vector and a string.
 */
using UnityEngine;

public class ButtonTest : MonoBehaviour
{
    private void DoButton()
    {
        Debug.Log("Button clicked!");
    }

    private void DoButtonWithParameters(Vector3 vec, string str = "default value")
    {
        Debug.Log($"Button with parameters: {vec} {str}");
    }
}
