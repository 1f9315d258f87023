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

        public static void Label(Rect position, string text) => Label(position, text, skin.label);
        public static void Label(Rect position, string text, GUIStyle style) => Add(GUIDrawKind.Label, position, text, style, null);
        public static void Box(Rect position, string text) => Add(GUIDrawKind.Box, position, text, skin.box, null);
        public static void DrawTexture(Rect position, Texture image) => Add(GUIDrawKind.DrawTexture, position, null, null, image);
        public static bool Button(Rect position, string text) => Button(position, text, skin.button);
        public static bool Button(Rect position, string text, GUIStyle style)
        {
            var item = Add(GUIDrawKind.Button, position, text, style, null);
            var mouse = InputSystem.Mouse.current;
            if (enabled && mouse != null && mouse.leftButton.wasPressedThisFrame)
            {
                Vector2 p = mouse.position.ReadValue();
                if (InverseApply(matrix, p.x, Screen.height - p.y, out float x, out float y))
                    item.clicked = x >= position.x && x < position.x + position.width && y >= position.y && y < position.y + position.height;
            }
            return item.clicked;
        }

        static GUIDrawItem Add(GUIDrawKind kind, Rect r, string text, GUIStyle style, Texture texture)
        {
            Matrix4x4 m = matrix;
            float minX = float.PositiveInfinity, minY = float.PositiveInfinity, maxX = float.NegativeInfinity, maxY = float.NegativeInfinity;
            for (int i = 0; i < 4; i++)
            {
                Apply(m, (i & 1) == 0 ? r.x : r.x + r.width, (i & 2) == 0 ? r.y : r.y + r.height, out float x, out float y);
                minX = Mathf.Min(minX, x); minY = Mathf.Min(minY, y); maxX = Mathf.Max(maxX, x); maxY = Mathf.Max(maxY, y);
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

        internal static void Apply(Matrix4x4 m, float x, float y, out float ox, out float oy)
        {
            ox = m.m00 * x + m.m01 * y + m.m03; oy = m.m10 * x + m.m11 * y + m.m13;
        }

        internal static bool InverseApply(Matrix4x4 m, float x, float y, out float ox, out float oy)
        {
            float det = m.m00 * m.m11 - m.m01 * m.m10; ox = oy = 0;
            if (Mathf.Abs(det) < 1e-12f) return false;
            float dx = x - m.m03, dy = y - m.m13;
            ox = (m.m11 * dx - m.m01 * dy) / det; oy = (-m.m10 * dx + m.m00 * dy) / det;
            return true;
        }
    }

    public static class GUIUtility
    {
        // GUI.matrix = translate(pivot) * rotZ(angle) * translate(-pivot) * GUI.matrix
        public static void RotateAroundPivot(float angle, Vector2 pivotPoint)
        {
            float c = Mathf.Cos(angle * Mathf.Deg2Rad), s = Mathf.Sin(angle * Mathf.Deg2Rad);
            float tx = pivotPoint.x - (c * pivotPoint.x - s * pivotPoint.y), ty = pivotPoint.y - (s * pivotPoint.x + c * pivotPoint.y);
            Matrix4x4 m = GUI.matrix, r = m;
            r.m00 = c * m.m00 - s * m.m10 + tx * m.m30; r.m01 = c * m.m01 - s * m.m11 + tx * m.m31;
            r.m02 = c * m.m02 - s * m.m12 + tx * m.m32; r.m03 = c * m.m03 - s * m.m13 + tx * m.m33;
            r.m10 = s * m.m00 + c * m.m10 + ty * m.m30; r.m11 = s * m.m01 + c * m.m11 + ty * m.m31;
            r.m12 = s * m.m02 + c * m.m12 + ty * m.m32; r.m13 = s * m.m03 + c * m.m13 + ty * m.m33;
            GUI.matrix = r;
        }
    }
}
