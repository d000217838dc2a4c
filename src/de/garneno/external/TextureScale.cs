using System.Collections.Generic;
using System.Threading.Tasks;
using UnityEngine;

namespace de.garneno.external
{
    /// <summary>
    /// Resizes a Texture2D in place with bilinear filtering. Each resize gets an id from
    /// NextResizeIndex, and progress[id] turns true once the texture holds the new pixels, so a
    /// coroutine can poll for it.
    /// </summary>
    public static class TextureScale
    {
        private static readonly object progressLock = new object();

        /// <summary>
        /// One entry per id handed out by NextResizeIndex; false until that resize is applied.
        /// </summary>
        public static List<bool> progress = new List<bool>();

        /// <summary>
        /// Reserves a new progress slot and returns its id. Every read reserves another slot.
        /// </summary>
        public static int NextResizeIndex
        {
            get
            {
                lock (progressLock)
                {
                    progress.Add(false);
                    return progress.Count - 1;
                }
            }
        }

        /// <summary>
        /// Texture calls stay on the calling (main) thread; only the pixel maths is spread over
        /// worker threads, one output row per work item. The texture keeps its format.
        /// </summary>
        public static void Bilinear(Texture2D tex, int newWidth, int newHeight, int id)
        {
            lock (progressLock)
            {
                while (progress.Count <= id)
                {
                    progress.Add(false);
                }
                progress[id] = false;
            }

            int width = tex.width;
            int height = tex.height;
            Color32[] source = tex.GetPixels32();
            Color32[] target = new Color32[newWidth * newHeight];

            // Pixel centres are mapped onto each other, so a halved texture samples between each
            // pair of source pixels.
            float ratioX = (float)width / newWidth;
            float ratioY = (float)height / newHeight;

            Parallel.For(0, newHeight, y =>
            {
                float sy = Mathf.Clamp((y + 0.5f) * ratioY - 0.5f, 0f, height - 1);
                int y0 = (int)sy;
                int y1 = Mathf.Min(y0 + 1, height - 1);
                float fy = sy - y0;

                for (int x = 0; x < newWidth; x++)
                {
                    float sx = Mathf.Clamp((x + 0.5f) * ratioX - 0.5f, 0f, width - 1);
                    int x0 = (int)sx;
                    int x1 = Mathf.Min(x0 + 1, width - 1);
                    float fx = sx - x0;

                    Color32 bottom = Lerp(source[y0 * width + x0], source[y0 * width + x1], fx);
                    Color32 top = Lerp(source[y1 * width + x0], source[y1 * width + x1], fx);
                    target[y * newWidth + x] = Lerp(bottom, top, fy);
                }
            });

            tex.Resize(newWidth, newHeight);
            tex.SetPixels32(target);
            tex.Apply();

            lock (progressLock)
            {
                progress[id] = true;
            }
        }

        /// <summary>
        /// Channel-wise blend rounded to the nearest byte; t = 0 gives a, t = 1 gives b.
        /// </summary>
        private static Color32 Lerp(Color32 a, Color32 b, float t)
        {
            return new Color32(
                (byte)(a.r + (b.r - a.r) * t + 0.5f),
                (byte)(a.g + (b.g - a.g) * t + 0.5f),
                (byte)(a.b + (b.b - a.b) * t + 0.5f),
                (byte)(a.a + (b.a - a.a) * t + 0.5f));
        }
    }
}
