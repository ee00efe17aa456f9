/*
 * Wraps a serialized UnityEvent so one public call, Do, fires its listeners.
 */
using UnityEngine;
using UnityEngine.Events;

[ExecuteInEditMode]
public class ButtonAction : MonoBehaviour
{
    public UnityEvent action;
    
    void Start()
    {
    }

    void Update()
    {
    }

    public void Do() {
        action.Invoke();
    }
}
