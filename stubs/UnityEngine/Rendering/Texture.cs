// Stand-in for UnityEngine.Texture, Texture2D, Texture2DArray, RenderTexture and the texture enums: CPU-side Color32 pixels (row 0 at the bottom), PNG/JPG through System.Drawing.
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Runtime.InteropServices;

namespace UnityEngine
{
    public enum TextureFormat
    {
        Alpha8 = 1, ARGB4444 = 2, RGB24 = 3, RGBA32 = 4, ARGB32 = 5, RGB565 = 7, R16 = 9, DXT1 = 10, DXT5 = 12,
        RGBA4444 = 13, BGRA32 = 14, RHalf = 15, RGHalf = 16, RGBAHalf = 17, RFloat = 18, RGFloat = 19, RGBAFloat = 20,
        YUY2 = 21, BC4 = 26, BC5 = 27, BC6H = 24, BC7 = 25, DXT1Crunched = 28, DXT5Crunched = 29,
        ETC_RGB4 = 34, ETC2_RGB = 45, ETC2_RGBA1 = 46, ETC2_RGBA8 = 47, ASTC_4x4 = 48, RG16 = 62, R8 = 63
    }
    public enum TextureWrapMode { Repeat = 0, Clamp = 1, Mirror = 2, MirrorOnce = 3 }
    public enum FilterMode { Point = 0, Bilinear = 1, Trilinear = 2 }

    public partial class Texture : Object
    {
        public virtual int width { get { return 0; } set { } }
        public virtual int height { get { return 0; } set { } }
        public TextureWrapMode wrapMode { get; set; }
        public FilterMode filterMode { get; set; } = FilterMode.Bilinear;
        public virtual int mipmapCount { get { return 1; } }

        internal static int MipCount(int w, int h) { int n = 1; while (w > 1 || h > 1) { w = Math.Max(1, w / 2); h = Math.Max(1, h / 2); n++; } return n; }
        internal static Color32[] ToColor32(Color[] c) { var r = new Color32[c.Length]; for (int i = 0; i < c.Length; i++) r[i] = c[i]; return r; }
        internal static Color[] ToColor(Color32[] c) { var r = new Color[c.Length]; for (int i = 0; i < c.Length; i++) r[i] = c[i]; return r; }
        internal static Color32[] Blank(int n) { var r = new Color32[n]; for (int i = 0; i < n; i++) r[i] = new Color32(0, 0, 0, 255); return r; }

        // Copies a block of rows (row 0 at the bottom) between pixel buffers, clipped to both.
        internal static void Blit(Color32[] src, int sw, int sh, int sx, int sy, int w, int h, Color32[] dst, int dw, int dh, int dx, int dy)
        {
            for (int y = 0; y < h; y++)
                for (int x = 0; x < w; x++)
                {
                    int fx = sx + x, fy = sy + y, tx = dx + x, ty = dy + y;
                    if (fx < 0 || fy < 0 || fx >= sw || fy >= sh || tx < 0 || ty < 0 || tx >= dw || ty >= dh) continue;
                    dst[ty * dw + tx] = src[fy * sw + fx];
                }
        }
    }

    public partial class Texture2D : Texture
    {
        int w, h;
        internal Color32[] pixels;
        bool mipChain;

        public Texture2D(int width, int height) : this(width, height, TextureFormat.RGBA32, true) { }
        public Texture2D(int width, int height, TextureFormat textureFormat, bool mipChain) : this(width, height, textureFormat, mipChain, false) { }
        /// <summary>
        /// The linear flag is ignored here, and pixels are plain Color32 in every format; Unity
        /// uses it to pick a linear or sRGB texture.
        /// </summary>
        public Texture2D(int width, int height, TextureFormat textureFormat, bool mipChain, bool linear)
        {
            w = width; h = height; format = textureFormat; this.mipChain = mipChain;
            pixels = new Color32[w * h];
            for (int i = 0; i < pixels.Length; i++) pixels[i] = new Color32(205, 205, 205, 205);
            if (format == TextureFormat.RGB24) ForceOpaque();
        }

        public override int width { get { return w; } set { throw new NotSupportedException("Texture2D.width cannot be set"); } }
        public override int height { get { return h; } set { throw new NotSupportedException("Texture2D.height cannot be set"); } }
        public TextureFormat format { get; private set; }
        public override int mipmapCount { get { return mipChain ? MipCount(w, h) : 1; } }

        void ForceOpaque() { if (format != TextureFormat.RGB24 && format != TextureFormat.RGB565) return; for (int i = 0; i < pixels.Length; i++) pixels[i].a = 255; }

        /// <summary>
        /// Out-of-range coordinates are always clamped to the edge here, whatever wrapMode is;
        /// Unity follows wrapMode and repeats them under Repeat.
        /// </summary>
        public Color GetPixel(int x, int y) { return pixels[Mathf.Clamp(y, 0, h - 1) * w + Mathf.Clamp(x, 0, w - 1)]; }
        public Color[] GetPixels(int miplevel) { return ToColor(Mip(miplevel)); }
        public Color32[] GetPixels32() { return GetPixels32(0); }
        public Color32[] GetPixels32(int miplevel) { return (Color32[])Mip(miplevel).Clone(); }

        // Level 0 is the stored image; smaller levels are box-filtered from it on request.
        Color32[] Mip(int level)
        {
            if (level == 0) return pixels;
            if (level < 0 || level >= mipmapCount) throw new ArgumentException("Invalid mip level " + level);
            Color32[] src = pixels; int sw = w, sh = h;
            // Each call rebuilds the level from the current level-0 pixels, so smaller levels
            // follow SetPixels32 even without Apply; in Unity a level changes only when it is
            // written or when Apply regenerates the mipmaps.
            for (int l = 0; l < level; l++)
            {
                int nw = Math.Max(1, sw / 2), nh = Math.Max(1, sh / 2);
                var dst = new Color32[nw * nh];
                for (int y = 0; y < nh; y++)
                    for (int x = 0; x < nw; x++)
                    {
                        int r = 0, g = 0, b = 0, a = 0, n = 0;
                        for (int dy = 0; dy < 2; dy++)
                            for (int dx = 0; dx < 2; dx++)
                            {
                                int px = Math.Min(sw - 1, x * 2 + dx), py = Math.Min(sh - 1, y * 2 + dy);
                                Color32 c = src[py * sw + px]; r += c.r; g += c.g; b += c.b; a += c.a; n++;
                            }
                        dst[y * nw + x] = new Color32((byte)(r / n), (byte)(g / n), (byte)(b / n), (byte)(a / n));
                    }
                src = dst; sw = nw; sh = nh;
            }
            return src;
        }

        public void SetPixels32(Color32[] colors) { SetPixels32(colors, 0); }
        public void SetPixels32(Color32[] colors, int miplevel)
        {
            // Writes to any level but 0 are dropped silently in this stub, unlike Unity, which
            // stores them in that mip level.
            if (miplevel != 0) return;
            if (colors.Length < pixels.Length) throw new ArgumentException("Array size must be at least width*height");
            Array.Copy(colors, pixels, pixels.Length); ForceOpaque();
        }

        /// <summary>
        /// Empty in this stub, as there is no GPU copy; Unity uploads the pixels and by default
        /// regenerates the mip levels.
        /// </summary>
        public void Apply() { }

        public bool Resize(int width, int height)
        {
            w = width; h = height;
            // The new buffer is all zero, so it is transparent black; Unity leaves the contents
            // undefined after a resize.
            pixels = new Color32[w * h];
            return true;
        }

        // Reads from RenderTexture.active, or from the screen stand-in when none is active.
        public void ReadPixels(Rect source, int destX, int destY)
        {
            RenderTexture rt = RenderTexture.active;
            Color32[] src; int sw, sh;
            if (rt != null) { src = rt.Pixels; sw = rt.width; sh = rt.height; }
            else { src = RenderTexture.ScreenPixels(out sw, out sh); }
            Blit(src, sw, sh, (int)source.x, (int)source.y, (int)source.width, (int)source.height, pixels, w, h, destX, destY);
            ForceOpaque();
        }

        public byte[] EncodeToPNG() { return Encode(ImageFormat.Png); }

        byte[] Encode(ImageFormat fmt)
        {
            using (var bmp = new Bitmap(w, h, PixelFormat.Format32bppArgb))
            {
                var data = bmp.LockBits(new System.Drawing.Rectangle(0, 0, w, h), ImageLockMode.WriteOnly, PixelFormat.Format32bppArgb);
                var row = new byte[w * 4];
                for (int y = 0; y < h; y++)
                {
                    int src = (h - 1 - y) * w; // image row 0 is the top, Unity's row 0 the bottom
                    for (int x = 0; x < w; x++)
                    {
                        Color32 c = pixels[src + x];
                        row[x * 4] = c.b; row[x * 4 + 1] = c.g; row[x * 4 + 2] = c.r; row[x * 4 + 3] = c.a;
                    }
                    Marshal.Copy(row, 0, data.Scan0 + y * data.Stride, row.Length);
                }
                bmp.UnlockBits(data);
                using (var ms = new MemoryStream()) { bmp.Save(ms, fmt); return ms.ToArray(); }
            }
        }

        public bool LoadImage(byte[] data)
        {
            if (data == null || data.Length == 0) return false;
            try
            {
                using (var ms = new MemoryStream(data))
                using (var img = new Bitmap(ms))
                using (var bmp = new Bitmap(img.Width, img.Height, PixelFormat.Format32bppArgb))
                {
                    using (var g = System.Drawing.Graphics.FromImage(bmp)) { g.CompositingMode = System.Drawing.Drawing2D.CompositingMode.SourceCopy; g.DrawImage(img, 0, 0, img.Width, img.Height); }
                    int nw = bmp.Width, nh = bmp.Height;
                    var px = new Color32[nw * nh];
                    var bd = bmp.LockBits(new System.Drawing.Rectangle(0, 0, nw, nh), ImageLockMode.ReadOnly, PixelFormat.Format32bppArgb);
                    var row = new byte[nw * 4];
                    for (int y = 0; y < nh; y++)
                    {
                        Marshal.Copy(bd.Scan0 + y * bd.Stride, row, 0, row.Length);
                        int dst = (nh - 1 - y) * nw;
                        for (int x = 0; x < nw; x++) px[dst + x] = new Color32(row[x * 4 + 2], row[x * 4 + 1], row[x * 4], row[x * 4 + 3]);
                    }
                    bmp.UnlockBits(bd);
                    bool png = data.Length > 4 && data[0] == 0x89 && data[1] == 0x50;
                    w = nw; h = nh; pixels = px;
                    format = png ? TextureFormat.RGBA32 : TextureFormat.RGB24;
                    ForceOpaque();
                    return true;
                }
            }
            catch (Exception) { return false; }
        }
    }

    public partial class Texture2DArray : Texture
    {
        readonly int w, h;
        readonly Color32[][] slices;
        readonly bool mipChain;

        public Texture2DArray(int width, int height, int depth, TextureFormat textureFormat, bool mipChain, bool linear)
        {
            w = width; h = height; format = textureFormat; this.mipChain = mipChain;
            slices = new Color32[depth][];
            for (int i = 0; i < depth; i++) slices[i] = new Color32[w * h];
        }

        public override int width { get { return w; } set { throw new NotSupportedException(); } }
        public override int height { get { return h; } set { throw new NotSupportedException(); } }
        public int depth { get { return slices.Length; } }
        public TextureFormat format { get; private set; }
        public override int mipmapCount { get { return mipChain ? MipCount(w, h) : 1; } }

        public void SetPixels(Color[] colors, int arrayElement) { SetPixels32(ToColor32(colors), arrayElement, 0); }
        public void SetPixels32(Color32[] colors, int arrayElement, int miplevel)
        {
            // Levels other than 0 are dropped here as well, while Unity writes them to that mip
            // level of the slice.
            if (miplevel != 0) return;
            if (colors.Length != w * h) throw new ArgumentException("Texture2DArray.SetPixels: array size " + colors.Length + " does not match " + w + "x" + h);
            Array.Copy(colors, slices[arrayElement], colors.Length);
        }

        public void Apply() { }
    }

    public partial class RenderTexture : Texture
    {
        int w, h;
        Color32[] pixels;
        static Color32[] screenPixels;

        public RenderTexture(int width, int height, int depth) { w = width; h = height; this.depth = depth; }

        static RenderTexture s_active;
        public static RenderTexture active { get { return s_active; } set { RenderingReset.Hook(); s_active = value; } }
        public override int width { get { return w; } set { w = value; pixels = null; } }
        public override int height { get { return h; } set { h = value; pixels = null; } }
        public int depth { get; set; }

        internal Color32[] Pixels { get { if (pixels == null || pixels.Length != w * h) pixels = Blank(w * h); return pixels; } }

        /// <summary>
        /// Allocates nothing and always reports success; the CPU buffer appears on first use of
        /// Pixels as blank black and is replaced whenever width or height changes, while Unity
        /// creates the GPU resource here.
        /// </summary>
        public bool Create() { return true; }

        // Stand-in only: the host sets the screen's content (Screen.width x Screen.height, row 0 at the bottom);
        // null or a wrong size gives a blank black screen.
        public static void SetScreenPixels(Color32[] colors) { RenderingReset.Hook(); screenPixels = colors == null ? null : (Color32[])colors.Clone(); }

        internal static void ResetState() { s_active = null; screenPixels = null; }

        internal static Color32[] ScreenPixels(out int sw, out int sh)
        {
            sw = Screen.width; sh = Screen.height;
            if (screenPixels == null || screenPixels.Length != sw * sh) return Blank(sw * sh);
            return screenPixels;
        }
    }
}

namespace UnityEngine
{
    // Clears the rendering stand-ins' static state when the host resets the engine (hooked on first use).
    internal static class RenderingReset
    {
        static bool hooked;
        internal static void Hook()
        {
            if (hooked) return;
            hooked = true;
            EngineHost.OnReset += () => { RenderTexture.ResetState(); WebCamTexture.ResetState(); };
        }
    }
}
