/*
 * Reads one key press per frame and shows a timed on-screen banner. Pressed prefers the Input
 * System's current keyboard. It falls back to the legacy Input class only when no keyboard device
 * exists, and gives that fallback up for good after it throws once. KeyOf turns a KeyCode into an
 * Input System Key by renaming its enum name, and caches every answer, including misses. Notice is
 * a self-contained MonoBehaviour: Show creates its own hidden GameObject, OnGUI draws a clickable
 * box until the time runs out, and OnDestroy frees the background texture.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.InputSystem;

namespace ExtraShelves
{
    internal static class InputCompat
    {
        private static readonly Dictionary<KeyCode, Key> Map = new Dictionary<KeyCode, Key>();
        /// <summary>
        /// Set when legacy Input throws InvalidOperationException, which happens when the project
        /// has legacy input handling switched off. From then on the fallback returns false without
        /// trying again.
        /// </summary>
        private static bool _legacyBroken;

        internal static bool Pressed(KeyCode code)
        {
            // KeyCode.None means no key is bound, so it never counts as pressed.
            if (code == KeyCode.None)
            {
                return false;
            }

            Keyboard keyboard = Keyboard.current;
            if (keyboard != null)
            {
                Key key = KeyOf(code);
                // A KeyCode with no matching Key maps to Key.None and so never registers as
                // pressed.
                return key != Key.None && keyboard[key].wasPressedThisFrame;
            }

            if (_legacyBroken)
            {
                return false;
            }

            try
            {
                return Input.GetKeyDown(code);
            }
            catch (InvalidOperationException)
            {
                _legacyBroken = true;
                return false;
            }
        }

        private static Key KeyOf(KeyCode code)
        {
            Key cached;
            if (Map.TryGetValue(code, out cached))
            {
                return cached;
            }

            // KeyCode and Key spell some keys differently. A few are renamed one by one; the rest
            // go through prefix rules, e.g. Alpha3 becomes "Digit3" and Keypad7 becomes "Numpad7".
            string name = code.ToString();
            switch (code)
            {
                case KeyCode.Return:
                    name = "Enter";
                    break;
                case KeyCode.KeypadEnter:
                    name = "NumpadEnter";
                    break;
                case KeyCode.LeftControl:
                    name = "LeftCtrl";
                    break;
                case KeyCode.RightControl:
                    name = "RightCtrl";
                    break;
                case KeyCode.BackQuote:
                    name = "Backquote";
                    break;
                case KeyCode.Numlock:
                    name = "NumLock";
                    break;
                case KeyCode.Print:
                    name = "PrintScreen";
                    break;
                case KeyCode.Menu:
                    name = "ContextMenu";
                    break;
                default:
                    if (name.StartsWith("Alpha", StringComparison.Ordinal))
                    {
                        name = "Digit" + name.Substring(5);
                    }
                    else if (name.StartsWith("Keypad", StringComparison.Ordinal))
                    {
                        name = "Numpad" + name.Substring(6);
                    }
                    break;
            }

            Key key;
            // Enum.TryParse is case-sensitive here, which is why "BackQuote" must become
            // "Backquote". A name with no match, such as "Mouse0", ends up as Key.None.
            if (!Enum.TryParse(name, out key))
            {
                key = Key.None;
            }

            // Misses are cached as Key.None too, so each KeyCode is only converted once.
            Map[code] = key;
            return key;
        }
    }

    /// <summary>
    /// Every Show call makes a separate banner, and all banners are drawn at the same top position.
    /// </summary>
    internal sealed class Notice : MonoBehaviour
    {
        private string _text;
        private float _until;
        private GUIStyle _style;
        private Texture2D _bg;

        internal static void Show(string text, float seconds = 20f)
        {
            GameObject g = new GameObject("ESS Notice");
            g.hideFlags = HideFlags.HideAndDontSave;
            DontDestroyOnLoad(g);
            Notice n = g.AddComponent<Notice>();
            n._text = text;
            // Unscaled time keeps the display length the same when the game is paused or slowed.
            n._until = Time.unscaledTime + seconds;
        }

        private void OnGUI()
        {
            // Expiry is checked at the top of OnGUI, so the object removes itself on the first GUI
            // pass after the time runs out.
            if (Time.unscaledTime > _until)
            {
                Destroy(gameObject);
                return;
            }

            // Built lazily inside OnGUI because GUI.skin can only be read during a GUI call. The
            // 1×1 texture provides the box's dark, nearly opaque fill.
            if (_style == null)
            {
                _bg = new Texture2D(1, 1);
                _bg.hideFlags = HideFlags.HideAndDontSave;
                _bg.SetPixel(0, 0, new Color(0.08f, 0.04f, 0.02f, 0.92f));
                _bg.Apply();
                _style = new GUIStyle(GUI.skin.box)
                {
                    fontSize = 16,
                    fontStyle = FontStyle.Bold,
                    wordWrap = true,
                    alignment = TextAnchor.MiddleCenter,
                    padding = new RectOffset(18, 18, 12, 12)
                };
                _style.normal.background = _bg;
                _style.normal.textColor = new Color(1f, 0.78f, 0.35f);
            }

            // Width is capped at 760 with at least 20 px of margin on each side. A 1920-wide
            // screen gives 760 at x = 580; a 600-wide screen gives 560 at x = 20. The height
            // follows the wrapped text.
            float width = Mathf.Min(760f, Screen.width - 40f);
            GUIContent content = new GUIContent("EXTRA SHOP SHELVES\n" + _text + "\n(click to close)");
            float height = _style.CalcHeight(content, width);
            // The whole box is a button, so a click closes it before its time is up.
            if (GUI.Button(new Rect((Screen.width - width) * 0.5f, 24f, width, height), content, _style))
            {
                Destroy(gameObject);
            }
        }

        /// <summary>
        /// The texture belongs to no GameObject, so it has to be destroyed here or it would outlive
        /// the banner.
        /// </summary>
        private void OnDestroy()
        {
            if (_bg != null)
            {
                Destroy(_bg);
            }
        }
    }
}
