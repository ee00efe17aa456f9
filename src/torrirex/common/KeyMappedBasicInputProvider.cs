using System;
using System.Collections.Generic;
using UnityEngine;
using UnityQemu;

namespace torrirex.common
{
    /// <summary>
    /// Sends mapped host keys to the guest, each as a guest key or as a mouse button. With
    /// <see cref="passMouseInput"/> the host mouse reaches the guest too: the screen position
    /// scaled to the guest framebuffer (top-left origin) and the three buttons. Subclasses that
    /// map the pointer themselves turn <see cref="passMouseInput"/> off around the base poll and
    /// call <see cref="SetMouseState"/> with their own coordinates.
    /// </summary>
    public class KeyMappedBasicInputProvider : QemuInputProvider
    {
        [Serializable]
        public class KeyMapping
        {
            public KeyCode hostKey;
            public QemuButtonKind kind;

            [Tooltip("QEMU key name sent for Key mappings, e.g. \"a\", \"ret\", \"esc\".")]
            public string guestKey;
        }

        public List<KeyMapping> keyMappings = new List<KeyMapping>();

        [Tooltip("Forward the host mouse position and buttons to the guest.")]
        public bool passMouseInput = true;

        private int _lastMouseX;
        private int _lastMouseY;

        protected override void PollInput(QemuInputFrame frame)
        {
            bool mappedButtonChanged = false;
            foreach (KeyMapping mapping in keyMappings)
            {
                if (mapping == null)
                    continue;

                bool down = Input.GetKeyDown(mapping.hostKey);
                bool up = Input.GetKeyUp(mapping.hostKey);
                if (!down && !up)
                    continue;

                if (mapping.kind != QemuButtonKind.Key)
                {
                    mappedButtonChanged = true;
                    continue;
                }

                if (string.IsNullOrEmpty(mapping.guestKey))
                    continue;

                if (down)
                    frame.AddKey(mapping.guestKey, true);
                if (up)
                    frame.AddKey(mapping.guestKey, false);
            }

            VirtualMachine machine = Machine;
            if (passMouseInput && machine != null && Screen.width > 0 && Screen.height > 0)
            {
                // Screen y grows upward, guest y downward.
                Vector2 mouse = Subscene.ScreenMousePosition;
                Vector2Int guest = DisplayCoordMap.TextureUvToGuest(
                    new Vector2(mouse.x / Screen.width, mouse.y / Screen.height), machine.Width, machine.Height,
                    flipTextureV: true, clampToEdges: true);
                SetMouseState(guest.x, guest.y, Input.GetMouseButton(0), Input.GetMouseButton(2), Input.GetMouseButton(1));
            }
            else if (mappedButtonChanged)
            {
                // The pointer stays where the guest last saw it; only the mapped buttons change.
                SetMouseState(_lastMouseX, _lastMouseY, false, false, false);
            }
        }

        /// <summary>
        /// Sends this pointer state to the guest in the frame being polled (outside a poll it is
        /// only remembered). Held mouse-button mappings are added to the buttons given.
        /// </summary>
        protected void SetMouseState(int x, int y, bool left, bool middle, bool right)
        {
            left |= IsMappedButtonHeld(QemuButtonKind.MouseLeft);
            middle |= IsMappedButtonHeld(QemuButtonKind.MouseMiddle);
            right |= IsMappedButtonHeld(QemuButtonKind.MouseRight);

            _lastMouseX = x;
            _lastMouseY = y;
            CurrentFrame?.SetMouse(x, y, left, middle, right);
        }

        private bool IsMappedButtonHeld(QemuButtonKind kind)
        {
            foreach (KeyMapping mapping in keyMappings)
            {
                if (mapping != null && mapping.kind == kind && Input.GetKey(mapping.hostKey))
                    return true;
            }

            return false;
        }
    }
}
