// Stand-in for the Unity engine (not Unity's code): ScreenCapture, writing a PNG of the frame's GUI layer with SkiaSharp (the 3-D world is not rendered).
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using SkiaSharp;

namespace UnityEngine
{
    public static class ScreenCapture
    {
        static readonly List<string> queued = new List<string>();
        static SKTypeface typeface;
        const string FontPath = "/usr/share/fonts/truetype/dejavu/DejaVuSans.ttf";

        public static void CaptureScreenshot(string filename) { if (!string.IsNullOrEmpty(filename)) queued.Add(filename); }

        internal static void EngineProcess()
        {
            if (queued.Count == 0) return;
            var paths = queued.ToArray(); queued.Clear();
            byte[] png = null;
            foreach (var path in paths)
            {
                try
                {
                    png ??= Render(GUI.LastFrame, Screen.width, Screen.height);
                    string full = Path.GetFullPath(path), dir = Path.GetDirectoryName(full);
                    if (!string.IsNullOrEmpty(dir)) Directory.CreateDirectory(dir);
                    File.WriteAllBytes(full, png);
                }
                catch (Exception e) { Debug.LogError("ScreenCapture: " + path + ": " + e.Message); }
            }
        }

        static SKColor Sk(Color c, float alphaScale = 1f) =>
            new SKColor(ToByte(c.r), ToByte(c.g), ToByte(c.b), ToByte(c.a * alphaScale));
        static byte ToByte(float v) => (byte)Math.Round(Math.Clamp(v, 0f, 1f) * 255f);
        static Color Mul(Color a, float r, float g, float b, float al) => new Color(a.r * r, a.g * g, a.b * b, a.a * al);

        internal static byte[] Render(IReadOnlyList<GUIDrawItem> items, int width, int height)
        {
            // Text always uses this one font file, or the library default when the file is
            // missing, at each item's size. Whatever font Unity's GUI skin or style would choose
            // is ignored.
            typeface ??= File.Exists(FontPath) ? SKTypeface.FromFile(FontPath) : SKTypeface.Default;
            using var surface = SKSurface.Create(new SKImageInfo(width, height, SKColorType.Rgba8888, SKAlphaType.Premul));
            var canvas = surface.Canvas;
            // The background is a fixed dark colour, not the camera's clear colour that a Unity
            // screenshot would show.
            canvas.Clear(new SKColor(18, 22, 28));
            using var fill = new SKPaint { Style = SKPaintStyle.Fill, IsAntialias = true };
            using var stroke = new SKPaint { Style = SKPaintStyle.Stroke, IsAntialias = true, StrokeWidth = 1.5f };
            using var textPaint = new SKPaint { Style = SKPaintStyle.Fill, IsAntialias = true };
            // Lower GUI.depth draws on top, as in Unity; same depth keeps drawing order.
            foreach (var item in items.OrderByDescending(i => i.depth))
            {
                Matrix4x4 m = item.matrix; Rect lr = item.localRect;
                float fade = item.enabled ? 1f : 0.5f;
                canvas.Save();
                canvas.SetMatrix(new SKMatrix(m.m00, m.m01, m.m03, m.m10, m.m11, m.m13, 0, 0, 1));
                var r = SKRect.Create(lr.x, lr.y, lr.width, lr.height);
                switch (item.kind)
                {
                    case GUIDrawKind.DrawTexture: DrawTexture(canvas, fill, r, item.texture, item.color, fade); break;
                    // Boxes and buttons are drawn as flat rectangles with tints fixed in code,
                    // instead of the GUI skin's textures that Unity uses. Disabled items are drawn
                    // at half alpha.
                    case GUIDrawKind.Box:
                        fill.Color = Sk(Mul(item.color, .1f, .1f, .1f, .7f), fade); canvas.DrawRect(r, fill);
                        stroke.Color = Sk(Mul(item.color, .55f, .55f, .55f, 1f), fade); canvas.DrawRect(r, stroke); break;
                    case GUIDrawKind.Button:
                        fill.Color = Sk(Mul(item.color, .2f, .23f, .27f, .92f), fade); canvas.DrawRect(r, fill);
                        stroke.Color = Sk(Mul(item.color, .75f, .8f, .85f, 1f), fade); canvas.DrawRect(r, stroke); break;
                }
                if (item.kind != GUIDrawKind.DrawTexture && !string.IsNullOrEmpty(item.text))
                {
                    textPaint.Color = Sk(item.color, fade);
                    DrawText(canvas, textPaint, r, item);
                }
                canvas.Restore();
            }
            using var image = surface.Snapshot();
            using var pixmap = image.PeekPixels();
            using var data = pixmap.Encode(new SKPngEncoderOptions(SKPngEncoderFilterFlags.Sub, 1));
            return data.ToArray();
        }

        static void DrawTexture(SKCanvas canvas, SKPaint fill, SKRect r, Texture texture, Color tint, float fade)
        {
            if (texture == null) return;
            Color32[] px = texture is Texture2D t2 ? t2.GetPixels32() : null;
            int w = texture.width, h = texture.height;
            bool solid = px == null || w <= 0 || h <= 0 || px.Length < w * h;
            if (!solid)
            {
                solid = true;
                for (int i = 0; i < px.Length && solid; i++) solid = px[i].r == 255 && px[i].g == 255 && px[i].b == 255 && px[i].a == 255;
            }
            if (solid) { fill.Color = Sk(tint, fade); canvas.DrawRect(r, fill); return; }
            using var bitmap = new SKBitmap(new SKImageInfo(w, h, SKColorType.Rgba8888, SKAlphaType.Unpremul));
            var bytes = new byte[w * h * 4];
            float tr = tint.r, tg = tint.g, tb = tint.b, ta = tint.a * fade;
            for (int y = 0; y < h; y++)
                for (int x = 0; x < w; x++)
                {
                    var c = px[(h - 1 - y) * w + x]; int o = (y * w + x) * 4; // texture rows run bottom-up
                    bytes[o] = (byte)(c.r * tr); bytes[o + 1] = (byte)(c.g * tg); bytes[o + 2] = (byte)(c.b * tb); bytes[o + 3] = (byte)(c.a * Math.Clamp(ta, 0f, 1f));
                }
            System.Runtime.InteropServices.Marshal.Copy(bytes, 0, bitmap.GetPixels(), bytes.Length);
            using var img = SKImage.FromBitmap(bitmap);
            canvas.DrawImage(img, r, new SKSamplingOptions(texture.filterMode == FilterMode.Point ? SKFilterMode.Nearest : SKFilterMode.Linear));
        }

        static void DrawText(SKCanvas canvas, SKPaint paint, SKRect r, GUIDrawItem item)
        {
            using var font = new SKFont(typeface, item.fontSize);
            const float pad = 3f;
            var lines = new List<string>();
            foreach (var raw in item.text.Replace("\r", "").Split('\n'))
            {
                if (!item.wordWrap || font.MeasureText(raw) <= r.Width - 2 * pad) { lines.Add(raw); continue; }
                string line = "";
                foreach (var word in raw.Split(' '))
                {
                    string next = line.Length == 0 ? word : line + " " + word;
                    if (line.Length > 0 && font.MeasureText(next) > r.Width - 2 * pad) { lines.Add(line); line = word; }
                    else line = next;
                }
                lines.Add(line);
            }
            float spacing = font.Spacing, ascent = -font.Metrics.Ascent, total = lines.Count * spacing;
            bool centred = item.kind != GUIDrawKind.Label;
            float top = item.kind == GUIDrawKind.Button ? r.MidY - total / 2f : r.Top + pad;
            canvas.ClipRect(r);
            for (int i = 0; i < lines.Count; i++)
            {
                float baseline = top + i * spacing + ascent;
                if (centred) canvas.DrawText(lines[i], r.MidX, baseline, SKTextAlign.Center, font, paint);
                else canvas.DrawText(lines[i], r.Left + pad, baseline, SKTextAlign.Left, font, paint);
            }
        }
    }
}
