/*
 * Turns the object around its local Y axis from keyboard and mouse input, keeping pitch and roll
 * as they are. Yaw is tracked in its own float, seeded once at Start, then either clamped to a
 * range or wrapped to −180..180 before it is written back.
 */
using UnityEngine;

namespace Sketches
{
    /// <summary>
    /// Yaw-only look: mouse X and the arrow / A-D keys change only localEulerAngles.y.
    /// </summary>
    public sealed class YawLookController : MonoBehaviour
    {
        [SerializeField] private float keyboardDegreesPerSecond = 60f;
        [SerializeField] private float mouseSensitivity = 0.12f;
        [SerializeField] private bool useMouse = true;
        [SerializeField] private bool clampYaw = true;
        [SerializeField] private float yawMin = -85f;
        [SerializeField] private float yawMax = 85f;
        [SerializeField] private bool lockCursorWhileMouseLook;

        private float _yaw;

        private void Start()
        {
            // Euler angles come back in 0..360; for example, 350 becomes −10 so the clamp range
            // around zero works.
            _yaw = transform.localEulerAngles.y;
            if (_yaw > 180f)
                _yaw -= 360f;
        }

        private void Update()
        {
            float appliedDelta = 0f;
            float keys = ReadKeyboardYaw();
            if (Mathf.Abs(keys) > 0.001f)
                appliedDelta += keys * keyboardDegreesPerSecond * Time.deltaTime;

            if (useMouse)
            {
                if (lockCursorWhileMouseLook && Cursor.lockState != CursorLockMode.Locked)
                    Cursor.lockState = CursorLockMode.Locked;

                // Raw mouse X is scaled by 10 in ReadMouseX, so with sensitivity 0.12 one raw unit
                // turns 1.2 degrees, regardless of frame time.
                appliedDelta += ReadMouseX() * mouseSensitivity;
            }
            else if (lockCursorWhileMouseLook && Cursor.lockState == CursorLockMode.Locked)
            {
                Cursor.lockState = CursorLockMode.None;
            }

            if (Mathf.Abs(appliedDelta) < 0.0001f)
                return;

            _yaw += appliedDelta;
            if (clampYaw)
                _yaw = Mathf.Clamp(_yaw, yawMin, yawMax);
            else
                _yaw = Mathf.Repeat(_yaw + 180f, 360f) - 180f;

            Vector3 euler = transform.localEulerAngles;
            transform.localEulerAngles = new Vector3(euler.x, _yaw, euler.z);
        }

        private static float ReadKeyboardYaw()
        {
            float yaw = 0f;
            // Holding left and right together cancels to zero.
            if (Input.GetKey(KeyCode.LeftArrow) || Input.GetKey(KeyCode.A))
                yaw -= 1f;
            if (Input.GetKey(KeyCode.RightArrow) || Input.GetKey(KeyCode.D))
                yaw += 1f;
            return yaw;
        }

        private static float ReadMouseX()
        {
            return Input.GetAxisRaw("Mouse X") * 10f;
        }
    }
}
