// Stand-in for the Unity engine (not Unity's code): immediate-mode GUI (GUI, GUIStyle, GUISkin, GUIUtility, Font) that records what OnGUI draws each frame.
using System.Collections.Generic;

namespace UnityEngine
{
    public class Font : Object
    {
        public Font() { }
        public Font(string name) { this.name = name; }
    }

    public class GUIStyle
    {
        public Font font;
        public int fontSize;
        public bool wordWrap;
        public GUIStyle() { }
        public GUIStyle(GUIStyle other) { if (other != null) { font = other.font; fontSize = other.fontSize; wordWrap = other.wordWrap; } }
    }

    public sealed class GUISkin : Object
    {
        public Font font;
        public GUIStyle label = new GUIStyle(), button = new GUIStyle(), box = new GUIStyle();
    }

    // Stand-in only: one thing OnGUI drew. rect is in screen pixels (origin top-left) after GUI.matrix
    // (the bounding box of the transformed corners); localRect and matrix are what the call was given.
    public enum GUIDrawKind { Label, Box, DrawTexture, Button }

    public sealed class GUIDrawItem
    {
        public GUIDrawKind kind; public string text; public Rect rect; public Color color; public Texture texture; public bool enabled;
        public Rect localRect; public Matrix4x4 matrix; public Font font; public int fontSize; public bool wordWrap; public int depth; public bool clicked;
        public override string ToString() => $"{kind} \"{text}\" {rect}{(enabled ? "" : " disabled")}";
    }

    public static class GUI
    {
        public static Matrix4x4 matrix { get; set; } = Matrix4x4.identity;
        public static Color color { get; set; } = Color.white;
        public static bool enabled { get; set; } = true;
        public static int depth { get; set; }
        public static GUISkin skin { get; } = new GUISkin();

        static List<GUIDrawItem> building = new List<GUIDrawItem>();
        public static IReadOnlyList<GUIDrawItem> LastFrame { get; private set; } = new List<GUIDrawItem>();

        internal static void EngineBeginFrame() { building = new List<GUIDrawItem>(); matrix = Matrix4x4.identity; color = Color.white; enabled = true; depth = 0; }
        internal static void EngineEndFrame() { LastFrame = building.AsReadOnly(); }

        public static GUIDrawItem FindButton(string textContains)
        {
            foreach (var item in LastFrame)
                if (item.kind == GUIDrawKind.Button && item.text != null && item.text.Contains(textContains)) return item;
            return null;
        }

        /// <summary>
        /// No control is rendered in this stub: each drawing call only appends a GUIDrawItem for
        /// the current frame, whereas Unity's GUI draws the control on screen.
        /// </summary>
        public static void Label(Rect position, string text) => Label(position, text, skin.label);
        public static void Label(Rect position, string text, GUIStyle style) => Add(GUIDrawKind.Label, position, text, style, null);
        public static void Box(Rect position, string text) => Add(GUIDrawKind.Box, position, text, skin.box, null);
        public static void DrawTexture(Rect position, Texture image) => Add(GUIDrawKind.DrawTexture, position, null, null, image);
        public static bool Button(Rect position, string text) => Button(position, text, skin.button);
        /// <summary>
        /// This stub reports a click on the frame the left mouse button goes down inside the rect,
        /// read from Mouse.current. Unity's GUI.Button returns true only when the button is
        /// released over the control.
        /// </summary>
        public static bool Button(Rect position, string text, GUIStyle style)
        {
            var item = Add(GUIDrawKind.Button, position, text, style, null);
            var mouse = InputSystem.Mouse.current;
            if (enabled && mouse != null && mouse.leftButton.wasPressedThisFrame)
            {
                Vector2 p = mouse.position.ReadValue();
                item.clicked = position.Contains(matrix.inverse.MultiplyPoint3x4(new Vector3(p.x, Screen.height - p.y, 0)));
            }
            return item.clicked;
        }

        static GUIDrawItem Add(GUIDrawKind kind, Rect r, string text, GUIStyle style, Texture texture)
        {
            Matrix4x4 m = matrix;
            float minX = float.PositiveInfinity, minY = float.PositiveInfinity, maxX = float.NegativeInfinity, maxY = float.NegativeInfinity;
            for (int i = 0; i < 4; i++)
            {
                Vector3 q = m.MultiplyPoint3x4(new Vector3((i & 1) == 0 ? r.x : r.x + r.width, (i & 2) == 0 ? r.y : r.y + r.height, 0));
                minX = Mathf.Min(minX, q.x); minY = Mathf.Min(minY, q.y); maxX = Mathf.Max(maxX, q.x); maxY = Mathf.Max(maxY, q.y);
            }
            var item = new GUIDrawItem
            {
                kind = kind, text = text, rect = new Rect(minX, minY, maxX - minX, maxY - minY), color = color, texture = texture, enabled = enabled,
                localRect = r, matrix = m, font = style?.font ?? skin.font, fontSize = style == null || style.fontSize <= 0 ? 13 : style.fontSize,
                wordWrap = style != null && style.wordWrap, depth = depth,
            };
            building.Add(item);
            return item;
        }
    }

    public static class GUIUtility
    {
        // GUI.matrix = translate(pivot) * rotZ(angle) * translate(-pivot) * GUI.matrix
        public static void RotateAroundPivot(float angle, Vector2 pivotPoint)
        {
            Vector3 p = pivotPoint;
            GUI.matrix = Matrix4x4.TRS(p, Quaternion.Euler(0, 0, angle), Vector3.one) * Matrix4x4.TRS(-p, Quaternion.identity, Vector3.one) * GUI.matrix;
        }
    }
}
