// Stands in for Unity's immediate-mode GUI (IMGUI): GUI, GUILayout, GUIUtility, Event, GUIStyle,
// GUISkin, GUIContent, Texture2D and Font. Nothing is rendered, but the controls work, GUILayout
// lays out in two passes as the engine does, and each text drawn in a Repaint is kept with its
// screen rect (GUIUtility.drawnTexts). A glyph is half the font size wide, a line 1.3 sizes high.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    /// <summary>
    /// Only these event types exist here, with Unity's numbers; Unity also sends MouseMove, KeyUp
    /// and ScrollWheel events, among others, which nothing here can produce.
    /// </summary>
    public enum EventType { MouseDown = 0, MouseUp = 1, MouseDrag = 3, KeyDown = 4, Repaint = 7, Layout = 8, Ignore = 11, Used = 12 }

    public enum FocusType { Keyboard = 1, Passive = 2 }

    public enum FontStyle { Normal, Bold }

    public enum TextAnchor { UpperLeft, MiddleLeft, MiddleCenter, MiddleRight }

    public enum TextClipping { Overflow, Clip }

    public enum TextureFormat { RGBA32 = 4 }

    public enum TextureWrapMode { Repeat, Clamp }

    public enum FilterMode { Bilinear = 1 }

    // ---- textures and fonts

    public class Texture : Object
    {
        public TextureWrapMode wrapMode { get; set; }
        public FilterMode filterMode { get; set; } = FilterMode.Bilinear;
    }

    // Nothing is drawn, so the pixels are not kept.
    public class Texture2D : Texture
    {
        private static Texture2D _white;

        /// <summary>
        /// The size is ignored and not kept; Unity's Texture2D keeps it as width and height.
        /// </summary>
        public Texture2D(int width, int height) { }

        public Texture2D(int width, int height, TextureFormat textureFormat, bool mipChain) { }

        public static Texture2D whiteTexture => _white ?? (_white = new Texture2D(1, 1));

        public void SetPixel(int x, int y, Color color) { }

        public void SetPixels(Color[] colors) { }

        public void Apply() { }
    }

    public class Font : Object { }

    // ---- content, styles, skin

    public class GUIContent
    {
        private string _text = "";
        public static readonly GUIContent none = new GUIContent("");

        public GUIContent(string text) { this.text = text; }

        public string text { get => _text; set => _text = value ?? ""; }
    }

    public sealed class GUIStyleState
    {
        public Texture2D background;
        public Color textColor = Color.black;
        internal GUIStyleState Copy() => new GUIStyleState { background = background, textColor = textColor };
    }

    public sealed class GUIStyle
    {
        public Font font;
        public int fontSize;
        public FontStyle fontStyle;
        public TextAnchor alignment;
        public bool wordWrap, richText = true;
        public TextClipping clipping;
        public RectOffset padding = new RectOffset(), margin = new RectOffset(), border = new RectOffset();
        public GUIStyleState normal = new GUIStyleState(), hover = new GUIStyleState(), active = new GUIStyleState(), focused = new GUIStyleState();
        public GUIStyleState onNormal = new GUIStyleState(), onHover = new GUIStyleState(), onActive = new GUIStyleState(), onFocused = new GUIStyleState();

        public static GUIStyle none { get; } = new GUIStyle();

        public GUIStyle() { }

        public GUIStyle(GUIStyle other)
        {
            font = other.font; fontSize = other.fontSize; fontStyle = other.fontStyle; alignment = other.alignment;
            wordWrap = other.wordWrap; richText = other.richText; clipping = other.clipping;
            padding = Copy(other.padding); margin = Copy(other.margin); border = Copy(other.border);
            normal = other.normal.Copy(); hover = other.hover.Copy(); active = other.active.Copy(); focused = other.focused.Copy();
            onNormal = other.onNormal.Copy(); onHover = other.onHover.Copy(); onActive = other.onActive.Copy(); onFocused = other.onFocused.Copy();
        }

        private static RectOffset Copy(RectOffset o) => new RectOffset(o.left, o.right, o.top, o.bottom);

        // Fixed glyph metrics: font size 0 means the default size 13.
        private int Size => fontSize > 0 ? fontSize : 13;
        private float GlyphWidth => Size * 0.5f;
        private float LineHeight => (float)Math.Round(Size * 1.3, MidpointRounding.AwayFromZero);

        public Vector2 CalcSize(GUIContent content)
        {
            // Every character counts, rich-text tags included, whereas Unity measures rich text
            // without its tags; richText is stored but never read here.
            string[] lines = content.text.Split('\n');
            int widest = 0;
            foreach (var l in lines) widest = Math.Max(widest, l.Length);
            return new Vector2(widest * GlyphWidth + padding.horizontal, lines.Length * LineHeight + padding.vertical);
        }

        public float CalcHeight(GUIContent content, float width)
        {
            string text = content.text;
            int lines = wordWrap ? WrappedLines(text, width - padding.horizontal) : text.Split('\n').Length;
            return lines * LineHeight + padding.vertical;
        }

        // Wrapped lines: breaks at spaces and '\n'; a word longer than a line is cut.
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

        // The narrowest a wrapped text gets: its longest word.
        internal float MinWrapWidth(string text)
        {
            int longest = 0;
            foreach (var word in text.Split(' ', '\n')) longest = Math.Max(longest, word.Length);
            return longest * GlyphWidth + padding.horizontal;
        }

        /// <summary>In a Repaint, records the text (GUIUtility.drawnTexts).</summary>
        public void Draw(Rect position, GUIContent content, bool isHover, bool isActive, bool on, bool hasKeyboardFocus)
        {
            if (Event.current?.type != EventType.Repaint) return;
            var state = hasKeyboardFocus ? (on ? onFocused : focused) : isActive ? (on ? onActive : active)
                : isHover ? (on ? onHover : hover) : (on ? onNormal : normal);
            // The whole rect is recorded whatever the alignment, padding or clipping, whereas
            // Unity places the text inside the padding according to the alignment.
            GUIUtility.RecordText(content.text, position, state.textColor.a * GUI.color.a);
        }
    }

    public sealed class GUISkin : Object
    {
        public GUIStyle box, label, textField, window, verticalScrollbar;

        /// <summary>
        /// The default skin here has only these five styles; Unity's also has button, toggle,
        /// horizontalScrollbar and others.
        /// </summary>
        internal static GUISkin CreateDefault()
        {
            RectOffset R(int l, int r, int t, int b) => new RectOffset(l, r, t, b);
            GUIStyle S(RectOffset margin, RectOffset padding, bool wrap = false) => new GUIStyle { margin = margin, padding = padding, wordWrap = wrap };
            return new GUISkin
            {
                box = S(R(4, 4, 4, 4), R(4, 4, 4, 4)),
                label = S(R(4, 4, 2, 2), R(2, 2, 1, 2), true),
                textField = S(R(4, 4, 2, 2), R(3, 3, 3, 3)),
                window = S(R(0, 0, 0, 0), R(8, 8, 20, 8)),
                verticalScrollbar = new GUIStyle(),
            };
        }
    }

    // ---- events

    /// <summary>Hosts make events with screen-pixel mouse positions (top-left origin).</summary>
    public sealed class Event
    {
        private EventType _type = EventType.Ignore;
        internal Vector2 ScreenPos;
        private bool _clipped;   // a press shown as Ignore because the pointer is outside the clip

        public static Event current { get; internal set; }

        // Setting a real type also sets rawType; Used and Ignore don't.
        public EventType type
        {
            get => _type;
            set { _type = value; if (value != EventType.Used && value != EventType.Ignore) rawType = value; }
        }

        public EventType rawType { get; private set; } = EventType.Ignore;
        public int button { get; set; }
        public KeyCode keyCode { get; set; }
        public char character { get; set; }

        // For Event.current in the current GUI coordinates, else in screen pixels.
        public Vector2 mousePosition
        {
            get => ReferenceEquals(this, current) ? GUIUtility.ScreenToGUIPoint(ScreenPos) : ScreenPos;
            set => ScreenPos = ReferenceEquals(this, current) ? GUIUtility.GUIToScreenPoint(value) : value;
        }

        internal Event Copy() => (Event)MemberwiseClone();

        public bool isMouse => _type == EventType.MouseDown || _type == EventType.MouseUp || _type == EventType.MouseDrag;

        // Layout and Repaint can't be used.
        public void Use()
        {
            if (_type != EventType.Layout && _type != EventType.Repaint) _type = EventType.Used;
        }

        // Mouse events go only to the hot control if any; a disabled GUI gets no mouse or key events.
        public EventType GetTypeForControl(int controlID)
        {
            if (!GUI.enabled && (isMouse || _type == EventType.KeyDown)) return EventType.Ignore;
            if (isMouse && GUIUtility.hotControl != 0 && GUIUtility.hotControl != controlID) return EventType.Ignore;
            return _type;
        }

        // A press outside the visible part of the current clip reads as Ignore there.
        internal void ApplyClip(bool visible)
        {
            if (!visible && _type == EventType.MouseDown) { _type = EventType.Ignore; _clipped = true; }
            else if (visible && _clipped && _type == EventType.Ignore) { _type = rawType; _clipped = false; }
        }
    }

    // ---- GUIUtility: passes, control ids, clips, drawn texts

    /// <summary>A text of the last Repaint, with its visible rect in screen pixels.</summary>
    public sealed class DrawnText
    {
        public string text;
        public Rect rect;
    }

    public static class GUIUtility
    {
        public static int hotControl { get; set; }
        public static int keyboardControl { get; set; }

        /// <summary>The texts of the last Repaint, in drawing order.</summary>
        public static List<DrawnText> drawnTexts = new List<DrawnText>();

        // Each behaviour gets its own block of control ids.
        private const int IdsPerBehaviour = 100000;
        private static readonly Dictionary<MonoBehaviour, int> IdBases = new Dictionary<MonoBehaviour, int>();
        private static int _idBase, _lastId;
        internal static string NextName;
        internal static readonly Dictionary<string, int> Names = new Dictionary<string, int>();
        private static Vector2 _mouse = new Vector2(-1f, -1f);
        private static List<DrawnText> _recording;

        // Offset: GUI origin (before GUI.matrix) to the local origin; Visible: in screen pixels.
        private struct Clip { public Vector2 Offset; public Rect Visible; }
        private static readonly List<Clip> Clips = new List<Clip>();

        // Each input event, then a Repaint; each behaviour gets a Layout pass before the event.
        // An event used by one behaviour reaches the later ones as Used.
        internal static void RunOnGUI(List<MonoBehaviour> behaviours, IList<Event> input)
        {
            foreach (var original in input)
            {
                if (original.isMouse) _mouse = original.ScreenPos;
                bool used = false;
                foreach (var b in behaviours)
                {
                    if (b == null || !b.isActiveAndEnabled) continue;
                    var e = original.Copy();
                    if (!e.isMouse) e.ScreenPos = _mouse;   // keys act where the pointer is
                    if (used) e.type = EventType.Used;
                    Dispatch(b, e);
                    used |= e.type == EventType.Used;
                }
                // A release ends every press.
                if (original.type == EventType.MouseUp) hotControl = 0;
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
            Engine.Send(b, "OnGUI");
            try { GUI.RunWindows(); }
            catch (Exception x) { Console.WriteLine("[Error  : Unity] OnGUI: " + x); }
            if (e.type == EventType.Layout) GUILayoutUtility.EndLayoutPass();
            ResetPass(null);
        }

        private static void ResetPass(Event e)
        {
            Event.current = e;
            GUI.ResetPass();
            _lastId = 0;
            NextName = null;
            Names.Clear();
            Clips.Clear();
            Clips.Add(new Clip { Visible = new Rect(0f, 0f, Screen.width, Screen.height) });
            if (e != null) GUILayoutUtility.BeginPass(e.type == EventType.Layout);
        }

        // Ids count up in call order, the same in the Layout pass and the event after it.
        public static int GetControlID(FocusType focus)
        {
            int id = _idBase + ++_lastId;
            if (NextName != null) { Names[NextName] = id; NextName = null; }
            return id;
        }

        // Ends a press of control id; false if it wasn't pressed.
        internal static bool Release(Event ev, int id)
        {
            if (hotControl != id) return false;
            hotControl = 0;
            ev.Use();
            return true;
        }

        // ---- coordinates: screen = GUI.matrix · (clip offset + local)
        private static Clip Top => Clips[Clips.Count - 1];
        internal static int ClipDepth => Clips.Count;

        internal static Vector2 ScreenToGUIPoint(Vector2 screen) => (Vector2)GUI.matrix.inverse.MultiplyPoint(screen) - Top.Offset;

        internal static Vector2 GUIToScreenPoint(Vector2 local) => GUI.matrix.MultiplyPoint(local + Top.Offset);

        private static Rect GUIToScreenRect(Rect r)
        {
            Vector2 a = GUIToScreenPoint(r.position), b = GUIToScreenPoint(new Vector2(r.xMax, r.yMax));
            return new Rect(Math.Min(a.x, b.x), Math.Min(a.y, b.y), Math.Abs(b.x - a.x), Math.Abs(b.y - a.y));
        }

        private static Rect Intersect(Rect a, Rect b)
        {
            float x0 = Math.Max(a.x, b.x), y0 = Math.Max(a.y, b.y);
            return new Rect(x0, y0, Math.Max(0f, Math.Min(a.xMax, b.xMax) - x0), Math.Max(0f, Math.Min(a.yMax, b.yMax) - y0));
        }

        // A clip at r in the current coordinates; its content is shifted by -scroll.
        internal static void PushClip(Rect r, Vector2 scroll)
        {
            var top = Top;
            Clips.Add(new Clip { Offset = top.Offset + r.position - scroll, Visible = Intersect(top.Visible, GUIToScreenRect(r)) });
            Event.current.ApplyClip(MouseVisible(Event.current));
        }

        internal static void PopClipTo(int depth)
        {
            while (Clips.Count > depth) Clips.RemoveAt(Clips.Count - 1);
            Event.current.ApplyClip(MouseVisible(Event.current));
        }

        internal static bool MouseVisible(Event e) => Clips.Count == 1 || Top.Visible.Contains(e.ScreenPos);

        // Clipped to what is visible; invisible text is left out.
        internal static void RecordText(string text, Rect r, float alpha)
        {
            if (_recording == null || text == "" || alpha <= 0f) return;
            var s = Intersect(GUIToScreenRect(r), Top.Visible);
            if (s.width <= 0f || s.height <= 0f) return;
            // The same text drawn again a pixel or so away is listed once.
            var last = _recording.Count > 0 ? _recording[_recording.Count - 1] : null;
            if (last?.text == text && Math.Abs(last.rect.x - s.x) < 2f && Math.Abs(last.rect.y - s.y) < 2f) return;
            _recording.Add(new DrawnText { text = text, rect = s });
        }
    }

    // ---- GUI: fixed-rect controls and windows

    public static class GUI
    {
        public static GUISkin skin { get; } = GUISkin.CreateDefault();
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
        // Where DragWindow moved a window; its next GUI.Window call returns it.
        private static readonly Dictionary<int, Rect> Moved = new Dictionary<int, Rect>();
        private static WindowState _window;
        private static Vector2 _dragMouse, _dragStart;

        internal static void ResetPass()
        {
            color = Color.white; enabled = true; matrix = Matrix4x4.identity;
            Windows.Clear();
        }

        private static bool Hit(Rect r, Event ev) => r.Contains(ev.mousePosition) && GUIUtility.MouseVisible(ev);

        private static bool Hover(Rect r, int id, Event ev) => enabled && (GUIUtility.hotControl == 0 || GUIUtility.hotControl == id) && Hit(r, ev);

        public static void Label(Rect position, string text, GUIStyle style) => Label(position, new GUIContent(text), style);

        public static void Label(Rect position, GUIContent content, GUIStyle style)
        {
            var ev = Event.current;
            if (ev.type == EventType.Repaint) style.Draw(position, content, Hit(position, ev), false, false, false);
        }

        public static bool Button(Rect position, string text, GUIStyle style) => Button(position, new GUIContent(text), style);

        /// <summary>True when released inside after a press inside.</summary>
        public static bool Button(Rect position, GUIContent content, GUIStyle style)
        {
            var ev = Event.current;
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
                    if (GUIUtility.Release(ev, id)) return Hit(position, ev);
                    break;
                case EventType.Repaint:
                    style.Draw(position, content, Hover(position, id, ev), GUIUtility.hotControl == id, false, false);
                    break;
            }
            return false;
        }

        /// <summary>
        /// Draws nothing and records nothing; in Unity it paints the texture over the rect.
        /// </summary>
        public static void DrawTexture(Rect position, Texture image) { }

        // The field whose text is all selected: FocusControl selects it all, a click puts the cursor at the end.
        private static int _allSelected;

        /// <summary>A click focuses it; takes typed characters and Backspace, which replace a selected text.</summary>
        public static string TextField(Rect position, string text, int maxLength, GUIStyle style)
        {
            // Text is only added or removed at the end: there is no cursor, and arrow keys, Delete
            // and pasting do nothing, unlike Unity's text field.
            var ev = Event.current;
            int id = GUIUtility.GetControlID(FocusType.Keyboard);
            switch (ev.GetTypeForControl(id))
            {
                case EventType.MouseDown:
                    if (Hit(position, ev)) { GUIUtility.keyboardControl = id; _allSelected = 0; ev.Use(); }
                    break;
                case EventType.KeyDown:
                    if (GUIUtility.keyboardControl != id) break;
                    if (ev.keyCode == KeyCode.Backspace || ev.character == '\b')
                    {
                        if (text.Length > 0) text = _allSelected == id ? "" : text.Substring(0, text.Length - 1);
                        ev.Use();
                    }
                    else if (ev.character != 0 && !char.IsControl(ev.character))
                    {
                        if (_allSelected == id) text = "";
                        if (text.Length < maxLength) text += ev.character;
                        ev.Use();
                    }
                    if (ev.type == EventType.Used) _allSelected = 0;
                    break;
                case EventType.Repaint:
                    style.Draw(position, new GUIContent(text), Hover(position, id, ev), false, false, GUIUtility.keyboardControl == id);
                    break;
            }
            return text;
        }

        public static void SetNextControlName(string name) { GUIUtility.NextName = name; }

        public static string GetNameOfFocusedControl()
        {
            foreach (var kv in GUIUtility.Names) if (kv.Value == GUIUtility.keyboardControl) return kv.Key;
            return "";
        }

        public static void FocusControl(string name)
        {
            GUIUtility.keyboardControl = _allSelected = GUIUtility.Names.TryGetValue(name, out int id) ? id : 0;
        }

        /// <summary>Queued: its function runs after OnGUI (RunWindows).</summary>
        public static Rect Window(int id, Rect clientRect, WindowFunction func, GUIContent title, GUIStyle style)
        {
            // Windows run in the order of these calls and a click never brings one to the front,
            // whereas Unity keeps a window order and raises the window that is clicked.
            if (Moved.TryGetValue(id, out var moved)) { clientRect = moved; Moved.Remove(id); }
            Windows.Add(new WindowState { Id = id, Rect = clientRect, Func = func, Title = title, Style = style, Matrix = matrix, Color = color, Enabled = enabled });
            return clientRect;
        }

        // Each window's function runs in a clip and layout root at its rect.
        internal static void RunWindows()
        {
            foreach (var w in Windows.ToArray())
            {
                _window = w;
                matrix = w.Matrix; color = w.Color; enabled = w.Enabled;
                w.Style.Draw(w.Rect, w.Title, false, false, false, false);
                GUILayoutUtility.BeginRoot(w.Rect, w.Style);
                w.Func(w.Id);
                GUILayoutUtility.EndRoot();
            }
            Windows.Clear();
            _window = null;
        }

        // Drags move the window by the pointer's travel outside it (through GUI.matrix).
        public static void DragWindow(Rect position)
        {
            var ev = Event.current;
            var w = _window;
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
                    GUIUtility.Release(ev, id);
                    break;
            }
        }
    }

    // ---- GUILayout

    public sealed class GUILayoutOption
    {
        internal enum Kind { Width, Height, ExpandWidth }
        internal readonly Kind kind;
        internal readonly float value;
        internal GUILayoutOption(Kind kind, float value) { this.kind = kind; this.value = value; }
    }

    public static class GUILayout
    {
        public static GUILayoutOption Width(float width) => new GUILayoutOption(GUILayoutOption.Kind.Width, width);
        public static GUILayoutOption Height(float height) => new GUILayoutOption(GUILayoutOption.Kind.Height, height);
        public static GUILayoutOption ExpandWidth(bool expand) => new GUILayoutOption(GUILayoutOption.Kind.ExpandWidth, expand ? 1f : 0f);

        public static void BeginArea(Rect screenRect) => GUILayoutUtility.BeginRoot(screenRect, GUIStyle.none);
        public static void EndArea() => GUILayoutUtility.EndRoot();

        public static void BeginVertical(GUIStyle style, params GUILayoutOption[] options) => GUILayoutUtility.BeginGroup(true, style, options);
        public static void EndVertical() => GUILayoutUtility.EndGroup();
        public static void BeginHorizontal(params GUILayoutOption[] options) => GUILayoutUtility.BeginGroup(false, GUIStyle.none, options);
        public static void EndHorizontal() => GUILayoutUtility.EndGroup();

        public static void Space(float pixels) => GUILayoutUtility.AddSpace(pixels, false);

        public static void FlexibleSpace() => GUILayoutUtility.AddSpace(0f, true);

        public static void Label(string text, GUIStyle style, params GUILayoutOption[] options)
        {
            var content = new GUIContent(text);
            GUI.Label(GUILayoutUtility.GetRect(content, style, options), content, style);
        }

        /// <summary>
        /// Neither overload ever shows a horizontal bar: wider content is only clipped and scroll.x
        /// is clamped, whereas Unity shows a horizontal bar when the content is wider than the
        /// view.
        /// </summary>
        public static Vector2 BeginScrollView(Vector2 scrollPosition) => GUILayoutUtility.BeginScroll(scrollPosition, GUI.skin.verticalScrollbar);

        /// <summary>A vertical bar shows when needed, unless its style is GUIStyle.none.</summary>
        public static Vector2 BeginScrollView(Vector2 scrollPosition, GUIStyle horizontalScrollbar, GUIStyle verticalScrollbar)
            => GUILayoutUtility.BeginScroll(scrollPosition, verticalScrollbar);

        public static void EndScrollView() => GUILayoutUtility.EndGroup();
    }

    public static class GUILayoutUtility
    {
        private static readonly Rect Dummy = new Rect(0f, 0f, 1f, 1f);
        private static List<LayoutGroup> _roots;
        private static int _nextRoot;
        private static readonly List<LayoutGroup> Open = new List<LayoutGroup>();
        private static Rect _last = Dummy;
        private static float _thumbGrab;

        private static LayoutGroup Current => Open[Open.Count - 1];

        // A GUILayout call records (Layout), gets a dummy rect (Used) or takes its rect.
        private enum Mode { Record, Skip, Replay }

        private static Mode Now()
        {
            var t = Event.current.type;
            return t == EventType.Layout ? Mode.Record : t == EventType.Used ? Mode.Skip : Mode.Replay;
        }

        // A Layout pass records a new tree; other passes walk it.
        internal static void BeginPass(bool layout)
        {
            Open.Clear();
            _last = Dummy;
            if (layout) _roots = new List<LayoutGroup> { LayoutGroup.Root(new Rect(0f, 0f, Screen.width, Screen.height), null) };
            _roots[0].cursor = 0;
            _nextRoot = 1;
            Open.Add(_roots[0]);
        }

        internal static void EndLayoutPass() { _roots[0].LayoutAsRoot(); }

        private static T Next<T>() where T : LayoutEntry
        {
            var g = Current;
            if (g.cursor >= g.items.Count || g.items[g.cursor].GetType() != typeof(T))
                throw new ArgumentException("GUILayout calls differ from the Layout event's");
            return (T)g.items[g.cursor++];
        }

        private static Rect Take(Func<LayoutEntry> make)
        {
            var mode = Now();
            if (mode == Mode.Record) { Current.items.Add(make()); return Dummy; }
            return mode == Mode.Skip ? Dummy : _last = Next<LayoutEntry>().rect;
        }

        public static Rect GetRect(float width, float height, params GUILayoutOption[] options)
            => Take(() => new LayoutEntry { minW = width, prefW = width, prefH = height }.Apply(options));

        public static Rect GetRect(GUIContent content, GUIStyle style, params GUILayoutOption[] options)
        {
            return Take(() =>
            {
                var size = style.CalcSize(content);
                float min = style.wordWrap ? Math.Min(size.x, style.MinWrapWidth(content.text)) : size.x;
                return new LayoutEntry { style = style, content = content, margin = style.margin, stretchW = true, prefW = size.x, minW = min, prefH = size.y }.Apply(options);
            });
        }

        public static Rect GetLastRect() => _last;

        internal static void AddSpace(float pixels, bool flexible)
        {
            Take(() =>
            {
                bool v = Current.vertical;
                var e = new LayoutEntry { flexible = flexible, stretchW = flexible && !v, stretchH = flexible && v };
                if (v) e.prefH = pixels; else e.minW = e.prefW = pixels;
                return e;
            });
        }

        // A group's or scroll view's entry: recorded (Layout), a throwaway (Used) or the recorded one.
        private static T Begin<T>(Func<T> make) where T : LayoutEntry
        {
            var mode = Now();
            if (mode == Mode.Replay) return Next<T>();
            var e = make();
            if (mode == Mode.Record) Current.items.Add(e); else e.rect = Dummy;
            return e;
        }

        internal static void BeginGroup(bool vertical, GUIStyle style, GUILayoutOption[] options)
        {
            var g = Begin(() => (LayoutGroup)new LayoutGroup(vertical, style).Apply(options));
            g.cursor = 0;
            Open.Add(g);
        }

        // Ends a group or a scroll view and its clip.
        internal static void EndGroup()
        {
            var g = Current;
            Open.RemoveAt(Open.Count - 1);
            if (g.owner != null) GUIUtility.PopClipTo(GUIUtility.ClipDepth - 1);
            _last = Event.current.type == EventType.Layout ? Dummy : (g.owner ?? (LayoutEntry)g).rect;
        }

        // An area's or window's clip and layout root.
        internal static void BeginRoot(Rect r, GUIStyle style)
        {
            var mode = Now();
            int depth = GUIUtility.ClipDepth;
            GUIUtility.PushClip(r, Vector2.zero);
            LayoutGroup g;
            if (mode == Mode.Replay)
            {
                g = _roots[_nextRoot++];
                g.cursor = 0;
            }
            else
            {
                g = LayoutGroup.Root(r, style);
                if (mode == Mode.Record) _roots.Add(g);
            }
            g.clipDepth = depth;
            Open.Add(g);
        }

        // Also ends any group left open in it.
        internal static void EndRoot()
        {
            while (!Current.isRoot) Open.RemoveAt(Open.Count - 1);
            var g = Current;
            Open.RemoveAt(Open.Count - 1);
            if (Event.current.type == EventType.Layout) { g.LayoutAsRoot(); _last = Dummy; }
            else _last = g.rect;
            GUIUtility.PopClipTo(g.clipDepth);
        }

        internal static Vector2 BeginScroll(Vector2 scroll, GUIStyle vbar)
        {
            int id = GUIUtility.GetControlID(FocusType.Passive);
            var s = Begin(() => new ScrollEntry(vbar));
            s.inner.cursor = 0;
            if (Now() == Mode.Replay) scroll = ScrollBar(id, s, scroll);
            GUIUtility.PushClip(new Rect(s.rect.x, s.rect.y, s.rect.width - s.barWidth, s.rect.height), scroll);
            Open.Add(s.inner);
            return scroll;
        }

        // Clamps the scroll; the thumb drags, a click on the track pages.
        private static Vector2 ScrollBar(int id, ScrollEntry s, Vector2 scroll)
        {
            var ev = Event.current;
            Rect view = s.rect;
            float max = Math.Max(0f, s.contentHeight - view.height);
            scroll.x = Mathf.Clamp(scroll.x, 0f, Math.Max(0f, s.inner.rect.width - (view.width - s.barWidth)));
            scroll.y = Mathf.Clamp(scroll.y, 0f, max);
            if (s.barWidth <= 0f) return scroll;

            var bar = new Rect(view.xMax - s.barWidth, view.y, s.barWidth, view.height);
            float thumbH = Math.Min(bar.height, Math.Max(20f, bar.height * view.height / Math.Max(1f, s.contentHeight)));
            float track = bar.height - thumbH;
            var thumb = new Rect(bar.x, bar.y + (max > 0f ? track * scroll.y / max : 0f), bar.width, thumbH);
            var m = ev.mousePosition;
            // There is no ScrollWheel event here, so the wheel never scrolls a view; Unity scroll
            // views scroll on it.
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
                    GUIUtility.Release(ev, id);
                    break;
            }
            scroll.y = Mathf.Clamp(scroll.y, 0f, max);
            return scroll;
        }
    }

    // ---- the layout tree

    // A GUILayout entry: widths are settled first, then heights (which may depend on the width).
    internal class LayoutEntry
    {
        internal static readonly RectOffset Zero = new RectOffset();
        public Rect rect;
        public RectOffset margin = Zero;
        public float minW, prefW, prefH, fixedW = -1f, fixedH = -1f;
        public bool stretchW, stretchH, flexible;
        public GUIStyle style;
        public GUIContent content;

        public LayoutEntry Apply(GUILayoutOption[] options)
        {
            foreach (var o in options)
                switch (o.kind)
                {
                    case GUILayoutOption.Kind.Width: fixedW = o.value; stretchW = false; break;
                    case GUILayoutOption.Kind.Height: fixedH = o.value; stretchH = false; break;
                    case GUILayoutOption.Kind.ExpandWidth: stretchW = o.value != 0f; break;
                }
            if (fixedW >= 0f) minW = prefW = fixedW;
            if (fixedH >= 0f) prefH = fixedH;
            return this;
        }

        public virtual void CalcWidth() { }

        public virtual void SetWidth(float x, float w) { rect.x = x; rect.width = w; }

        public virtual void CalcHeight()
        {
            if (fixedH >= 0f) prefH = fixedH;
            else if (content != null) prefH = style.CalcHeight(content, rect.width);
        }

        public virtual void SetHeight(float y, float h) { rect.y = y; rect.height = h; }
    }

    // Items are spaced by the larger of two neighbouring margins, or of margin and padding.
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
            padding = style?.padding ?? Zero;
            margin = style?.margin ?? Zero;
            stretchW = true;
        }

        internal static LayoutGroup Root(Rect r, GUIStyle style)
            => new LayoutGroup(true, style) { isRoot = true, margin = Zero, rect = new Rect(0f, 0f, r.width, r.height) };

        internal void LayoutAsRoot()
        {
            CalcWidth(); SetWidth(0f, rect.width);
            CalcHeight(); SetHeight(0f, rect.height);
        }

        private float Near(RectOffset o) => vertical ? o.top : o.left;
        private float Far(RectOffset o) => vertical ? o.bottom : o.right;
        private float CrossNear(RectOffset o) => vertical ? o.left : o.top;
        private float CrossFar(RectOffset o) => vertical ? o.right : o.bottom;

        // Space before each item, and after the last one.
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

        private float Cross(LayoutEntry c) => Math.Max(CrossNear(padding), CrossNear(c.margin)) + Math.Max(CrossFar(padding), CrossFar(c.margin));

        // Free room goes to flexible spaces, else stretching items; too little shrinks to minimum.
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

    // A scroll view: its content is laid out once the view's rect is known.
    internal sealed class ScrollEntry : LayoutEntry
    {
        public readonly LayoutGroup inner = new LayoutGroup(true, null);
        public readonly GUIStyle vbar;
        public float barWidth, contentHeight;

        public ScrollEntry(GUIStyle vbar)
        {
            this.vbar = vbar;
            stretchW = stretchH = true;
            inner.owner = this;
        }

        public override void CalcWidth() { inner.CalcWidth(); minW = 0f; prefW = inner.prefW; }

        public override void CalcHeight() { prefH = 0f; }

        public override void SetHeight(float y, float h)
        {
            base.SetHeight(y, h);
            // Narrower by the 15 px bar when the content doesn't fit.
            barWidth = 0f;
            inner.SetWidth(0f, rect.width);
            inner.CalcHeight();
            if (inner.prefH > rect.height && vbar != GUIStyle.none)
            {
                barWidth = 15f;
                inner.SetWidth(0f, rect.width - barWidth);
                inner.CalcHeight();
            }
            contentHeight = inner.prefH;
            inner.SetHeight(0f, contentHeight);
        }
    }
}
