/*
 * Extension methods that rescale, rotate and flip Texture2D images. Scaling draws the source onto
 * a temporary RenderTexture on the GPU and reads the result back with ReadPixels. Rotation and
 * flipping rearrange the Color32 array on the CPU, which needs a readable texture.
 */
using UnityEngine;

namespace MivoNor.Utils
{
    public static class TextureUtils
    {

        // Scale Texture
        public static Texture2D CreateScaledTexture(this Texture2D src, int width, int height, FilterMode mode = FilterMode.Trilinear)
        {
            Rect texR = new Rect(0, 0, width, height);
            // The helper leaves the new RenderTexture bound as render target. It is made active
            // for ReadPixels, which copies from the active one, then unbound and destroyed. src
            // keeps its size, but its filterMode is changed.
            RenderTexture currentRT = ScaleTextureOverGpu(src, width, height, mode);
            Texture2D tex = new Texture2D(width, height, TextureFormat.ARGB32, true);
            tex.Resize(width, height);
            RenderTexture.active = currentRT;
            tex.ReadPixels(texR, 0, 0, true);
            RenderTexture.active = null;
            Object.Destroy(currentRT);
            tex.Apply(true);
            return tex;
        }

        public static void ScaleTexture(this Texture2D tex, int width, int height, FilterMode mode = FilterMode.Trilinear)
        {
            Rect texR = new Rect(0, 0, width, height);
            RenderTexture currentRT = ScaleTextureOverGpu(tex, width, height, mode);
            // Resized first so the texture can hold the full new size that ReadPixels writes. The
            // texture's format is kept.
            tex.Resize(width, height);
            RenderTexture.active = currentRT;
            tex.ReadPixels(texR, 0, 0, true);
            RenderTexture.active = null;
            Object.Destroy(currentRT);
            tex.Apply(true);
        }

        //rotate texture counter clockwise
        public static void RotateTexture(this Texture2D tex, int counterClockwiseDegrees)
        {
            // Into 0..359, so a negative angle turns the same way as its positive equal.
            counterClockwiseDegrees = (counterClockwiseDegrees % 360 + 360) % 360;
            if (counterClockwiseDegrees % 360 == 0) return;

            // These hold the size after rotation, with width and height swapped for 90 and 270.
            // Example: a 4x2 texture turned 90 becomes 2x4, and its pixel at x 3, y 0 moves to x
            // 1, y 3, index 1 + 3 * 2 = 7.
            int oldWidth = (((counterClockwiseDegrees / 90) % 2 == 0) ? tex.width : tex.height);
            int oldHeight = (((counterClockwiseDegrees / 90) % 2 == 0) ? tex.height : tex.width);


            Color32[] oldTex = tex.GetPixels32();
            Color32[] newTex = new Color32[oldTex.Length];
            int multiples90 = counterClockwiseDegrees / 90;

            for (int y = 0; y < tex.height; y++)
            {
                for (int x = 0; x < tex.width; x++)
                {
                    int newX =
                        multiples90 == 2 ?
                        tex.width - x - 1 :                  //180
                        (multiples90 != 1 ? y : oldWidth - y - 1);  //90 or 270

                    int newY =
                        multiples90 == 2 ?
                        tex.height - y - 1 :                  //180
                        (multiples90 != 1 ? tex.width - x - 1 : x);  //90 or 270

                    newTex[newX + (newY * oldWidth)] = oldTex[x + (y * tex.width)];
                }
            }

            // The resize makes the dimensions match the reordered array before SetPixels32.
            tex.Resize(oldWidth, oldHeight);
            tex.SetPixels32(newTex);
            tex.Apply();
        }

        public static void FlipTextureVertically(this Texture2D tex)
        {
            Color32[] oldTex = tex.GetPixels32();
            Color32[] newTex = new Color32[oldTex.Length];
            for (int y = 0; y < tex.height; y++)
            {
                for (int x = 0; x < tex.width; x++)
                {
                    int newX = x;
                    // Row y moves to row height - y - 1, so in a 4-row texture rows 0 and 3 swap,
                    // as do rows 1 and 2.
                    int newY = tex.height - y - 1;
                    newTex[newX + (newY * tex.width)] = oldTex[x + (y * tex.width)];
                }
            }
            tex.SetPixels32(newTex);
            tex.Apply();
        }

        static RenderTexture ScaleTextureOverGpu(Texture2D src, int width, int height, FilterMode fmode)
        {
            src.filterMode = fmode;
            // Uploads the filter change and rebuilds mipmaps before the draw.
            src.Apply(true);
            RenderTexture rtt = new RenderTexture(width, height, 32);
            Graphics.SetRenderTarget(rtt);
            // The 0..1 pixel matrix makes the unit rectangle cover the whole target, so
            // DrawTexture stretches src to width by height with the chosen filter.
            GL.LoadPixelMatrix(0, 1, 1, 0);
            GL.Clear(true, true, new Color(0, 0, 0, 0));
            Graphics.DrawTexture(new Rect(0, 0, 1, 1), src);

            return rtt;
        }


    }
}
