/*
 * When the UI selection is lost, re-selects whatever was selected on the previous frame, so
 * controller navigation keeps a focused element.
 */
using UnityEngine;
using UnityEngine.EventSystems;

public class ControllerRefocus : MonoBehaviour
{
    GameObject prevSelected;

    void Update()
    {
        if (EventSystem.current.currentSelectedGameObject == null)
        {
            Debug.Log("Reselecting first input");
            EventSystem.current.SetSelectedGameObject(prevSelected);
        }

        prevSelected = EventSystem.current.currentSelectedGameObject;
    }
}
