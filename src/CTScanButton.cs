/*
 * Holding the pointer down on this UI element pushes the controller in one fixed direction every
 * frame until release; the isPressed flag links the pointer callbacks to Update.
 */
using UnityEngine;
using UnityEngine.EventSystems;

public class CTScanButton : MonoBehaviour, IPointerDownHandler, IPointerUpHandler
{
    public CTScanController controller;
    public CTScanController.PushDirection direction;
    private bool isPressed;

    void Start()
    {
        
    }

    void Update()
    {
        if (isPressed)
        {
            // Called once per frame while held, so the controller's deltaTime-scaled step turns
            // into continuous motion.
            controller.Push(direction);
        }
    }


    public void OnPointerDown(PointerEventData eventData)
    {
        isPressed = true;
    }

    public void OnPointerUp(PointerEventData eventData)
    {
        isPressed = false;
    }
}
