/*
 * Applies the chosen cursor lock mode and visibility at start and again on each left click, using
 * the Input System mouse.
 */
using UnityEngine;
using UnityEngine.InputSystem;

namespace torrirex.common
{
    public class CursorSettings : MonoBehaviour
    {
        public bool setOnStart = true;
        public bool setOnClick = true;
        public CursorLockMode lockMode = CursorLockMode.Locked;
        public bool visible;

        private void Start()
        {
            if (setOnStart) Lock();
        }

        private void Update()
        {
            if (WasLeftClicked() && setOnClick) Lock();
        }

        public void Lock()
        {
            UnityEngine.Cursor.lockState = lockMode;
            UnityEngine.Cursor.visible = visible;
        }

        /// <summary>
        /// Returns false when no mouse is present, so no click can re-lock.
        /// </summary>
        bool WasLeftClicked() => Mouse.current != null && Mouse.current.leftButton.wasPressedThisFrame;
    }
}
