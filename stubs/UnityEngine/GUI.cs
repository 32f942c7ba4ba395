// Stand-in for Unity's immediate-mode GUI (GUI, GUILayout, GUIStyle, GUISkin, GUIContent, GUIUtility, Event). Nothing is rendered:
// each call is recorded as a line of text with its screen rect (what "print the screen" shows), and a button is pressed when the
// left mouse button is released over its rect, as in Unity.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;

namespace UnityEngine
{
    public enum TextAnchor { UpperLeft, UpperCenter, UpperRight, MiddleLeft, MiddleCenter, MiddleRight, LowerLeft, LowerCenter, LowerRight }
    public enum TextAlignment { Left, Center, Right }
    public enum FontStyle { Normal, Bold, Italic, BoldAndItalic }
    public enum ScaleMode { StretchToFill, ScaleAndCrop, ScaleToFit }
    public enum TextClipping { Overflow, Clip }
    public enum ImagePosition { ImageLeft, ImageAbove, ImageOnly, TextOnly }
    public enum EventType { MouseDown = 0, MouseUp = 1, MouseMove = 2, MouseDrag = 3, KeyDown = 4, KeyUp = 5, ScrollWheel = 6, Repaint = 7, Layout = 8, DragUpdated = 9, DragPerform = 10, Ignore = 11, Used = 12 }

    public class Font : Object
    {
        public Font() { }
        public Font(string name) { this.name = name; }
    }

    public class Event
    {
        /// <summary>
        /// Outside OnGUI this stays non-null, holding the last call's event; in Unity,
        /// Event.current is null there.
        /// </summary>
        public static Event current { get; internal set; } = new Event();
        public EventType type = EventType.Repaint;
        public Vector2 mousePosition;
    }

    public class GUIContent
    {
        public string text = "";
        public GUIContent() { }
        public GUIContent(string text) { this.text = text ?? ""; }
    }

    public class GUIStyleState
    {
        public Texture2D background;
        public Color textColor = Color.black;
    }

    public class GUIStyle
    {
        public static GUIStyle none { get { return new GUIStyle(); } }
        public string name = "";
        public GUIStyleState normal = new GUIStyleState(), hover = new GUIStyleState(), active = new GUIStyleState(), focused = new GUIStyleState(),
            onNormal = new GUIStyleState(), onHover = new GUIStyleState(), onActive = new GUIStyleState(), onFocused = new GUIStyleState();
        public RectOffset border = new RectOffset(0, 0, 0, 0), margin = new RectOffset(0, 0, 0, 0), padding = new RectOffset(0, 0, 0, 0), overflow = new RectOffset(0, 0, 0, 0);
        public Font font;
        public int fontSize;
        public FontStyle fontStyle;
        public TextAnchor alignment;
        public bool wordWrap, richText = true, stretchWidth = true, stretchHeight;
        public TextClipping clipping;
        public ImagePosition imagePosition;
        public Vector2 contentOffset;
        public float fixedWidth, fixedHeight;

        public GUIStyle() { }
        /// <summary>
        /// The style states and the RectOffsets are shared with the other style, not copied.
        /// Setting copy.normal.textColor here also changes the original, while Unity's copy gets
        /// its own states.
        /// </summary>
        public GUIStyle(GUIStyle other)
        {
            name = other.name; normal = other.normal; hover = other.hover; active = other.active; focused = other.focused;
            onNormal = other.onNormal; onHover = other.onHover; onActive = other.onActive; onFocused = other.onFocused;
            border = other.border; margin = other.margin; padding = other.padding; overflow = other.overflow;
            font = other.font; fontSize = other.fontSize; fontStyle = other.fontStyle; alignment = other.alignment; wordWrap = other.wordWrap;
            richText = other.richText; clipping = other.clipping; imagePosition = other.imagePosition; contentOffset = other.contentOffset;
            fixedWidth = other.fixedWidth; fixedHeight = other.fixedHeight; stretchWidth = other.stretchWidth; stretchHeight = other.stretchHeight;
        }
        public static implicit operator GUIStyle(string str) { return GUI.skin.GetStyle(str); }

        float CharWidth { get { return (fontSize > 0 ? fontSize : 13) * 0.55f; } }
        public float lineHeight { get { return (fontSize > 0 ? fontSize : 13) * 1.25f; } }
        /// <summary>An estimate from the character count and font size (no font is rasterised here).</summary>
        public Vector2 CalcSize(GUIContent content)
        {
            string[] lines = (content?.text ?? "").Split('\n');
            float w = lines.Max(l => l.Length) * CharWidth;
            return new Vector2(w + padding.left + padding.right, lines.Length * lineHeight + padding.top + padding.bottom);
        }
        public float CalcHeight(GUIContent content, float width)
        {
            if (!wordWrap) return CalcSize(content).y;
            float inner = Math.Max(CharWidth, width - padding.left - padding.right);
            int perLine = Math.Max(1, (int)(inner / CharWidth));
            int lines = (content?.text ?? "").Split('\n').Sum(l => Math.Max(1, (l.Length + perLine - 1) / perLine));
            return lines * lineHeight + padding.top + padding.bottom;
        }
        public void CalcMinMaxWidth(GUIContent content, out float minWidth, out float maxWidth)
        {
            maxWidth = CalcSize(content).x;
            string[] words = (content?.text ?? "").Split(' ', '\n');
            minWidth = words.Max(w => w.Length) * CharWidth + padding.left + padding.right;
        }
    }

    public class GUISkin : Object
    {
        public GUIStyle box = new GUIStyle { name = "box" }, label = new GUIStyle { name = "label" }, button = new GUIStyle { name = "button", alignment = TextAnchor.MiddleCenter },
            textField = new GUIStyle { name = "textfield" }, textArea = new GUIStyle { name = "textarea" }, toggle = new GUIStyle { name = "toggle" },
            window = new GUIStyle { name = "window" }, horizontalSlider = new GUIStyle { name = "horizontalslider" }, horizontalSliderThumb = new GUIStyle { name = "horizontalsliderthumb" },
            verticalScrollbar = new GUIStyle { name = "verticalscrollbar" }, scrollView = new GUIStyle { name = "scrollview" };
        public GUIStyle[] customStyles = new GUIStyle[0];
        public GUIStyle GetStyle(string styleName)
        {
            GUIStyle s = styleName.Length == 0 ? GUIStyle.none : FindStyle(styleName);
            if (s == null) { Debug.LogWarning("Unable to find style '" + styleName + "' in skin '" + name + "'"); return new GUIStyle(); }
            return s;
        }
        public GUIStyle FindStyle(string styleName)
        {
            foreach (GUIStyle s in new[] { box, label, button, textField, textArea, toggle, window, horizontalSlider, horizontalSliderThumb, verticalScrollbar, scrollView }.Concat(customStyles))
                if (s != null && string.Equals(s.name, styleName, StringComparison.OrdinalIgnoreCase)) return s;
            return null;
        }
    }

    public static class GUIUtility
    {
        public static void RotateAroundPivot(float angle, Vector2 pivotPoint)
        {
            Vector2 p = GUI.ToScreen(pivotPoint);
            Matrix4x4 around = Matrix4x4.TRS(new Vector3(p.x, p.y, 0f), Quaternion.Euler(0f, 0f, angle), Vector3.one) * Matrix4x4.TRS(new Vector3(-p.x, -p.y, 0f), Quaternion.identity, Vector3.one);
            GUI.matrix = around * GUI.matrix;
        }
        public static Vector2 ScreenToGUIPoint(Vector2 screenPoint)
        {
            Vector3 p = GUI.matrix.inverse.MultiplyPoint3x4(new Vector3(screenPoint.x, screenPoint.y, 0f));
            return new Vector2(p.x, p.y) - GUI.GroupOffset;
        }
    }

    public class GUILayoutOption { internal readonly string kind; internal readonly float value; internal GUILayoutOption(string kind, float value) { this.kind = kind; this.value = value; } }

    public static class GUI
    {
        internal struct Drawn { public string Kind, Text, Cell; public Rect Rect; public Vector2 At; }
        static List<Drawn> drawing = new List<Drawn>(), lastDrawn = new List<Drawn>();
        static readonly Stack<Vector2> groups = new Stack<Vector2>();
        static int textFieldIndex, focusedTextField = -1;
        static GUISkin skinValue;

        public static Color color = Color.white, backgroundColor = Color.white, contentColor = Color.white;
        public static Matrix4x4 matrix = Matrix4x4.identity;
        public static int depth;
        public static bool enabled = true, changed;
        public static GUISkin skin { get { return skinValue ?? (skinValue = new GUISkin { name = "DefaultSkin" }); } set { skinValue = value; } }

        internal static void Reset() { drawing.Clear(); lastDrawn.Clear(); focusedTextField = -1; skinValue = null; BeginCall(); }
        internal static void BeginFrame() { drawing = new List<Drawn>(); textFieldIndex = 0; }
        internal static void BeginCall()
        {
            matrix = Matrix4x4.identity; color = backgroundColor = contentColor = Color.white; enabled = true; depth = 0;
            groups.Clear(); GUILayout.BeginCall();
            // OnGUI runs once per frame with a Repaint event only. Unity also calls it for Layout
            // and for each input event, so a check for EventType.MouseDown never matches here.
            Event.current = new Event { type = EventType.Repaint, mousePosition = Input.GuiMouse };
        }
        internal static void EndFrame() { lastDrawn = drawing; }

        internal static Vector2 GroupOffset { get { return groups.Count == 0 ? Vector2.zero : groups.Peek(); } }
        internal static Vector2 ToScreen(Vector2 p)
        {
            Vector3 s = matrix.MultiplyPoint3x4(new Vector3(p.x + GroupOffset.x, p.y + GroupOffset.y, 0f));
            return new Vector2(s.x, s.y);
        }
        internal static Rect ToScreen(Rect r)
        {
            Vector2 a = ToScreen(new Vector2(r.xMin, r.yMin)), b = ToScreen(new Vector2(r.xMax, r.yMax));
            Vector2 c = ToScreen(new Vector2(r.xMin, r.yMax)), d = ToScreen(new Vector2(r.xMax, r.yMin));
            float x0 = Math.Min(Math.Min(a.x, b.x), Math.Min(c.x, d.x)), x1 = Math.Max(Math.Max(a.x, b.x), Math.Max(c.x, d.x));
            float y0 = Math.Min(Math.Min(a.y, b.y), Math.Min(c.y, d.y)), y1 = Math.Max(Math.Max(a.y, b.y), Math.Max(c.y, d.y));
            return Rect.MinMaxRect(x0, y0, x1, y1);
        }

        internal static Rect Record(string kind, string text, Rect rect, GUIStyle textStyle = null)
        {
            Rect screen = ToScreen(rect);
            // A button without text is named by the picture drawn in its rect (an atlas's icon with its cell), as the player sees it.
            if (kind == "Button" && string.IsNullOrEmpty(text))
                text = drawing.Where(d => d.Kind == "Image" && d.Rect == screen).Select(d => d.Text + d.Cell).LastOrDefault();
            drawing.Add(new Drawn { Kind = kind, Text = text ?? "", Rect = screen, At = textStyle == null ? screen.center : ToScreen(TextCentre(rect, text ?? "", textStyle)) });
            return screen;
        }
        /// <summary>Where a label's text shows in its rect (what the player clicks on): the style's alignment places it, at the
        /// upper left for Unity's labels.</summary>
        static Vector2 TextCentre(Rect r, string text, GUIStyle style)
        {
            Vector2 size = style.CalcSize(new GUIContent(text));
            if (style.wordWrap) size = new Vector2(Math.Min(size.x, r.width), style.CalcHeight(new GUIContent(text), r.width));
            int a = (int)style.alignment;
            return new Vector2(r.x + (r.width - size.x) * (a % 3) / 2f + size.x / 2f, r.y + (r.height - size.y) * (a / 3) / 2f + size.y / 2f);
        }
        /// <summary>An atlas's part: when texCoords is a cell of a grid, the image keeps the cell's number ("#5"), counted as the code
        /// counts its icons (left to right, from the top row).</summary>
        static void DrawPart(Rect position, Texture image, Rect uv)
        {
            Record("Image", Name(image), position);
            double perRow = 1.0 / uv.width, col = uv.x / uv.width, row = (1.0 - uv.yMax) / uv.height;
            if (new[] { perRow, col, row }.Any(v => Math.Abs(v - Math.Round(v)) > 0.01)) return;
            Drawn part = drawing[drawing.Count - 1];
            part.Cell = "#" + (Math.Round(row) * Math.Round(perRow) + Math.Round(col));
            drawing[drawing.Count - 1] = part;
        }
        /// <summary>
        /// A release over the rect is enough, wherever the press began; Unity's button also needs
        /// the press to start on it.
        /// </summary>
        static bool Released(Rect screen) { return enabled && Input.GetMouseButtonUp(0) && screen.Contains(Input.GuiMouse); }
        static string Name(Texture t) { return t == null ? "" : t.name; }

        /// <summary>The screen point to click on the item with this text in the last frame (buttons first, then labels and images).</summary>
        internal static Vector2? FindDrawn(string text)
        {
            foreach (string kind in new[] { "Button", "Toggle", "Label", "Box", "Image", "TextField" })
                foreach (Drawn d in lastDrawn)
                    if (d.Kind == kind && string.Equals(d.Text.Trim(), text.Trim(), StringComparison.OrdinalIgnoreCase)) return d.At;
            return null;
        }
        internal static string LastScreen
        {
            get
            {
                var sb = new StringBuilder();
                foreach (Drawn d in lastDrawn)
                    if (d.Kind != "Image" || d.Text.Length > 0)
                        sb.AppendLine(string.Format(CultureInfo.InvariantCulture, "{0} \"{1}\" ({2:0},{3:0},{4:0},{5:0})", d.Kind, d.Text.Replace("\n", "\\n"), d.Rect.x, d.Rect.y, d.Rect.width, d.Rect.height));
                return sb.ToString();
            }
        }

        public static void Label(Rect position, string text) { Record("Label", text, position, skin.label); }
        public static void Label(Rect position, string text, GUIStyle style) { Record("Label", text, position, style ?? skin.label); }
        public static void Box(Rect position, string text) { Record("Box", text, position); }

        public static bool Button(Rect position, string text) { return Released(Record("Button", text, position)); }
        /// <summary>
        /// The style is ignored, and the click point is the rect's centre; Unity draws the button
        /// with this style.
        /// </summary>
        public static bool Button(Rect position, string text, GUIStyle style) { return Released(Record("Button", text, position)); }

        public static bool Toggle(Rect position, bool value, string text) { return Toggle(position, value, new GUIContent(text), null); }
        public static bool Toggle(Rect position, bool value, GUIContent content, GUIStyle style)
        {
            if (Released(Record("Toggle", content.text, position))) { value = !value; changed = true; }
            return value;
        }

        public static string TextField(Rect position, string text) { return TextField(position, text, -1, null); }
        public static string TextField(Rect position, string text, GUIStyle style) { return TextField(position, text, -1, style); }
        /// <summary>
        /// Focus moves on mouse release, and typing with no focused field goes to the frame's first
        /// field. In Unity a field takes keys only once clicked.
        /// </summary>
        public static string TextField(Rect position, string text, int maxLength, GUIStyle style)
        {
            int index = textFieldIndex++;
            Rect screen = ToScreen(position);
            if (Released(screen)) focusedTextField = index;
            text = text ?? "";
            if (Input.inputString.Length > 0 && (focusedTextField == index || (focusedTextField < 0 && index == 0)))
            {
                foreach (char ch in Input.inputString)
                    text = ch == '\b' ? (text.Length > 0 ? text.Substring(0, text.Length - 1) : text) : (ch == '\n' || ch == '\r' ? text : text + ch);
                if (maxLength >= 0 && text.Length > maxLength) text = text.Substring(0, maxLength);
                changed = true;
            }
            drawing.Add(new Drawn { Kind = "TextField", Text = text, Rect = screen });
            return text;
        }

        public static void DrawTexture(Rect position, Texture image) { Record("Image", Name(image), position); }
        /// <summary>
        /// The scale mode is ignored here; Unity fits the image to the rect by it.
        /// </summary>
        public static void DrawTexture(Rect position, Texture image, ScaleMode scaleMode) { Record("Image", Name(image), position); }
        public static void DrawTextureWithTexCoords(Rect position, Texture image, Rect texCoords) { DrawPart(position, image, texCoords); }

        public static void BeginGroup(Rect position) { groups.Push(GroupOffset + new Vector2(position.x, position.y)); }
        public static void EndGroup() { if (groups.Count > 0) groups.Pop(); }
        public delegate void WindowFunction(int id);
    }

    /// <summary>GUILayout places each control below the last one (or beside it in a horizontal group), a line at a time.</summary>
    public static class GUILayout
    {
        class Area { public Rect rect; public float x, y, lineHeight; public bool horizontal; }
        static readonly Stack<Area> areas = new Stack<Area>();
        const float LineHeight = 22f, Gap = 4f;

        internal static void BeginCall() { areas.Clear(); areas.Push(new Area { rect = new Rect(0, 0, Screen.width, Screen.height) }); }
        static Area Current { get { if (areas.Count == 0) BeginCall(); return areas.Peek(); } }

        static Rect Next(string text, GUIStyle style, GUILayoutOption[] options)
        {
            Area a = Current;
            float w = (style ?? GUI.skin.label).CalcSize(new GUIContent(text)).x + 12f, h = LineHeight;
            if (!a.horizontal) w = a.rect.width - a.x;
            foreach (GUILayoutOption o in options ?? new GUILayoutOption[0])
            {
                if (o.kind == "width") w = o.value;
                if (o.kind == "height") h = o.value;
            }
            var r = new Rect(a.rect.x + a.x, a.rect.y + a.y, w, h);
            if (a.horizontal) { a.x += w + Gap; a.lineHeight = Math.Max(a.lineHeight, h); }
            else a.y += h + Gap;
            return r;
        }

        public static void BeginArea(Rect screenRect) { areas.Push(new Area { rect = new Rect(Current.rect.x + screenRect.x, Current.rect.y + screenRect.y, screenRect.width, screenRect.height) }); }
        public static void EndArea() { if (areas.Count > 1) areas.Pop(); }
        public static void BeginHorizontal(params GUILayoutOption[] options) { Area a = Current; areas.Push(new Area { rect = new Rect(a.rect.x + a.x, a.rect.y + a.y, a.rect.width - a.x, a.rect.height - a.y), horizontal = true }); }
        public static void EndHorizontal() { EndGroup(); }
        public static void BeginVertical(params GUILayoutOption[] options) { Area a = Current; areas.Push(new Area { rect = new Rect(a.rect.x + a.x, a.rect.y + a.y, a.horizontal ? 200f : a.rect.width - a.x, a.rect.height - a.y) }); }
        public static void EndVertical() { EndGroup(); }
        static void EndGroup()
        {
            if (areas.Count <= 1) return;
            Area inner = areas.Pop(), outer = Current;
            float w = inner.horizontal ? inner.x : inner.rect.width, h = inner.horizontal ? inner.lineHeight : inner.y;
            if (outer.horizontal) { outer.x += w + Gap; outer.lineHeight = Math.Max(outer.lineHeight, h); }
            else outer.y += h + Gap;
        }
        public static void Space(float pixels) { Area a = Current; if (a.horizontal) a.x += pixels; else a.y += pixels; }

        public static void Label(string text, params GUILayoutOption[] options) { GUI.Label(Next(text, null, options), text); }
        public static bool Button(string text, params GUILayoutOption[] options) { return GUI.Button(Next(text, GUI.skin.button, options), text); }
        public static string TextField(string text, params GUILayoutOption[] options) { return GUI.TextField(Next(text, null, options), text); }
        /// <summary>
        /// The title is recorded as a box, and func runs at once in an area under a 22-pixel title
        /// line. Unity's layout window sizes itself and can return a different rect; here the id
        /// only reaches func and screenRect comes back as given.
        /// </summary>
        public static Rect Window(int id, Rect screenRect, GUI.WindowFunction func, string text, params GUILayoutOption[] options)
        {
            GUI.Box(screenRect, text);
            BeginArea(new Rect(screenRect.x, screenRect.y + LineHeight, screenRect.width, screenRect.height - LineHeight));
            try { func(id); } finally { EndArea(); }
            return screenRect;
        }
    }
}
