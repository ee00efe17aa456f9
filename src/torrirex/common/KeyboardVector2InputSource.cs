/*
 * Reads the keyboard as a 2D direction. Each enabled key set gives -1, 0 or 1 per axis, the sets
 * are summed, and each axis is clamped so that holding both sets never goes past full strength.
 */
using System;
using UnityEngine;
using UnityEngine.InputSystem;

namespace torrirex.common
{
    /// <summary>
    /// WASD and / or the arrow keys: right / D and up / W are positive. Each axis stays within -1
    /// to 1 when both key sets are held.
    /// </summary>
    [Serializable]
    public sealed class KeyboardVector2InputSource : Vector2InputSource
    {
        [SerializeField]
        private bool useWasd;

        [SerializeField]
        private bool useArrowKeys;

        public KeyboardVector2InputSource(bool useWasd, bool useArrowKeys)
        {
            this.useWasd = useWasd;
            this.useArrowKeys = useArrowKeys;
        }

        public override Vector2 Read(MonoBehaviour owner)
        {
            var keyboard = Keyboard.current;
            if (keyboard == null) return Vector2.zero;

            var value = Vector2.zero;
            if (useWasd)
            {
                value += new Vector2(Axis(keyboard, Key.D, Key.A), Axis(keyboard, Key.W, Key.S));
            }

            if (useArrowKeys)
            {
                value += new Vector2(Axis(keyboard, Key.RightArrow, Key.LeftArrow), Axis(keyboard, Key.UpArrow, Key.DownArrow));
            }

            // With both sets on, D and Right Arrow together make x = 2, which clamps to 1, while D
            // and Left Arrow cancel to 0.
            return new Vector2(Mathf.Clamp(value.x, -1f, 1f), Mathf.Clamp(value.y, -1f, 1f));
        }

        static float Axis(Keyboard keyboard, Key positive, Key negative)
        {
            // Opposite keys held together cancel to 0.
            return (keyboard[positive].isPressed ? 1f : 0f) - (keyboard[negative].isPressed ? 1f : 0f);
        }
    }
}
