/*
 * Moves a scanner between two local positions and spins a sculpture about its own up axis. Each
 * call advances one frame's worth of motion scaled by Time.deltaTime. Push maps a direction to one
 * of the four step methods, so callers must invoke it every frame for continuous movement.
 */
using UnityEngine;

public class CTScanController : MonoBehaviour
{
    public Transform scanner;
    public Transform sculpture;
    public float pushSpeed = 1;
    public float rotateSpeed = 1;
    public Vector3 scannerMinPosition;
    public Vector3 scannerMaxPosition;

    public enum PushDirection
    {
        Up,
        Down,
        Left,
        Right
    }

    public void Push(PushDirection direction)
    {
        switch (direction)
        {
            case PushDirection.Up:
                PushUp();
                break;
            case PushDirection.Down:
                PushDown();
                break;
            case PushDirection.Left:
                RotateLeft();
                break;
            case PushDirection.Right:
                RotateRight();
                break;
        }
    }

    public void PushUp()
    {
        // MoveTowards never overshoots scannerMaxPosition, so repeated calls stop at the limit;
        // e.g. pushSpeed 1 at 60 fps moves about 0.0167 units per call.
        scanner.localPosition = Vector3.MoveTowards(scanner.localPosition, scannerMaxPosition, pushSpeed * Time.deltaTime);
    }

    public void PushDown()
    {
        scanner.localPosition = Vector3.MoveTowards(scanner.localPosition, scannerMinPosition, pushSpeed * Time.deltaTime);
    }

    public void RotateLeft()
    {
        // Transform.Rotate with an axis and an angle defaults to local space, so "up" is the
        // sculpture's own up axis; rotateSpeed is in degrees per second.
        sculpture.Rotate(Vector3.up, -rotateSpeed * Time.deltaTime);
    }

    public void RotateRight()
    {
        sculpture.Rotate(Vector3.up, rotateSpeed * Time.deltaTime);
    }
}
