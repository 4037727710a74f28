// Stands in for Unity's immediate-mode GUI (IMGUI) in UnityEngine: GUI, GUILayout,
// GUILayoutUtility, GUIUtility, Event, GUIStyle, GUISkin, GUIContent, Texture2D and Font.
// Nothing is rendered, but the controls work: GUILayout runs in two passes as the engine does (a
// Layout event records the calls, the event after it gets the computed rects), mouse and keys are
// handled by the controls, and every text drawn in a Repaint is kept with its rect in screen pixels
// (GUIUtility.drawnTexts) so a console host can print "the screen". Text is measured with a fixed
// glyph size: a character is half the font size wide, a line is 1.3 font sizes high.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public enum EventType
    {
        MouseDown = 0, MouseUp = 1, MouseMove = 2, MouseDrag = 3, KeyDown = 4, KeyUp = 5, ScrollWheel = 6,
        Repaint = 7, Layout = 8, Ignore = 11, Used = 12
    }

    public enum FocusType { Keyboard = 1, Passive = 2 }

    public enum FontStyle { Normal, Bold, Italic, BoldAndItalic }

    public enum TextAnchor { UpperLeft, UpperCenter, UpperRight, MiddleLeft, MiddleCenter, MiddleRight, LowerLeft, LowerCenter, LowerRight }

    public enum TextClipping { Overflow, Clip }

    public enum TextureFormat { RGBA32 = 4, ARGB32 = 5 }

    public enum TextureWrapMode { Repeat, Clamp }

    public enum FilterMode { Point, Bilinear, Trilinear }

    // ---- textures and fonts ---------------------------------------------------------------

    public class Texture : Object
    {
        internal int W, H;
        public int width => W;
        public int height => H;
        public TextureWrapMode wrapMode { get; set; } = TextureWrapMode.Repeat;
        public FilterMode filterMode { get; set; } = FilterMode.Bilinear;
    }

    /// <summary>Keeps its pixels in memory; Apply has nothing to upload.</summary>
    public class Texture2D : Texture
    {
        private static Texture2D _white;
        private readonly Color[] _pixels;

        public Texture2D(int width, int height) : this(width, height, TextureFormat.RGBA32, true) { }

        public Texture2D(int width, int height, TextureFormat textureFormat, bool mipChain)
        {
            if (width <= 0 || height <= 0) throw new ArgumentException("Texture2D: width and height must be positive");
            W = width; H = height; format = textureFormat;
            _pixels = new Color[width * height];
            for (int i = 0; i < _pixels.Length; i++) _pixels[i] = Color.white;
        }

        public TextureFormat format { get; }

        public static Texture2D whiteTexture
        {
            get
            {
                // Made again if someone destroyed it.
                if (_white == null)
                {
                    _white = new Texture2D(1, 1) { name = "UnityWhite", hideFlags = HideFlags.HideAndDontSave };
                    _white.Apply();
                }
                return _white;
            }
        }

        // Coordinates outside the texture repeat or clamp by wrapMode, as sampling does.
        private int Index(int x, int y)
        {
            if (wrapMode == TextureWrapMode.Repeat) { x = (x % W + W) % W; y = (y % H + H) % H; }
            else { x = Mathf.Clamp(x, 0, W - 1); y = Mathf.Clamp(y, 0, H - 1); }
            return y * W + x;
        }

        public void SetPixel(int x, int y, Color color) { _pixels[Index(x, y)] = color; }

        public Color GetPixel(int x, int y) { return _pixels[Index(x, y)]; }

        public void SetPixels(Color[] colors)
        {
            if (colors == null) throw new ArgumentNullException(nameof(colors));
            if (colors.Length != _pixels.Length) throw new ArgumentException("SetPixels: the array must hold width x height colours");
            Array.Copy(colors, _pixels, colors.Length);
        }

        public Color[] GetPixels() { return (Color[])_pixels.Clone(); }

        public void Apply() { }
    }

    public class Font : Object
    {
        public Font() { }
        public Font(string name) { this.name = name; }
    }

    // ---- content, styles, skin ----------------------------------------------------------------

    public class GUIContent
    {
        private string _text = "";
        public static readonly GUIContent none = new GUIContent("");

        public GUIContent() { }
        public GUIContent(string text) { this.text = text; }

        public string text { get => _text; set => _text = value ?? ""; }
        public override string ToString() { return text; }
    }

    public sealed class GUIStyleState
    {
        public Texture2D background;
        public Color textColor = Color.black;
        internal GUIStyleState Copy() { return new GUIStyleState { background = background, textColor = textColor }; }
    }

    public sealed class GUIStyle
    {
        public string name = "";
        public Font font;
        public int fontSize;
        public FontStyle fontStyle;
        public TextAnchor alignment;
        public bool wordWrap;
        public bool richText = true;
        public TextClipping clipping;
        public RectOffset padding = new RectOffset(), margin = new RectOffset(), border = new RectOffset();
        public GUIStyleState normal = new GUIStyleState(), hover = new GUIStyleState(), active = new GUIStyleState(), focused = new GUIStyleState();
        public GUIStyleState onNormal = new GUIStyleState(), onHover = new GUIStyleState(), onActive = new GUIStyleState(), onFocused = new GUIStyleState();
        public float fixedWidth, fixedHeight;
        public bool stretchWidth = true, stretchHeight;

        public static GUIStyle none { get; } = new GUIStyle { name = "none" };

        public GUIStyle() { }

        public GUIStyle(GUIStyle other)
        {
            if (other == null) return;
            name = other.name; font = other.font; fontSize = other.fontSize; fontStyle = other.fontStyle;
            alignment = other.alignment; wordWrap = other.wordWrap; richText = other.richText; clipping = other.clipping;
            padding = Copy(other.padding); margin = Copy(other.margin); border = Copy(other.border);
            normal = other.normal.Copy(); hover = other.hover.Copy(); active = other.active.Copy(); focused = other.focused.Copy();
            onNormal = other.onNormal.Copy(); onHover = other.onHover.Copy(); onActive = other.onActive.Copy(); onFocused = other.onFocused.Copy();
            fixedWidth = other.fixedWidth; fixedHeight = other.fixedHeight;
            stretchWidth = other.stretchWidth; stretchHeight = other.stretchHeight;
        }

        private static RectOffset Copy(RectOffset o) { return new RectOffset(o.left, o.right, o.top, o.bottom); }

        // Fixed glyph metrics: font size 0 means the default size 13.
        private int Size => fontSize > 0 ? fontSize : 13;
        internal float GlyphWidth => Size * 0.5f;
        internal float LineHeight => (float)Math.Round(Size * 1.3, MidpointRounding.AwayFromZero);

        public Vector2 CalcSize(GUIContent content)
        {
            string[] lines = (content?.text ?? "").Split('\n');
            int widest = 0;
            foreach (var l in lines) widest = Math.Max(widest, l.Length);
            return new Vector2(fixedWidth > 0f ? fixedWidth : widest * GlyphWidth + padding.horizontal,
                fixedHeight > 0f ? fixedHeight : lines.Length * LineHeight + padding.vertical);
        }

        public float CalcHeight(GUIContent content, float width)
        {
            if (fixedHeight > 0f) return fixedHeight;
            string text = content?.text ?? "";
            int lines = wordWrap ? WrappedLines(text, width - padding.horizontal) : text.Split('\n').Length;
            return lines * LineHeight + padding.vertical;
        }

        /// <summary>Lines of the text wrapped into the width: breaks at spaces and '\n'; a word
        /// longer than a line is cut.</summary>
        private int WrappedLines(string text, float width)
        {
            int perLine = Math.Max(1, (int)Math.Floor(width / GlyphWidth + 1e-4));
            int lines = 0;
            foreach (var paragraph in text.Split('\n'))
            {
                lines++;
                int used = 0;
                foreach (var word in paragraph.Split(' '))
                {
                    if (used > 0 && used + 1 + word.Length <= perLine) { used += 1 + word.Length; continue; }
                    if (used > 0) lines++;
                    int spill = word.Length > 0 ? (word.Length - 1) / perLine : 0;
                    lines += spill;
                    used = word.Length - spill * perLine;
                }
            }
            return lines;
        }

        /// <summary>The narrowest a wrapped text gets in a layout: its longest word on a line.</summary>
        internal float MinWrapWidth(string text)
        {
            int longest = 0;
            foreach (var word in (text ?? "").Split(' ', '\n')) longest = Math.Max(longest, word.Length);
            return longest * GlyphWidth + padding.horizontal;
        }

        /// <summary>Paints the style in a Repaint: only the text is kept (GUIUtility.drawnTexts).</summary>
        public void Draw(Rect position, GUIContent content, bool isHover, bool isActive, bool on, bool hasKeyboardFocus)
        {
            var ev = Event.current;
            if (ev == null || ev.type != EventType.Repaint) return;
            var state = hasKeyboardFocus ? (on ? onFocused : focused) : isActive ? (on ? onActive : active)
                : isHover ? (on ? onHover : hover) : (on ? onNormal : normal);
            GUIUtility.RecordText(content?.text, position, state.textColor.a * GUI.color.a);
        }

        public override string ToString() { return "GUIStyle '" + name + "'"; }
    }

    public sealed class GUISkin : Object
    {
        public Font font;
        public GUIStyle box, label, button, textField, window, scrollView;
        public GUIStyle horizontalScrollbar, horizontalScrollbarThumb, verticalScrollbar, verticalScrollbarThumb;

        internal static GUISkin CreateDefault()
        {
            var ink = new Color(0.9f, 0.9f, 0.9f);
            GUIStyle S(string name, RectOffset margin, RectOffset padding, TextAnchor anchor, bool wrap)
            {
                var s = new GUIStyle { name = name, margin = margin, padding = padding, alignment = anchor, wordWrap = wrap };
                foreach (var st in new[] { s.normal, s.hover, s.active, s.focused, s.onNormal, s.onHover, s.onActive, s.onFocused }) st.textColor = ink;
                return s;
            }
            RectOffset R(int l, int r, int t, int b) => new RectOffset(l, r, t, b);
            var skin = new GUISkin
            {
                name = "DefaultSkin",
                box = S("box", R(4, 4, 4, 4), R(4, 4, 4, 4), TextAnchor.UpperCenter, false),
                label = S("label", R(4, 4, 2, 2), R(2, 2, 1, 2), TextAnchor.UpperLeft, true),
                button = S("button", R(4, 4, 3, 3), R(6, 6, 3, 3), TextAnchor.MiddleCenter, false),
                textField = S("textfield", R(4, 4, 2, 2), R(3, 3, 3, 3), TextAnchor.UpperLeft, false),
                window = S("window", R(0, 0, 0, 0), R(8, 8, 20, 8), TextAnchor.UpperCenter, false),
                scrollView = S("scrollview", R(0, 0, 0, 0), R(0, 0, 0, 0), TextAnchor.UpperLeft, false),
                horizontalScrollbar = S("horizontalscrollbar", R(0, 0, 0, 0), R(0, 0, 0, 0), TextAnchor.MiddleLeft, false),
                horizontalScrollbarThumb = S("horizontalscrollbarthumb", R(0, 0, 0, 0), R(0, 0, 0, 0), TextAnchor.MiddleLeft, false),
                verticalScrollbar = S("verticalscrollbar", R(0, 0, 0, 0), R(0, 0, 0, 0), TextAnchor.UpperLeft, false),
                verticalScrollbarThumb = S("verticalscrollbarthumb", R(0, 0, 0, 0), R(0, 0, 0, 0), TextAnchor.UpperLeft, false),
            };
            skin.textField.clipping = TextClipping.Clip;
            skin.window.border = R(8, 8, 18, 8);
            skin.horizontalScrollbar.fixedHeight = skin.horizontalScrollbarThumb.fixedHeight = 15f;
            skin.verticalScrollbar.fixedWidth = skin.verticalScrollbarThumb.fixedWidth = 15f;
            skin.verticalScrollbar.stretchWidth = skin.verticalScrollbarThumb.stretchWidth = false;
            skin.verticalScrollbar.stretchHeight = true;
            return skin;
        }
    }

    // ---- events ----------------------------------------------------------------------------------

    /// <summary>A GUI event. Hosts make them with screen-pixel mouse positions (top-left origin);
    /// while OnGUI runs, mousePosition of Event.current is in the current GUI coordinates.</summary>
    public sealed class Event
    {
        private EventType _type = EventType.Ignore;
        internal Vector2 ScreenPos;
        private bool _clipped;   // a mouse event shown as Ignore because the pointer is outside the clip

        public Event() { rawType = EventType.Ignore; }

        public Event(Event other)
        {
            _type = other._type; rawType = other.rawType; ScreenPos = other.ScreenPos;
            button = other.button; keyCode = other.keyCode; character = other.character;
        }

        public static Event current { get; internal set; }

        /// <summary>Setting a real type also sets rawType; Use and Ignore leave rawType alone.</summary>
        public EventType type
        {
            get => _type;
            set { _type = value; if (value != EventType.Used && value != EventType.Ignore) rawType = value; }
        }

        public EventType rawType { get; private set; }
        public int button { get; set; }
        public KeyCode keyCode { get; set; }
        public char character { get; set; }

        /// <summary>Inside OnGUI (for Event.current): through the inverse GUI.matrix, less the
        /// offsets of the windows, areas and scroll views around the caller. Elsewhere: screen pixels.</summary>
        public Vector2 mousePosition
        {
            get => ReferenceEquals(this, current) ? GUIUtility.ScreenToGUIPoint(ScreenPos) : ScreenPos;
            set => ScreenPos = ReferenceEquals(this, current) ? GUIUtility.GUIToScreenPoint(value) : value;
        }

        public bool isMouse => IsMouse(_type) && _type != EventType.ScrollWheel;
        public bool isKey => _type == EventType.KeyDown || _type == EventType.KeyUp;

        // Pointer events, the wheel included: the ones the hot control and the clip filter.
        private static bool IsMouse(EventType t)
        {
            return t == EventType.MouseDown || t == EventType.MouseUp || t == EventType.MouseMove || t == EventType.MouseDrag || t == EventType.ScrollWheel;
        }
        /// <summary>Marks the event as handled: its type becomes Used. Layout and Repaint can't be used.</summary>
        public void Use()
        {
            if (_type != EventType.Layout && _type != EventType.Repaint) _type = EventType.Used;
        }

        /// <summary>The type as one control should see it: mouse events go only to the hot control
        /// while there is one (also when the pointer is outside the clip), and a disabled GUI gets no
        /// mouse or key events.</summary>
        public EventType GetTypeForControl(int controlID)
        {
            var t = _type;
            if (!GUI.enabled && (IsMouse(t) || isKey)) return EventType.Ignore;
            if (IsMouse(t) && GUIUtility.hotControl != 0 && GUIUtility.hotControl != controlID) return EventType.Ignore;
            return t;
        }

        /// <summary>A press outside the visible part of the current clip (window, area, scroll view)
        /// reads as Ignore there, so hidden controls can't be pressed; drags and releases still come
        /// through, as a press that began inside follows the pointer out. rawType keeps the real type.</summary>
        internal void ApplyClip(bool visible)
        {
            if (!visible && _type == EventType.MouseDown) { _type = EventType.Ignore; _clipped = true; }
            else if (visible && _clipped && _type == EventType.Ignore) { _type = rawType; _clipped = false; }
        }

        public override string ToString()
        {
            return "Event:" + _type + (isMouse ? " " + ScreenPos + " button " + button : "")
                + (keyCode != KeyCode.None ? " " + keyCode : "") + (character != 0 ? " '" + character + "'" : "");
        }
    }

    // ---- GUIUtility: the frame's passes, control ids, clips, the drawn-text record ------------------

    /// <summary>One text drawn in the last Repaint, with its rect in screen pixels, clipped to what
    /// is visible.</summary>
    public sealed class DrawnText
    {
        public string text;
        public Rect rect;
        public override string ToString() { return rect + " " + text; }
    }

    public static class GUIUtility
    {
        public static int hotControl { get; set; }
        public static int keyboardControl { get; set; }

        /// <summary>The texts of the last complete Repaint (all behaviours), in drawing order.</summary>
        public static List<DrawnText> drawnTexts = new List<DrawnText>();

        // Each behaviour gets its own block of control ids, so ids of two behaviours never collide.
        private const int IdsPerBehaviour = 100000;
        private static readonly Dictionary<MonoBehaviour, int> IdBases = new Dictionary<MonoBehaviour, int>();
        private static int _idBase, _lastId;
        private static string _nextName;
        private static readonly Dictionary<string, int> Names = new Dictionary<string, int>();
        private static Vector2 _mouse = new Vector2(-1f, -1f);
        private static List<DrawnText> _recording;

        /// <summary>A clip: the offset from the GUI's origin (before GUI.matrix) to the local origin
        /// inside it, and the visible part in screen pixels.</summary>
        private struct Clip { public Vector2 Offset; public Rect Visible; }
        private static readonly List<Clip> Clips = new List<Clip>();

        static GUIUtility() { ResetPass(null); }

        /// <summary>Runs IMGUI for one frame: each input event in order and then one Repaint. Every
        /// behaviour gets a Layout pass and then the event; an event used by one behaviour reaches
        /// the later ones as Used.</summary>
        internal static void RunOnGUI(List<MonoBehaviour> behaviours, IList<Event> input)
        {
            foreach (var original in input ?? new List<Event>())
            {
                if (original == null) continue;
                var t = original.type;
                if (t == EventType.Layout || t == EventType.Repaint || t == EventType.Used || t == EventType.Ignore) continue;
                if (original.isMouse) _mouse = original.ScreenPos;
                bool used = false;
                foreach (var b in behaviours)
                {
                    if (b == null || !b.isActiveAndEnabled) continue;
                    var e = new Event(original);
                    // Key events happen where the pointer is.
                    if (!e.isMouse) e.ScreenPos = _mouse;
                    if (used) e.type = EventType.Used;
                    Dispatch(b, e);
                    used |= e.type == EventType.Used;
                }
                // A release ends every press, also one whose control was not drawn to see it.
                if (t == EventType.MouseUp) hotControl = 0;
            }
            _recording = new List<DrawnText>();
            foreach (var b in behaviours)
                if (b != null && b.isActiveAndEnabled) Dispatch(b, new Event { type = EventType.Repaint, ScreenPos = _mouse });
            drawnTexts = _recording;
            _recording = null;
        }

        private static void Dispatch(MonoBehaviour b, Event e)
        {
            Pass(b, new Event { type = EventType.Layout, ScreenPos = e.ScreenPos });
            Pass(b, e);
        }

        private static void Pass(MonoBehaviour b, Event e)
        {
            if (!IdBases.TryGetValue(b, out _idBase)) IdBases[b] = _idBase = (IdBases.Count + 1) * IdsPerBehaviour;
            ResetPass(e);
            try
            {
                Engine.Send(b, "OnGUI");
                try { GUI.RunWindows(); }
                catch (Exception x) { Console.WriteLine("[Error  : Unity] OnGUI: " + x); }
                if (e.type == EventType.Layout) GUILayoutUtility.EndLayoutPass();
            }
            finally { ResetPass(null); }
        }

        /// <summary>Fresh state for an OnGUI call: identity matrix, white colour, enabled, the
        /// screen as the only clip, control ids counted from the start.</summary>
        private static void ResetPass(Event e)
        {
            Event.current = e;
            GUI.ResetPass();
            _lastId = 0;
            _nextName = null;
            Names.Clear();
            Clips.Clear();
            Clips.Add(new Clip { Offset = Vector2.zero, Visible = new Rect(0f, 0f, Screen.width, Screen.height) });
            if (e != null) GUILayoutUtility.BeginPass(e.type == EventType.Layout);
        }

        internal static Event Require(string what)
        {
            return Event.current ?? throw new ArgumentException("You can only call GUI functions from inside OnGUI (" + what + ").");
        }

        /// <summary>Ids count up in call order, so the Layout pass and the event after it hand out
        /// the same ids to the same controls.</summary>
        public static int GetControlID(FocusType focus)
        {
            int id = _idBase + ++_lastId;
            if (_nextName != null) { Names[_nextName] = id; _nextName = null; }
            return id;
        }

        internal static void NameNextControl(string name) { _nextName = name; }

        internal static void FocusNamed(string name)
        {
            keyboardControl = name != null && Names.TryGetValue(name, out int id) ? id : 0;
        }

        internal static string FocusedName()
        {
            if (keyboardControl != 0)
                foreach (var kv in Names) if (kv.Value == keyboardControl) return kv.Key;
            return "";
        }

        // ---- coordinates: screen = GUI.matrix · (clip offset + local) ----
        private static Clip Top => Clips[Clips.Count - 1];
        internal static Vector2 Offset => Top.Offset;
        internal static int ClipDepth => Clips.Count;

        internal static Vector2 ScreenToGUIPoint(Vector2 screen) { return (Vector2)GUI.matrix.inverse.MultiplyPoint(screen) - Top.Offset; }

        internal static Vector2 GUIToScreenPoint(Vector2 local) { return GUI.matrix.MultiplyPoint(local + Top.Offset); }

        internal static Rect GUIToScreenRect(Rect r)
        {
            Vector2 a = GUIToScreenPoint(r.position), b = GUIToScreenPoint(new Vector2(r.xMax, r.yMax));
            return new Rect(Math.Min(a.x, b.x), Math.Min(a.y, b.y), Math.Abs(b.x - a.x), Math.Abs(b.y - a.y));
        }

        private static Rect Intersect(Rect a, Rect b)
        {
            float x0 = Math.Max(a.x, b.x), y0 = Math.Max(a.y, b.y);
            return new Rect(x0, y0, Math.Max(0f, Math.Min(a.xMax, b.xMax) - x0), Math.Max(0f, Math.Min(a.yMax, b.yMax) - y0));
        }

        /// <summary>Starts a clip at a rect in the current coordinates; its content is shifted by -scroll.</summary>
        internal static void PushClip(Rect r, Vector2 scroll)
        {
            var top = Top;
            Clips.Add(new Clip { Offset = top.Offset + r.position - scroll, Visible = Intersect(top.Visible, GUIToScreenRect(r)) });
            Event.current?.ApplyClip(MouseVisible(Event.current));
        }

        internal static void PopClip() { PopClipTo(Clips.Count - 1); }

        internal static void PopClipTo(int depth)
        {
            while (Clips.Count > Math.Max(1, depth)) Clips.RemoveAt(Clips.Count - 1);
            Event.current?.ApplyClip(MouseVisible(Event.current));
        }

        /// <summary>Whether the event's pointer is in the visible part of the current clip (always
        /// true outside every clip, as the top level has none).</summary>
        internal static bool MouseVisible(Event e) { return Clips.Count == 1 || Top.Visible.Contains(e.ScreenPos); }

        /// <summary>Keeps a text drawn in a Repaint, in screen pixels, clipped to what is visible.
        /// Invisible text (alpha 0) and text outside the clip are left out.</summary>
        internal static void RecordText(string text, Rect r, float alpha)
        {
            if (_recording == null || string.IsNullOrEmpty(text) || alpha <= 0f) return;
            var s = Intersect(GUIToScreenRect(r), Top.Visible);
            if (s.width <= 0f || s.height <= 0f) return;
            // The same text drawn again a pixel or so away (a thicker look) is listed once.
            if (_recording.Count > 0)
            {
                var last = _recording[_recording.Count - 1];
                if (last.text == text && Math.Abs(last.rect.x - s.x) < 2f && Math.Abs(last.rect.y - s.y) < 2f) return;
            }
            _recording.Add(new DrawnText { text = text, rect = s });
        }
    }

    // ---- GUI: fixed-rect controls and windows ---------------------------------------------------

    public static class GUI
    {
        private static readonly GUISkin DefaultSkin = GUISkin.CreateDefault();
        private static GUISkin _skin;

        public static GUISkin skin { get => _skin ?? DefaultSkin; set => _skin = value; }
        public static Color color { get; set; } = Color.white;
        public static bool enabled { get; set; } = true;
        public static Matrix4x4 matrix { get; set; } = Matrix4x4.identity;

        public delegate void WindowFunction(int id);

        private sealed class WindowState
        {
            public int Id; public Rect Rect; public WindowFunction Func; public GUIContent Title; public GUIStyle Style;
            public Matrix4x4 Matrix; public Color Color; public bool Enabled;
        }
        private static readonly List<WindowState> Windows = new List<WindowState>();
        /// <summary>Where DragWindow moved a window; its next GUI.Window call returns it.</summary>
        private static readonly Dictionary<int, Rect> Moved = new Dictionary<int, Rect>();
        private static WindowState _window;
        private static Vector2 _dragMouse, _dragStart;

        internal static void ResetPass()
        {
            _skin = null; color = Color.white; enabled = true; matrix = Matrix4x4.identity;
            Windows.Clear();
        }

        private static bool Hit(Rect r, Event ev) { return r.Contains(ev.mousePosition) && GUIUtility.MouseVisible(ev); }

        private static bool Hover(Rect r, int id, Event ev)
        {
            return enabled && (GUIUtility.hotControl == 0 || GUIUtility.hotControl == id) && Hit(r, ev);
        }

        public static void Label(Rect position, string text, GUIStyle style) { Label(position, new GUIContent(text), style); }

        public static void Label(Rect position, GUIContent content, GUIStyle style)
        {
            var ev = GUIUtility.Require("GUI.Label");
            if (ev.type == EventType.Repaint) style.Draw(position, content, Hit(position, ev), false, false, false);
        }

        public static bool Button(Rect position, string text, GUIStyle style) { return Button(position, new GUIContent(text), style); }

        /// <summary>Pressed inside, released while still held: true when the release is inside.</summary>
        public static bool Button(Rect position, GUIContent content, GUIStyle style)
        {
            var ev = GUIUtility.Require("GUI.Button");
            int id = GUIUtility.GetControlID(FocusType.Passive);
            switch (ev.GetTypeForControl(id))
            {
                case EventType.MouseDown:
                    if (Hit(position, ev)) { GUIUtility.hotControl = id; ev.Use(); }
                    break;
                case EventType.MouseDrag:
                    if (GUIUtility.hotControl == id) ev.Use();
                    break;
                case EventType.MouseUp:
                    if (GUIUtility.hotControl == id)
                    {
                        GUIUtility.hotControl = 0;
                        ev.Use();
                        return Hit(position, ev);
                    }
                    break;
                case EventType.Repaint:
                    style.Draw(position, content, Hover(position, id, ev), GUIUtility.hotControl == id, false, false);
                    break;
            }
            return false;
        }

        /// <summary>Nothing is painted; a null texture is ignored.</summary>
        public static void DrawTexture(Rect position, Texture image) { GUIUtility.Require("GUI.DrawTexture"); }

        /// <summary>A one-line text field: a click focuses it, then typed characters are added (up to
        /// maxLength, unlimited when negative) and Backspace removes the last one. Return and Escape
        /// are left to the caller.</summary>
        public static string TextField(Rect position, string text, int maxLength, GUIStyle style)
        {
            var ev = GUIUtility.Require("GUI.TextField");
            int id = GUIUtility.GetControlID(FocusType.Keyboard);
            text = text ?? "";
            switch (ev.GetTypeForControl(id))
            {
                case EventType.MouseDown:
                    if (Hit(position, ev)) { GUIUtility.keyboardControl = id; ev.Use(); }
                    break;
                case EventType.KeyDown:
                    if (GUIUtility.keyboardControl != id) break;
                    if (ev.keyCode == KeyCode.Backspace || ev.character == '\b')
                    {
                        if (text.Length > 0) text = text.Substring(0, text.Length - 1);
                        ev.Use();
                    }
                    else if (ev.character != 0 && !char.IsControl(ev.character))
                    {
                        if (maxLength < 0 || text.Length < maxLength) text += ev.character;
                        ev.Use();
                    }
                    break;
                case EventType.Repaint:
                    style.Draw(position, new GUIContent(text), Hover(position, id, ev), false, false, GUIUtility.keyboardControl == id);
                    break;
            }
            return text;
        }

        public static void SetNextControlName(string name) { GUIUtility.NameNextControl(name); }

        public static string GetNameOfFocusedControl() { return GUIUtility.FocusedName(); }

        /// <summary>Gives keyboard focus to the named control drawn in this pass (none if unknown).</summary>
        public static void FocusControl(string name) { GUIUtility.FocusNamed(name); }

        /// <summary>Queues the window; as in the engine, its function runs after the OnGUI that
        /// asked for it (RunWindows). Returns the rect, or where DragWindow moved it meanwhile.</summary>
        public static Rect Window(int id, Rect clientRect, WindowFunction func, GUIContent title, GUIStyle style)
        {
            GUIUtility.Require("GUI.Window");
            if (Moved.TryGetValue(id, out var moved)) { clientRect = moved; Moved.Remove(id); }
            Windows.Add(new WindowState { Id = id, Rect = clientRect, Func = func, Title = title, Style = style ?? skin.window, Matrix = matrix, Color = color, Enabled = enabled });
            return clientRect;
        }

        /// <summary>Draws each queued window's style, then runs its function inside a clip at its
        /// rect (local 0,0 is its top-left), as the layout root for GUILayout calls in it.</summary>
        internal static void RunWindows()
        {
            foreach (var w in Windows.ToArray())
            {
                _window = w;
                matrix = w.Matrix; color = w.Color; enabled = w.Enabled;
                if (Event.current.type == EventType.Repaint) w.Style.Draw(w.Rect, w.Title, false, false, false, false);
                int depth = GUIUtility.ClipDepth;
                GUIUtility.PushClip(w.Rect, Vector2.zero);
                GUILayoutUtility.BeginRoot(w.Rect.width, w.Rect.height, w.Style);
                w.Func?.Invoke(w.Id);
                GUILayoutUtility.EndRoot("GUI.Window");
                GUIUtility.PopClipTo(depth);
            }
            Windows.Clear();
            _window = null;
        }

        /// <summary>A press inside r (window coordinates) grabs the window; drags move it by the
        /// pointer's travel measured outside the window, so a scaled GUI.matrix is accounted for.</summary>
        public static void DragWindow(Rect position)
        {
            var ev = GUIUtility.Require("GUI.DragWindow");
            var w = _window ?? throw new ArgumentException("GUI.DragWindow can only be called inside a window function.");
            int id = GUIUtility.GetControlID(FocusType.Passive);
            Vector2 outside = matrix.inverse.MultiplyPoint(ev.ScreenPos);
            switch (ev.GetTypeForControl(id))
            {
                case EventType.MouseDown:
                    if (Hit(position, ev))
                    {
                        GUIUtility.hotControl = id;
                        _dragMouse = outside;
                        _dragStart = w.Rect.position;
                        ev.Use();
                    }
                    break;
                case EventType.MouseDrag:
                    if (GUIUtility.hotControl == id)
                    {
                        Moved[w.Id] = new Rect(_dragStart.x + outside.x - _dragMouse.x, _dragStart.y + outside.y - _dragMouse.y, w.Rect.width, w.Rect.height);
                        ev.Use();
                    }
                    break;
                case EventType.MouseUp:
                    if (GUIUtility.hotControl == id) { GUIUtility.hotControl = 0; ev.Use(); }
                    break;
            }
        }
    }

    // ---- GUILayout -----------------------------------------------------------------------------

    public sealed class GUILayoutOption
    {
        internal enum Kind { Width, Height, ExpandWidth }
        internal readonly Kind kind;
        internal readonly float value;
        internal GUILayoutOption(Kind kind, float value) { this.kind = kind; this.value = value; }
    }

    public static class GUILayout
    {
        public static GUILayoutOption Width(float width) { return new GUILayoutOption(GUILayoutOption.Kind.Width, width); }
        public static GUILayoutOption Height(float height) { return new GUILayoutOption(GUILayoutOption.Kind.Height, height); }
        public static GUILayoutOption ExpandWidth(bool expand) { return new GUILayoutOption(GUILayoutOption.Kind.ExpandWidth, expand ? 1f : 0f); }

        /// <summary>A fixed rect in the current coordinates: a clip, and a new vertical layout root.</summary>
        public static void BeginArea(Rect screenRect)
        {
            GUIUtility.Require("GUILayout.BeginArea");
            GUIUtility.PushClip(screenRect, Vector2.zero);
            GUILayoutUtility.BeginRoot(screenRect.width, screenRect.height, GUIStyle.none);
        }

        public static void EndArea()
        {
            int depth = GUILayoutUtility.EndRoot("GUILayout.EndArea");
            GUIUtility.PopClipTo(depth - 1);
        }

        public static void BeginVertical(params GUILayoutOption[] options) { GUILayoutUtility.BeginGroup(true, GUIStyle.none, options); }
        public static void BeginVertical(GUIStyle style, params GUILayoutOption[] options) { GUILayoutUtility.BeginGroup(true, style, options); }
        public static void EndVertical() { GUILayoutUtility.EndGroup("GUILayout.EndVertical"); }
        public static void BeginHorizontal(params GUILayoutOption[] options) { GUILayoutUtility.BeginGroup(false, GUIStyle.none, options); }
        public static void EndHorizontal() { GUILayoutUtility.EndGroup("GUILayout.EndHorizontal"); }

        /// <summary>Height in a vertical group, width in a horizontal one.</summary>
        public static void Space(float pixels) { GUILayoutUtility.AddSpace(pixels, false); }

        /// <summary>Takes the free room of its group.</summary>
        public static void FlexibleSpace() { GUILayoutUtility.AddSpace(0f, true); }

        public static void Label(string text, GUIStyle style, params GUILayoutOption[] options)
        {
            var content = new GUIContent(text);
            GUI.Label(GUILayoutUtility.GetRect(content, style, options), content, style);
        }

        public static Vector2 BeginScrollView(Vector2 scrollPosition)
        {
            return BeginScrollView(scrollPosition, GUI.skin.horizontalScrollbar, GUI.skin.verticalScrollbar);
        }

        /// <summary>Takes the free room of its group and shows its content (a vertical group) through
        /// it, shifted by the scroll. A vertical bar shows when the content is taller than the view,
        /// unless its style is GUIStyle.none; no bar is drawn for a horizontal scroll.</summary>
        public static Vector2 BeginScrollView(Vector2 scrollPosition, GUIStyle horizontalScrollbar, GUIStyle verticalScrollbar)
        {
            return GUILayoutUtility.BeginScroll(scrollPosition, verticalScrollbar);
        }

        public static void EndScrollView() { GUILayoutUtility.EndScroll(); }
    }

    public static class GUILayoutUtility
    {
        private static readonly Rect Dummy = new Rect(0f, 0f, 1f, 1f);
        private static List<LayoutGroup> _roots = new List<LayoutGroup> { LayoutGroup.Root(Screen.width, Screen.height, null) };
        private static int _nextRoot;
        private static readonly List<LayoutGroup> Open = new List<LayoutGroup>();
        private static Rect _last = Dummy;
        private static float _thumbGrab;

        private static LayoutGroup Current => Open[Open.Count - 1];

        // What a GUILayout call does now: record an entry (Layout), nothing (Used: the event is
        // handled, calls get dummy rects as the layout may already differ), or take its rect.
        private enum Mode { Record, Skip, Replay }

        private static Mode Now(string what)
        {
            var t = GUIUtility.Require(what).type;
            return t == EventType.Layout ? Mode.Record : t == EventType.Used ? Mode.Skip : Mode.Replay;
        }

        /// <summary>A Layout pass records a new tree, whose first root is the whole screen; other
        /// passes walk the tree of the Layout pass just before.</summary>
        internal static void BeginPass(bool layout)
        {
            Open.Clear();
            _last = Dummy;
            if (layout) _roots = new List<LayoutGroup> { LayoutGroup.Root(Screen.width, Screen.height, null) };
            _roots[0].cursor = 0;
            _nextRoot = 1;
            Open.Add(_roots[0]);
        }

        internal static void EndLayoutPass() { _roots[0].LayoutAsRoot(); }

        private static T Next<T>(string what) where T : LayoutEntry
        {
            var g = Current;
            if (g.cursor >= g.items.Count)
                throw new ArgumentException("GUILayout: " + what + " asks for entry " + g.cursor + " of a group with only " + g.items.Count
                    + " in " + Event.current.type + ": the GUILayout calls differ from the Layout event's.");
            var e = g.items[g.cursor++];
            if (e.GetType() != typeof(T)) throw new ArgumentException("GUILayout: mismatched layout entry at " + what + " in " + Event.current.type + ".");
            return (T)e;
        }

        private static Rect Take(LayoutEntry recorded, Mode mode, string what)
        {
            if (mode == Mode.Record) { Current.items.Add(recorded); return Dummy; }
            return mode == Mode.Skip ? Dummy : _last = Next<LayoutEntry>(what).rect;
        }

        public static Rect GetRect(float width, float height, params GUILayoutOption[] options)
        {
            var mode = Now("GUILayoutUtility.GetRect");
            LayoutEntry e = null;
            if (mode == Mode.Record)
            {
                e = new LayoutEntry { minW = width, prefW = width, prefH = height };
                e.Apply(options);
            }
            return Take(e, mode, "GetRect");
        }

        /// <summary>Sized by style.CalcSize; a word-wrapped style stretches and takes its height
        /// from CalcHeight at the width it gets.</summary>
        public static Rect GetRect(GUIContent content, GUIStyle style, params GUILayoutOption[] options)
        {
            var mode = Now("GUILayoutUtility.GetRect");
            LayoutEntry e = null;
            if (mode == Mode.Record)
            {
                var text = new GUIContent(content?.text);
                var size = style.CalcSize(text);
                e = new LayoutEntry
                {
                    style = style, content = text, margin = style.margin,
                    prefW = size.x, minW = style.wordWrap ? Math.Min(size.x, style.MinWrapWidth(text.text)) : size.x, prefH = size.y,
                    stretchW = style.stretchWidth || style.wordWrap, stretchH = style.stretchHeight,
                };
                if (style.fixedWidth > 0f) { e.fixedW = style.fixedWidth; e.stretchW = false; }
                if (style.fixedHeight > 0f) { e.fixedH = style.fixedHeight; e.stretchH = false; }
                e.Apply(options);
            }
            return Take(e, mode, "GetRect");
        }

        /// <summary>The rect of the last entry, or of the group, area or scroll view just ended.
        /// In the Layout event it is a dummy.</summary>
        public static Rect GetLastRect()
        {
            GUIUtility.Require("GUILayoutUtility.GetLastRect");
            return _last;
        }

        internal static void AddSpace(float pixels, bool flexible)
        {
            var mode = Now(flexible ? "GUILayout.FlexibleSpace" : "GUILayout.Space");
            LayoutEntry e = null;
            if (mode == Mode.Record)
            {
                bool v = Current.vertical;
                e = new LayoutEntry { flexible = flexible, stretchW = flexible && !v, stretchH = flexible && v };
                if (v) e.prefH = pixels; else e.minW = e.prefW = pixels;
            }
            Take(e, mode, "Space");
        }

        internal static void BeginGroup(bool vertical, GUIStyle style, GUILayoutOption[] options)
        {
            var mode = Now(vertical ? "GUILayout.BeginVertical" : "GUILayout.BeginHorizontal");
            LayoutGroup g;
            if (mode == Mode.Record)
            {
                g = new LayoutGroup(vertical, style);
                g.Apply(options);
                Current.items.Add(g);
            }
            else if (mode == Mode.Skip) g = new LayoutGroup(vertical, style) { rect = Dummy };
            else
            {
                g = Next<LayoutGroup>(vertical ? "BeginVertical" : "BeginHorizontal");
                if (g.vertical != vertical) throw new ArgumentException("GUILayout: mismatched layout group in " + Event.current.type + ".");
                g.cursor = 0;
                if (Event.current.type == EventType.Repaint && style != GUIStyle.none)
                    style.Draw(g.rect, GUIContent.none, false, false, false, false);
            }
            Open.Add(g);
        }

        internal static void EndGroup(string what)
        {
            GUIUtility.Require(what);
            var g = Current;
            if (g.isRoot || g.owner != null) throw new ArgumentException(what + ": no group is open here (more End calls than Begin calls).");
            Open.RemoveAt(Open.Count - 1);
            _last = Event.current.type == EventType.Layout ? Dummy : g.rect;
        }

        /// <summary>An area's or window's own layout of the given size; laid out when it ends in the
        /// Layout event.</summary>
        internal static void BeginRoot(float width, float height, GUIStyle style)
        {
            var mode = Now("GUILayout.BeginArea");
            LayoutGroup g;
            if (mode == Mode.Replay)
            {
                if (_nextRoot >= _roots.Count) throw new ArgumentException("GUILayout: more areas or windows than in the Layout event.");
                g = _roots[_nextRoot++];
                g.cursor = 0;
            }
            else
            {
                g = LayoutGroup.Root(width, height, style);
                if (mode == Mode.Record) _roots.Add(g);
            }
            g.clipDepth = GUIUtility.ClipDepth;
            Open.Add(g);
        }

        /// <summary>Ends the innermost area or window (and any group left open in it); returns the
        /// clip depth it started at.</summary>
        internal static int EndRoot(string what)
        {
            GUIUtility.Require(what);
            while (Open.Count > 1 && !Current.isRoot) Open.RemoveAt(Open.Count - 1);
            if (Open.Count <= 1) throw new ArgumentException(what + ": no area or window is open.");
            var g = Current;
            Open.RemoveAt(Open.Count - 1);
            if (Event.current.type == EventType.Layout) { g.LayoutAsRoot(); _last = Dummy; }
            else _last = g.rect;
            return g.clipDepth;
        }

        internal static Vector2 BeginScroll(Vector2 scroll, GUIStyle vbar)
        {
            var mode = Now("GUILayout.BeginScrollView");
            int id = GUIUtility.GetControlID(FocusType.Passive);
            ScrollEntry s;
            if (mode == Mode.Replay)
            {
                s = Next<ScrollEntry>("BeginScrollView");
                s.inner.cursor = 0;
                scroll = ScrollBar(id, s, scroll);
            }
            else
            {
                s = new ScrollEntry(vbar, GUI.skin.scrollView);
                if (mode == Mode.Record) Current.items.Add(s); else s.rect = Dummy;
            }
            GUIUtility.PushClip(new Rect(s.rect.x, s.rect.y, s.rect.width - s.barWidth, s.rect.height), scroll);
            Open.Add(s.inner);
            return scroll;
        }

        internal static void EndScroll()
        {
            GUIUtility.Require("GUILayout.EndScrollView");
            var g = Current;
            if (g.owner == null) throw new ArgumentException("GUILayout.EndScrollView: no scroll view is open here.");
            Open.RemoveAt(Open.Count - 1);
            GUIUtility.PopClip();
            _last = Event.current.type == EventType.Layout ? Dummy : g.owner.rect;
        }

        /// <summary>Clamps the scroll to the content, handles the vertical bar (drag the thumb, a
        /// click on the track pages) and draws it. Runs in the coordinates around the view.</summary>
        private static Vector2 ScrollBar(int id, ScrollEntry s, Vector2 scroll)
        {
            var ev = Event.current;
            Rect view = s.rect;
            float max = Math.Max(0f, s.contentHeight - view.height);
            scroll.x = Mathf.Clamp(scroll.x, 0f, Math.Max(0f, s.inner.rect.width - (view.width - s.barWidth)));
            scroll.y = Mathf.Clamp(scroll.y, 0f, max);
            if (ev.type == EventType.Repaint) s.style.Draw(view, GUIContent.none, false, false, false, false);
            if (s.barWidth <= 0f) return scroll;

            var bar = new Rect(view.xMax - s.barWidth, view.y, s.barWidth, view.height);
            float thumbH = Math.Min(bar.height, Math.Max(20f, bar.height * view.height / Math.Max(1f, s.contentHeight)));
            float track = bar.height - thumbH;
            var thumb = new Rect(bar.x, bar.y + (max > 0f ? track * scroll.y / max : 0f), bar.width, thumbH);
            var m = ev.mousePosition;
            switch (ev.GetTypeForControl(id))
            {
                case EventType.MouseDown:
                    if (bar.Contains(m) && GUIUtility.MouseVisible(ev))
                    {
                        if (thumb.Contains(m)) { GUIUtility.hotControl = id; _thumbGrab = m.y - thumb.y; }
                        else scroll.y += m.y < thumb.y ? -view.height : view.height;
                        ev.Use();
                    }
                    break;
                case EventType.MouseDrag:
                    if (GUIUtility.hotControl == id)
                    {
                        scroll.y = track > 0f ? (m.y - _thumbGrab - bar.y) / track * max : 0f;
                        ev.Use();
                    }
                    break;
                case EventType.MouseUp:
                    if (GUIUtility.hotControl == id) { GUIUtility.hotControl = 0; ev.Use(); }
                    break;
                case EventType.Repaint:
                    s.vbar.Draw(bar, GUIContent.none, false, false, false, false);
                    GUI.skin.verticalScrollbarThumb.Draw(thumb, GUIContent.none, false, GUIUtility.hotControl == id, false, false);
                    break;
            }
            scroll.y = Mathf.Clamp(scroll.y, 0f, max);
            return scroll;
        }
    }

    // ---- the layout tree --------------------------------------------------------------------------

    /// <summary>One GUILayout entry. Widths are settled first (CalcWidth bottom-up, SetWidth
    /// top-down), then heights, which may depend on the width (CalcHeight, SetHeight). Rects are in
    /// the coordinates of the enclosing area, window or scroll view.</summary>
    internal class LayoutEntry
    {
        internal static readonly RectOffset Zero = new RectOffset();
        public Rect rect;
        public RectOffset margin = Zero;
        public float minW, prefW, prefH, fixedW = -1f, fixedH = -1f;
        public bool stretchW, stretchH, flexible;
        public GUIStyle style;
        public GUIContent content;

        public void Apply(GUILayoutOption[] options)
        {
            foreach (var o in options ?? new GUILayoutOption[0])
                switch (o.kind)
                {
                    case GUILayoutOption.Kind.Width: fixedW = o.value; stretchW = false; break;
                    case GUILayoutOption.Kind.Height: fixedH = o.value; stretchH = false; break;
                    case GUILayoutOption.Kind.ExpandWidth: stretchW = o.value != 0f; break;
                }
            if (fixedW >= 0f) minW = prefW = fixedW;
            if (fixedH >= 0f) prefH = fixedH;
        }

        public virtual void CalcWidth() { }

        public virtual void SetWidth(float x, float w) { rect.x = x; rect.width = w; }

        public virtual void CalcHeight()
        {
            if (fixedH >= 0f) prefH = fixedH;
            else if (content != null) prefH = style.wordWrap ? style.CalcHeight(content, rect.width) : style.CalcSize(content).y;
        }

        public virtual void SetHeight(float y, float h) { rect.y = y; rect.height = h; }
    }

    /// <summary>A vertical or horizontal group. Along its direction the items are spaced by the
    /// larger of two neighbouring margins (the padding at the ends); across it by the larger of
    /// the padding and the item's margin.</summary>
    internal class LayoutGroup : LayoutEntry
    {
        public readonly bool vertical;
        public readonly List<LayoutEntry> items = new List<LayoutEntry>();
        public readonly RectOffset padding;
        public bool isRoot;
        public ScrollEntry owner;
        public int cursor, clipDepth;

        public LayoutGroup(bool vertical, GUIStyle style)
        {
            this.vertical = vertical;
            this.style = style;
            padding = style?.padding ?? Zero;
            margin = style?.margin ?? Zero;
            stretchW = style?.stretchWidth ?? true;
            stretchH = style?.stretchHeight ?? false;
        }

        internal static LayoutGroup Root(float width, float height, GUIStyle style)
        {
            return new LayoutGroup(true, style) { isRoot = true, margin = Zero, rect = new Rect(0f, 0f, width, height) };
        }

        internal void LayoutAsRoot()
        {
            CalcWidth(); SetWidth(0f, rect.width);
            CalcHeight(); SetHeight(0f, rect.height);
        }

        private float Near(RectOffset o) { return vertical ? o.top : o.left; }
        private float Far(RectOffset o) { return vertical ? o.bottom : o.right; }
        private float CrossNear(RectOffset o) { return vertical ? o.left : o.top; }
        private float CrossFar(RectOffset o) { return vertical ? o.right : o.bottom; }

        /// <summary>Space before each item along the group's direction, and after the last one.</summary>
        private float[] Gaps(out float total)
        {
            var g = new float[items.Count + 1];
            if (items.Count == 0) g[0] = Near(padding) + Far(padding);
            else
                for (int i = 0; i <= items.Count; i++)
                    g[i] = i == 0 ? Math.Max(Near(padding), Near(items[0].margin))
                        : i == items.Count ? Math.Max(Far(items[i - 1].margin), Far(padding))
                        : Math.Max(Far(items[i - 1].margin), Near(items[i].margin));
            total = 0f;
            foreach (var x in g) total += x;
            return g;
        }

        private float Cross(LayoutEntry c) { return Math.Max(CrossNear(padding), CrossNear(c.margin)) + Math.Max(CrossFar(padding), CrossFar(c.margin)); }

        /// <summary>Sizes along the direction: each item its preferred size; free room goes to the
        /// flexible spaces, or if there are none to the stretching items; a shortfall of width
        /// shrinks items towards their minimum.</summary>
        private float[] Distribute(float room, bool widths)
        {
            int n = items.Count, flex = 0, stretch = 0;
            var s = new float[n];
            float pref = 0f, min = 0f;
            foreach (var c in items)
            {
                pref += widths ? c.prefW : c.prefH;
                min += widths ? c.minW : c.prefH;
                if (c.flexible) flex++;
                if (widths ? c.stretchW : c.stretchH) stretch++;
            }
            float t = room >= pref ? 1f : pref > min ? Mathf.Clamp01((room - min) / (pref - min)) : 0f;
            int takers = flex > 0 ? flex : stretch;
            for (int i = 0; i < n; i++)
            {
                var c = items[i];
                float p = widths ? c.prefW : c.prefH, m = widths ? c.minW : c.prefH;
                bool takes = flex > 0 ? c.flexible : (widths ? c.stretchW : c.stretchH);
                s[i] = m + (p - m) * t + (room > pref && takes ? (room - pref) / takers : 0f);
            }
            return s;
        }

        public override void CalcWidth()
        {
            foreach (var c in items) c.CalcWidth();
            if (vertical)
            {
                minW = prefW = padding.horizontal;
                foreach (var c in items) { minW = Math.Max(minW, c.minW + Cross(c)); prefW = Math.Max(prefW, c.prefW + Cross(c)); }
            }
            else
            {
                Gaps(out float gaps);
                minW = prefW = gaps;
                foreach (var c in items) { minW += c.minW; prefW += c.prefW; }
            }
            if (fixedW >= 0f) minW = prefW = fixedW;
        }

        public override void SetWidth(float x, float w)
        {
            base.SetWidth(x, w);
            if (vertical)
            {
                foreach (var c in items)
                {
                    float left = Math.Max(padding.left, c.margin.left), room = w - Cross(c);
                    c.SetWidth(x + left, c.stretchW ? room : Math.Max(c.minW, Math.Min(c.prefW, room)));
                }
                return;
            }
            var gaps = Gaps(out float total);
            var sizes = Distribute(w - total, true);
            float cx = x;
            for (int i = 0; i < items.Count; i++) { cx += gaps[i]; items[i].SetWidth(cx, sizes[i]); cx += sizes[i]; }
        }

        public override void CalcHeight()
        {
            foreach (var c in items) c.CalcHeight();
            if (vertical)
            {
                Gaps(out float gaps);
                prefH = gaps;
                foreach (var c in items) prefH += c.prefH;
            }
            else
            {
                prefH = padding.vertical;
                foreach (var c in items) prefH = Math.Max(prefH, c.prefH + Cross(c));
            }
            if (fixedH >= 0f) prefH = fixedH;
        }

        public override void SetHeight(float y, float h)
        {
            base.SetHeight(y, h);
            if (!vertical)
            {
                foreach (var c in items)
                    c.SetHeight(y + Math.Max(padding.top, c.margin.top), c.stretchH ? h - Cross(c) : c.prefH);
                return;
            }
            var gaps = Gaps(out float total);
            var sizes = Distribute(h - total, false);
            float cy = y;
            for (int i = 0; i < items.Count; i++) { cy += gaps[i]; items[i].SetHeight(cy, sizes[i]); cy += sizes[i]; }
        }
    }

    /// <summary>A scroll view: stretches both ways in its group; its content is a vertical group
    /// laid out once the view's rect is known.</summary>
    internal sealed class ScrollEntry : LayoutEntry
    {
        public readonly LayoutGroup inner = new LayoutGroup(true, null);
        public readonly GUIStyle vbar;
        public float barWidth, contentHeight;

        public ScrollEntry(GUIStyle vbar, GUIStyle background)
        {
            this.vbar = vbar;
            style = background ?? GUIStyle.none;
            margin = style.margin;
            stretchW = stretchH = true;
            inner.owner = this;
        }

        public override void CalcWidth() { inner.CalcWidth(); minW = 0f; prefW = inner.prefW; }

        public override void CalcHeight() { prefH = 0f; }

        public override void SetHeight(float y, float h)
        {
            base.SetHeight(y, h);
            // As wide as the view; narrower by the bar's width when the content doesn't fit.
            barWidth = 0f;
            inner.SetWidth(0f, rect.width);
            inner.CalcHeight();
            if (inner.prefH > rect.height && vbar != null && vbar != GUIStyle.none)
            {
                barWidth = vbar.fixedWidth > 0f ? vbar.fixedWidth : 15f;
                inner.SetWidth(0f, rect.width - barWidth);
                inner.CalcHeight();
            }
            contentHeight = inner.prefH;
            inner.SetHeight(0f, contentHeight);
        }
    }
}
