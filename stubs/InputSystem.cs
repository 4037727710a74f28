// Stand-in for Unity's Input System package (UnityEngine.InputSystem): the keyboard and the mouse
// as devices, fed by the same injected input as the legacy Input class (Engine.Frame).
using System;
using System.Collections.Generic;

namespace UnityEngine.InputSystem
{
    public enum Key
    {
        None, Space, Enter, Tab, Backquote, Quote, Semicolon, Comma, Period, Slash, Backslash, LeftBracket, RightBracket,
        Minus, Equals, A, B, C, D, E, F, G, H, I, J, K, L, M, N, O, P, Q, R, S, T, U, V, W, X, Y, Z,
        Digit1, Digit2, Digit3, Digit4, Digit5, Digit6, Digit7, Digit8, Digit9, Digit0,
        LeftShift, RightShift, LeftAlt, RightAlt, LeftCtrl, RightCtrl, Escape, LeftArrow, RightArrow, UpArrow, DownArrow,
        Backspace, PageDown, PageUp, Home, End, Insert, Delete, CapsLock, NumLock, ScrollLock, Pause, PrintScreen, ContextMenu,
        NumpadEnter, NumpadDivide, NumpadMultiply, NumpadPlus, NumpadMinus, NumpadPeriod, NumpadEquals,
        Numpad0, Numpad1, Numpad2, Numpad3, Numpad4, Numpad5, Numpad6, Numpad7, Numpad8, Numpad9,
        F1, F2, F3, F4, F5, F6, F7, F8, F9, F10, F11, F12
    }

    public sealed class KeyControl
    {
        private readonly Key _key;
        internal KeyControl(Key key) { _key = key; }
        public bool wasPressedThisFrame { get { foreach (var code in Input.Down) if (Keyboard.Physical(code) == _key) return true; return false; } }
    }

    public sealed class Keyboard
    {
        private static readonly Dictionary<KeyCode, Key> Renamed = new Dictionary<KeyCode, Key>
        {
            { KeyCode.Return, Key.Enter }, { KeyCode.KeypadEnter, Key.NumpadEnter }, { KeyCode.LeftControl, Key.LeftCtrl },
            { KeyCode.RightControl, Key.RightCtrl }, { KeyCode.BackQuote, Key.Backquote }, { KeyCode.Alpha0, Key.Digit0 },
            { KeyCode.Numlock, Key.NumLock }, { KeyCode.KeypadPeriod, Key.NumpadPeriod }, { KeyCode.KeypadDivide, Key.NumpadDivide },
            { KeyCode.KeypadMultiply, Key.NumpadMultiply }, { KeyCode.KeypadMinus, Key.NumpadMinus }, { KeyCode.KeypadPlus, Key.NumpadPlus },
            { KeyCode.KeypadEquals, Key.NumpadEquals }, { KeyCode.Print, Key.PrintScreen }, { KeyCode.Menu, Key.ContextMenu },
        };

        /// <summary>
        /// current is never null in this stub; in the Input System, Keyboard.current is null while
        /// no keyboard is present.
        /// </summary>
        public static Keyboard current { get; } = new Keyboard();

        public KeyControl this[Key key] => new KeyControl(key);

        /// <summary>The device key that a legacy key code stands for (None for mouse buttons).</summary>
        internal static Key Physical(KeyCode code)
        {
            if (Renamed.TryGetValue(code, out var key)) return key;
            if (code >= KeyCode.Alpha1 && code <= KeyCode.Alpha9) return Key.Digit1 + (code - KeyCode.Alpha1);
            if (code >= KeyCode.Keypad0 && code <= KeyCode.Keypad9) return Key.Numpad0 + (code - KeyCode.Keypad0);
            return Enum.TryParse(code.ToString(), out key) ? key : Key.None;
        }
    }

    public sealed class Vector2Control { public Vector2 ReadValue() { var p = Input.mousePosition; return new Vector2(p.x, p.y); } }

    public sealed class ButtonControl { public bool isPressed => Input.GetMouseButton(0); }

    public sealed class Mouse
    {
        /// <summary>
        /// Likewise never null here, unlike the Input System, where Mouse.current is null while no
        /// mouse is present.
        /// </summary>
        public static Mouse current { get; } = new Mouse();
        /// <summary>Bottom-left origin, as the Input System gives it.</summary>
        public Vector2Control position { get; } = new Vector2Control();
        public ButtonControl leftButton { get; } = new ButtonControl();
    }
}
