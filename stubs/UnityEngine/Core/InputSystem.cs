// Stand-in for the Input System package (Keyboard, Mouse, controls, InputAction), over the keyboard and mouse that StandIn sets: no Unity engine can run here.
using System;
using System.Collections.Generic;
using UnityEngine.InputSystem.Controls;

namespace UnityEngine.InputSystem
{
    public enum Key
    {
        None, Space, Enter, Tab, Backquote, Quote, Semicolon, Comma, Period, Slash, Backslash, LeftBracket, RightBracket, Minus, Equals,
        A, B, C, D, E, F, G, H, I, J, K, L, M, N, O, P, Q, R, S, T, U, V, W, X, Y, Z,
        Digit1, Digit2, Digit3, Digit4, Digit5, Digit6, Digit7, Digit8, Digit9, Digit0,
        LeftShift, RightShift, LeftAlt, RightAlt, LeftCtrl, RightCtrl,
        Escape, LeftArrow, RightArrow, UpArrow, DownArrow, Backspace, Delete,
        F1, F2, F3, F4, F5, F6, F7, F8, F9, F10, F11, F12,
    }

    public class Keyboard
    {
        static readonly Keyboard s_Current = new Keyboard();
        public static Keyboard current => s_Current;

        internal static KeyCode ToKeyCode(Key key)
        {
            if (key >= Key.Digit1 && key <= Key.Digit9) return KeyCode.Alpha1 + (key - Key.Digit1);
            switch (key)
            {
                case Key.Digit0: return KeyCode.Alpha0;
                case Key.Enter: return KeyCode.Return;
                case Key.LeftCtrl: return KeyCode.LeftControl;
                case Key.RightCtrl: return KeyCode.RightControl;
            }
            return Enum.TryParse(key.ToString(), out KeyCode code) ? code : KeyCode.None;
        }

        public KeyControl this[Key key] => new KeyControl(key);

        /// <summary>Finds a key by its name on the layout ("a", "space", "leftArrow", "1"); null when none has that name.</summary>
        public KeyControl FindKeyOnCurrentKeyboardLayout(string displayName)
        {
            if (string.IsNullOrEmpty(displayName)) return null;
            if (displayName.Length == 1 && char.IsDigit(displayName[0])) displayName = "Digit" + displayName;
            return Enum.TryParse(displayName, true, out Key key) && key != Key.None ? this[key] : null;
        }

        public KeyControl spaceKey => this[Key.Space];
        public KeyControl tabKey => this[Key.Tab];
        public KeyControl rKey => this[Key.R];
    }

    public class Mouse
    {
        static readonly Mouse s_Current = new Mouse();
        public static Mouse current => s_Current;
        public ButtonControl leftButton { get; } = new ButtonControl(KeyCode.Mouse0);
    }

    public class InputAction
    {
        static readonly List<InputAction> s_Enabled = new List<InputAction>();
        readonly KeyCode m_Key;
        bool m_Enabled;

        public event Action<CallbackContext> started;
        public event Action<CallbackContext> canceled;

        /// <summary>A keyboard binding path such as "&lt;Keyboard&gt;/t" names the key that drives the action.</summary>
        public InputAction(string name, string binding)
        {
            // Only the last segment of a keyboard path is read, as a key name. A mouse or gamepad
            // path, or a control name the Key enum lacks, leaves the action on KeyCode.None; the
            // Input System binds such paths.
            m_Key = Keyboard.current.FindKeyOnCurrentKeyboardLayout(binding.Substring(binding.LastIndexOf('/') + 1))?.code ?? KeyCode.None;
        }

        public void Enable() { if (!m_Enabled) { m_Enabled = true; s_Enabled.Add(this); } }
        public void Disable()
        {
            if (!m_Enabled) return;
            m_Enabled = false;
            s_Enabled.Remove(this);
            if (Input.GetKey(m_Key)) canceled?.Invoke(new CallbackContext());
        }

        internal static void UpdateAll()
        {
            foreach (var a in s_Enabled.ToArray())
            {
                // Only started and canceled fire here, on the frame the key goes down or up. The
                // Input System also raises performed and passes a context with value and phase,
                // which this empty CallbackContext lacks.
                if (Input.GetKeyDown(a.m_Key)) a.started?.Invoke(new CallbackContext());
                if (Input.GetKeyUp(a.m_Key)) a.canceled?.Invoke(new CallbackContext());
            }
        }
        internal static void ResetState() => s_Enabled.Clear();

        public struct CallbackContext
        {
        }
    }

    public class InputActionReference : ScriptableObject
    {
        public InputAction action { get; private set; }
        public static InputActionReference Create(InputAction action)
        {
            var reference = CreateInstance<InputActionReference>();
            reference.action = action;
            return reference;
        }
    }
}

namespace UnityEngine.InputSystem.Controls
{
    public class ButtonControl
    {
        internal readonly KeyCode code;
        internal ButtonControl(KeyCode code) => this.code = code;
        public bool isPressed => Input.GetKey(code);
        public bool wasPressedThisFrame => Input.GetKeyDown(code);
    }

    public class KeyControl : ButtonControl
    {
        internal KeyControl(Key key) : base(Keyboard.ToKeyCode(key)) { }
    }
}
