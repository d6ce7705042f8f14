// Stand-in for the Unity engine's textures and immediate drawing (Texture, Texture2D,
// RenderTexture, Graphics, GL): textures hold pixels, and the renderer stand-in draws a texture
// into the render target by nearest-neighbour scaling.
using System;

namespace UnityEngine
{
    public enum FilterMode { Point, Bilinear, Trilinear }
    public enum TextureFormat { ARGB32 = 5, RGBA32 = 4 }

    public class Texture : Object
    {
        internal Color32[] pixels = new Color32[0];
        internal int w, h;
        public int width => w;
        public int height => h;
        public FilterMode filterMode { get; set; }

        internal Color32 Sample(float u, float v) =>
            pixels[Math.Min(h - 1, (int)(v * h)) * w + Math.Min(w - 1, (int)(u * w))];
    }

    public class Texture2D : Texture
    {
        public Texture2D(int width, int height, TextureFormat format = TextureFormat.RGBA32, bool mipChain = true)
        {
            w = width; h = height;
            pixels = new Color32[width * height];
        }

        public Color32[] GetPixels32() => (Color32[])pixels.Clone();
        public void SetPixels32(Color32[] colors) { pixels = (Color32[])colors.Clone(); }

        public bool Resize(int width, int height)
        {
            w = width; h = height;
            pixels = new Color32[width * height];
            return true;
        }

        public void Apply() { }
        public void Apply(bool updateMipmaps) { }

        /// <summary>Copies pixels from the active render target; y counts from the bottom.</summary>
        public void ReadPixels(Rect source, int destX, int destY, bool recalculateMipMaps = true)
        {
            RenderTexture src = RenderTexture.active;
            if (src == null) return;
            for (int y = 0; y < (int)source.height; y++)
                for (int x = 0; x < (int)source.width; x++)
                {
                    int sx = (int)source.x + x, sy = (int)source.y + y, dx = destX + x, dy = destY + y;
                    if (sx < src.w && sy < src.h && dx < w && dy < h) pixels[dy * w + dx] = src.pixels[sy * src.w + sx];
                }
        }
    }

    public class RenderTexture : Texture
    {
        public RenderTexture(int width, int height, int depth)
        {
            w = width; h = height;
            pixels = new Color32[width * height];
        }

        public static RenderTexture active { get; set; }
    }

    public static class Graphics
    {
        internal static RenderTexture target;
        public static void SetRenderTarget(RenderTexture rt) { target = rt; }

        /// <summary>Draws the texture upright into the screen rect, given in GL.LoadPixelMatrix's coordinates (by
        /// default the target's pixels, (0,0) at the top left); the rect's y is the texture's top edge.</summary>
        public static void DrawTexture(Rect screenRect, Texture texture)
        {
            RenderTexture rt = target ?? RenderTexture.active;
            if (rt == null || texture.w == 0 || texture.h == 0) return;
            float[] m = GL.pixelMatrix ?? new float[] { 0, rt.w, rt.h, 0 };
            for (int y = 0; y < rt.h; y++)
                for (int x = 0; x < rt.w; x++)
                {
                    float px = m[0] + (x + 0.5f) / rt.w * (m[1] - m[0]), py = m[2] + (y + 0.5f) / rt.h * (m[3] - m[2]);
                    float u = (px - screenRect.x) / screenRect.width, v = 1 - (py - screenRect.y) / screenRect.height;
                    if (u >= 0 && u < 1 && v > 0 && v <= 1) rt.pixels[y * rt.w + x] = texture.Sample(u, v);
                }
        }
    }

    public static class GL
    {
        /// <summary>Left, right, bottom and top of the render target in drawing coordinates; null: its pixels.</summary>
        internal static float[] pixelMatrix;
        public static void LoadPixelMatrix(float left, float right, float bottom, float top) { pixelMatrix = new[] { left, right, bottom, top }; }

        public static void Clear(bool clearDepth, bool clearColor, Color backgroundColor)
        {
            RenderTexture rt = Graphics.target ?? RenderTexture.active;
            if (clearColor && rt != null) for (int i = 0; i < rt.pixels.Length; i++) rt.pixels[i] = backgroundColor;
        }
    }
}
