// Stand-in for UnityEngine.Texture2D: a texture whose pixels are kept in memory. LoadImage and
// EncodeToPNG/EncodeToJPG go through System.Drawing (libgdiplus on Mono).
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Runtime.InteropServices;

namespace UnityEngine
{
    public partial class Texture2D : Texture
    {
        TextureFormat m_Format;
        int m_MipCount;

        public Texture2D(int width, int height) : this(width, height, TextureFormat.RGBA32, true, false) { }
        public Texture2D(int width, int height, TextureFormat textureFormat, bool mipChain) : this(width, height, textureFormat, mipChain, false) { }
        /// <summary>
        /// The linear argument is ignored here, whereas Unity uses it to mark the pixel data as
        /// linear rather than sRGB.
        /// </summary>
        public Texture2D(int width, int height, TextureFormat textureFormat, bool mipChain, bool linear)
        {
            m_Format = textureFormat;
            Allocate(width, height, default(Color));
            m_MipCount = mipChain ? MipLevels(width, height) : 1;
        }
        public Texture2D(int width, int height, TextureFormat textureFormat, int mipCount, bool linear)
        {
            m_Format = textureFormat;
            Allocate(width, height, default(Color));
            m_MipCount = Math.Max(1, mipCount);
        }

        static int MipLevels(int w, int h)
        {
            int n = 1, s = Math.Max(w, h);
            while (s > 1) { s >>= 1; n++; }
            return n;
        }

        public TextureFormat format { get { return m_Format; } }
        public override int mipmapCount { get { return m_MipCount; } }
        public bool alphaIsTransparency { get; set; }

        static Texture2D s_White, s_Black;
        public static Texture2D whiteTexture { get { if (s_White == null) { s_White = new Texture2D(4, 4, TextureFormat.RGBA32, false); s_White.Fill(Color.white); } return s_White; } }
        public static Texture2D blackTexture { get { if (s_Black == null) { s_Black = new Texture2D(4, 4, TextureFormat.RGBA32, false); s_Black.Fill(Color.black); } return s_Black; } }

        void Fill(Color c)
        {
            c = Round(c);
            for (int i = 0; i < m_Pixels.Length; i++) m_Pixels[i] = c;
        }

        // ---- format precision ----
        bool Is8Bit
        {
            get
            {
                switch (m_Format)
                {
                    case TextureFormat.RHalf: case TextureFormat.RGHalf: case TextureFormat.RGBAHalf:
                    case TextureFormat.RFloat: case TextureFormat.RGFloat: case TextureFormat.RGBAFloat:
                    case TextureFormat.RGB9e5Float: case TextureFormat.BC6H:
                        return false;
                    default:
                        return true;
                }
            }
        }

        internal Color Round(Color c)
        {
            switch (m_Format)
            {
                case TextureFormat.RGB24: case TextureFormat.RGB565: case TextureFormat.DXT1: case TextureFormat.ETC_RGB4: case TextureFormat.ETC2_RGB:
                    c.a = 1f; break;
                case TextureFormat.Alpha8:
                    c.r = c.g = c.b = 1f; break;
                case TextureFormat.R8: case TextureFormat.R16: case TextureFormat.RHalf: case TextureFormat.RFloat: case TextureFormat.BC4: case TextureFormat.EAC_R:
                    c.g = c.b = 0f; c.a = 1f; break;
                case TextureFormat.RG16: case TextureFormat.RGHalf: case TextureFormat.RGFloat: case TextureFormat.BC5:
                    c.b = 0f; c.a = 1f; break;
            }
            // Every format not listed in Is8Bit is stored at 8 bits per channel. R16, RGB565 and
            // the 4-bit formats therefore hold 8-bit steps, and the half formats keep full float
            // precision, whereas Unity stores each format at its own precision.
            if (Is8Bit) c = (Color)(Color32)c;
            return c;
        }

        internal override void PixelsChanged()
        {
            for (int i = 0; i < m_Pixels.Length; i++) m_Pixels[i] = Round(m_Pixels[i]);
        }

        // ---- pixels ----
        public Color GetPixel(int x, int y) { return Texel(x, y); }
        /// <summary>
        /// The mip level is ignored and level 0 is always read, unlike Unity, which reads the given
        /// mip level.
        /// </summary>
        public Color GetPixel(int x, int y, int mipLevel) { return Texel(x, y); }
        public Color GetPixelBilinear(float u, float v) { var f = filterMode; filterMode = FilterMode.Bilinear; var c = Sample(u, v); filterMode = f; return c; }
        public Color GetPixelBilinear(float u, float v, int mipLevel) { return GetPixelBilinear(u, v); }

        public void SetPixel(int x, int y, Color color)
        {
            // Coordinates outside the texture are dropped here, whereas Unity clamps or repeats
            // them according to the texture's wrap mode.
            if (x < 0 || y < 0 || x >= m_Width || y >= m_Height) return;
            m_Pixels[y * m_Width + x] = Round(color);
        }
        /// <summary>
        /// Writes to any mip level other than 0 do nothing here, whereas Unity writes to that
        /// level.
        /// </summary>
        public void SetPixel(int x, int y, Color color, int mipLevel) { if (mipLevel == 0) SetPixel(x, y, color); }

        public Color[] GetPixels() { return (Color[])m_Pixels.Clone(); }
        /// <summary>
        /// The mip level is ignored and the top level is always returned, unlike Unity.
        /// </summary>
        public Color[] GetPixels(int miplevel) { return GetPixels(); }
        public Color[] GetPixels(int x, int y, int blockWidth, int blockHeight) { return GetPixels(x, y, blockWidth, blockHeight, 0); }
        public Color[] GetPixels(int x, int y, int blockWidth, int blockHeight, int miplevel)
        {
            if (x < 0 || y < 0 || blockWidth < 0 || blockHeight < 0 || x + blockWidth > m_Width || y + blockHeight > m_Height)
                throw new ArgumentException("Texture rectangle is out of bounds");
            var result = new Color[blockWidth * blockHeight];
            for (int j = 0; j < blockHeight; j++)
                Array.Copy(m_Pixels, (y + j) * m_Width + x, result, j * blockWidth, blockWidth);
            return result;
        }

        public Color32[] GetPixels32() { return GetPixels32(0); }
        public Color32[] GetPixels32(int miplevel)
        {
            var result = new Color32[m_Pixels.Length];
            for (int i = 0; i < result.Length; i++) result[i] = m_Pixels[i];
            return result;
        }

        public void SetPixels(Color[] colors) { SetPixels(0, 0, m_Width, m_Height, colors, 0); }
        public void SetPixels(Color[] colors, int miplevel) { if (miplevel == 0) SetPixels(colors); }
        public void SetPixels(int x, int y, int blockWidth, int blockHeight, Color[] colors) { SetPixels(x, y, blockWidth, blockHeight, colors, 0); }
        public void SetPixels(int x, int y, int blockWidth, int blockHeight, Color[] colors, int miplevel)
        {
            // A non-zero mip level makes every SetPixels and SetPixels32 overload do nothing here,
            // unlike Unity, which writes to that mip level.
            if (miplevel != 0) return;
            if (colors == null) throw new ArgumentNullException("colors");
            if (x < 0 || y < 0 || blockWidth < 0 || blockHeight < 0 || x + blockWidth > m_Width || y + blockHeight > m_Height)
                throw new ArgumentException("Texture rectangle is out of bounds");
            if (colors.Length < blockWidth * blockHeight)
                throw new ArgumentException("Array size must be at least width*height");
            for (int j = 0; j < blockHeight; j++)
                for (int i = 0; i < blockWidth; i++)
                    m_Pixels[(y + j) * m_Width + x + i] = Round(colors[j * blockWidth + i]);
        }

        public void SetPixels32(Color32[] colors) { SetPixels32(0, 0, m_Width, m_Height, colors, 0); }
        public void SetPixels32(Color32[] colors, int miplevel) { if (miplevel == 0) SetPixels32(colors); }
        public void SetPixels32(int x, int y, int blockWidth, int blockHeight, Color32[] colors) { SetPixels32(x, y, blockWidth, blockHeight, colors, 0); }
        public void SetPixels32(int x, int y, int blockWidth, int blockHeight, Color32[] colors, int miplevel)
        {
            if (colors == null) throw new ArgumentNullException("colors");
            var c = new Color[colors.Length];
            for (int i = 0; i < c.Length; i++) c[i] = colors[i];
            SetPixels(x, y, blockWidth, blockHeight, c, miplevel);
        }

        /// <summary>Uploads to the GPU in Unity; the pixels here are already the texture's contents.</summary>
        public void Apply() { }
        public void Apply(bool updateMipmaps) { }
        /// <summary>
        /// No mip levels are generated, and makeNoLongerReadable is ignored, so the pixels stay
        /// readable. Unity frees its CPU copy when that flag is true.
        /// </summary>
        public void Apply(bool updateMipmaps, bool makeNoLongerReadable) { }
        /// <summary>
        /// The format and pixels stay unchanged here, unlike Unity, which converts the texture to a
        /// compressed format.
        /// </summary>
        public void Compress(bool highQuality) { }

        public bool Resize(int width, int height) { Allocate(width, height, default(Color)); return true; }
        public bool Resize(int width, int height, TextureFormat format, bool hasMipMap)
        {
            m_Format = format;
            m_MipCount = hasMipMap ? MipLevels(width, height) : 1;
            Allocate(width, height, default(Color));
            return true;
        }
        public bool Reinitialize(int width, int height) { return Resize(width, height); }
        public bool Reinitialize(int width, int height, TextureFormat format, bool hasMipMap) { return Resize(width, height, format, hasMipMap); }

        /// <summary>Reads a rectangle of RenderTexture.active (the screen when none is active) into this texture at (destX, destY).</summary>
        public void ReadPixels(Rect source, int destX, int destY) { ReadPixels(source, destX, destY, true); }
        public void ReadPixels(Rect source, int destX, int destY, bool recalculateMipMaps)
        {
            Texture src = RenderTexture.active;
            if (src == null) src = Camera.RenderScreen();
            int sx = (int)source.x, sy = (int)source.y, w = (int)source.width, h = (int)source.height;
            for (int j = 0; j < h; j++)
            {
                int ty = destY + j, yy = sy + j;
                if (ty < 0 || ty >= m_Height || yy < 0 || yy >= src.m_Height) continue;
                for (int i = 0; i < w; i++)
                {
                    int tx = destX + i, xx = sx + i;
                    if (tx < 0 || tx >= m_Width || xx < 0 || xx >= src.m_Width) continue;
                    m_Pixels[ty * m_Width + tx] = Round(src.m_Pixels[yy * src.m_Width + xx]);
                }
            }
        }

        // ---- raw data ----
        int BytesPerPixel
        {
            get
            {
                switch (m_Format)
                {
                    case TextureFormat.Alpha8: case TextureFormat.R8: return 1;
                    case TextureFormat.RGB24: return 3;
                    case TextureFormat.R16: case TextureFormat.RG16: case TextureFormat.RHalf: case TextureFormat.RGB565: case TextureFormat.ARGB4444: case TextureFormat.RGBA4444: return 2;
                    case TextureFormat.RFloat: case TextureFormat.RGHalf: return 4;
                    case TextureFormat.RGFloat: case TextureFormat.RGBAHalf: return 8;
                    case TextureFormat.RGBAFloat: return 16;
                    default: return 4;
                }
            }
        }

        /// <summary>
        /// Only the top mip level is written here. Formats with no case and a size other than 4
        /// bytes, such as RGB565 or the half formats, come out as zero bytes, and compressed
        /// formats come out as four RGBA bytes per pixel. Unity returns every mip level in the
        /// texture's own encoding.
        /// </summary>
        public byte[] GetRawTextureData()
        {
            int bpp = BytesPerPixel;
            var data = new byte[m_Pixels.Length * bpp];
            for (int i = 0; i < m_Pixels.Length; i++)
            {
                Color c = m_Pixels[i];
                Color32 b = c;
                int o = i * bpp;
                switch (m_Format)
                {
                    case TextureFormat.Alpha8: data[o] = b.a; break;
                    case TextureFormat.R8: data[o] = b.r; break;
                    case TextureFormat.RG16: data[o] = b.r; data[o + 1] = b.g; break;
                    case TextureFormat.R16: BitConverter.GetBytes((ushort)Math.Round(Mathf.Clamp01(c.r) * 65535f)).CopyTo(data, o); break;
                    case TextureFormat.RGB24: data[o] = b.r; data[o + 1] = b.g; data[o + 2] = b.b; break;
                    case TextureFormat.ARGB32: data[o] = b.a; data[o + 1] = b.r; data[o + 2] = b.g; data[o + 3] = b.b; break;
                    case TextureFormat.BGRA32: data[o] = b.b; data[o + 1] = b.g; data[o + 2] = b.r; data[o + 3] = b.a; break;
                    case TextureFormat.RFloat: BitConverter.GetBytes(c.r).CopyTo(data, o); break;
                    case TextureFormat.RGFloat: BitConverter.GetBytes(c.r).CopyTo(data, o); BitConverter.GetBytes(c.g).CopyTo(data, o + 4); break;
                    case TextureFormat.RGBAFloat: for (int k = 0; k < 4; k++) BitConverter.GetBytes(c[k]).CopyTo(data, o + 4 * k); break;
                    default: if (bpp == 4) { data[o] = b.r; data[o + 1] = b.g; data[o + 2] = b.b; data[o + 3] = b.a; } break;
                }
            }
            return data;
        }

        public void LoadRawTextureData(byte[] data)
        {
            int bpp = BytesPerPixel;
            // Only enough data for the top level is required, whereas Unity expects data for the
            // whole mip chain. Formats with no case that are not 4 bytes wide load as clear.
            if (data == null || data.Length < m_Pixels.Length * bpp)
                throw new UnityException("LoadRawTextureData: not enough data provided (will result in overread).");
            for (int i = 0; i < m_Pixels.Length; i++)
            {
                int o = i * bpp;
                Color c;
                switch (m_Format)
                {
                    case TextureFormat.Alpha8: c = new Color32(255, 255, 255, data[o]); break;
                    case TextureFormat.R8: c = new Color32(data[o], 0, 0, 255); break;
                    case TextureFormat.RG16: c = new Color32(data[o], data[o + 1], 0, 255); break;
                    case TextureFormat.R16: c = new Color(BitConverter.ToUInt16(data, o) / 65535f, 0f, 0f, 1f); break;
                    case TextureFormat.RGB24: c = new Color32(data[o], data[o + 1], data[o + 2], 255); break;
                    case TextureFormat.ARGB32: c = new Color32(data[o + 1], data[o + 2], data[o + 3], data[o]); break;
                    case TextureFormat.BGRA32: c = new Color32(data[o + 2], data[o + 1], data[o], data[o + 3]); break;
                    case TextureFormat.RFloat: c = new Color(BitConverter.ToSingle(data, o), 0f, 0f, 1f); break;
                    case TextureFormat.RGFloat: c = new Color(BitConverter.ToSingle(data, o), BitConverter.ToSingle(data, o + 4), 0f, 1f); break;
                    case TextureFormat.RGBAFloat: c = new Color(BitConverter.ToSingle(data, o), BitConverter.ToSingle(data, o + 4), BitConverter.ToSingle(data, o + 8), BitConverter.ToSingle(data, o + 12)); break;
                    default: c = bpp == 4 ? (Color)new Color32(data[o], data[o + 1], data[o + 2], data[o + 3]) : Color.clear; break;
                }
                m_Pixels[i] = Round(c);
            }
        }
        public void LoadRawTextureData(IntPtr data, int size)
        {
            var bytes = new byte[size];
            Marshal.Copy(data, bytes, 0, size);
            LoadRawTextureData(bytes);
        }

        // ---- image files ----
        /// <summary>Decodes PNG/JPG (any format System.Drawing reads); the texture takes the image's size, JPG as RGB24, others as ARGB32.</summary>
        public bool LoadImage(byte[] data) { return LoadImage(data, false); }
        /// <summary>
        /// markNonReadable is ignored, so the texture stays readable, unlike Unity.
        /// </summary>
        public bool LoadImage(byte[] data, bool markNonReadable)
        {
            if (data == null || data.Length == 0) return false;
            Color32[] pixels;
            int w, h;
            bool isJpeg = data.Length > 2 && data[0] == 0xFF && data[1] == 0xD8;
            try
            {
                ImageCodec.Decode(data, out w, out h, out pixels);
            }
            catch (Exception)
            {
                return false;
            }
            m_Format = isJpeg ? TextureFormat.RGB24 : TextureFormat.ARGB32;
            Allocate(w, h, default(Color));
            m_MipCount = m_MipCount > 1 ? MipLevels(w, h) : 1;
            for (int i = 0; i < pixels.Length; i++) m_Pixels[i] = Round(pixels[i]);
            return true;
        }

        public byte[] EncodeToPNG() { return ImageCodec.Encode(this, ImageFormat.Png, 100); }
        public byte[] EncodeToJPG() { return EncodeToJPG(75); }
        public byte[] EncodeToJPG(int quality) { return ImageCodec.Encode(this, ImageFormat.Jpeg, Mathf.Clamp(quality, 1, 100)); }
    }

    public static partial class ImageConversion
    {
        public static bool LoadImage(this Texture2D tex, byte[] data, bool markNonReadable) { return tex.LoadImage(data, markNonReadable); }
        public static bool LoadImage(this Texture2D tex, byte[] data) { return tex.LoadImage(data); }
        public static byte[] EncodeToPNG(this Texture2D tex) { return tex.EncodeToPNG(); }
        public static byte[] EncodeToJPG(this Texture2D tex) { return tex.EncodeToJPG(); }
        public static byte[] EncodeToJPG(this Texture2D tex, int quality) { return tex.EncodeToJPG(quality); }
    }

    /// <summary>PNG/JPG through System.Drawing. Bitmaps are top-down; textures are bottom-up.</summary>
    internal static class ImageCodec
    {
        internal static void Decode(byte[] data, out int w, out int h, out Color32[] pixels)
        {
            using (var ms = new MemoryStream(data))
            using (var img = System.Drawing.Image.FromStream(ms))
            using (var bmp = new Bitmap(img.Width, img.Height, PixelFormat.Format32bppArgb))
            {
                using (var g = System.Drawing.Graphics.FromImage(bmp))
                {
                    g.CompositingMode = System.Drawing.Drawing2D.CompositingMode.SourceCopy;
                    g.DrawImage(img, new System.Drawing.Rectangle(0, 0, img.Width, img.Height));
                }
                w = bmp.Width;
                h = bmp.Height;
                var bd = bmp.LockBits(new System.Drawing.Rectangle(0, 0, w, h), ImageLockMode.ReadOnly, PixelFormat.Format32bppArgb);
                var row = new byte[w * 4];
                pixels = new Color32[w * h];
                try
                {
                    for (int y = 0; y < h; y++)
                    {
                        Marshal.Copy(bd.Scan0 + y * bd.Stride, row, 0, row.Length);
                        int ty = h - 1 - y;
                        for (int x = 0; x < w; x++)
                            pixels[ty * w + x] = new Color32(row[x * 4 + 2], row[x * 4 + 1], row[x * 4], row[x * 4 + 3]);
                    }
                }
                finally { bmp.UnlockBits(bd); }
            }
        }

        internal static byte[] Encode(Texture tex, ImageFormat format, int quality)
        {
            int w = tex.m_Width, h = tex.m_Height;
            if (w == 0 || h == 0) return null;
            bool jpeg = format.Guid == ImageFormat.Jpeg.Guid;
            using (var bmp = new Bitmap(w, h, jpeg ? PixelFormat.Format24bppRgb : PixelFormat.Format32bppArgb))
            {
                int bpp = jpeg ? 3 : 4;
                var bd = bmp.LockBits(new System.Drawing.Rectangle(0, 0, w, h), ImageLockMode.WriteOnly, bmp.PixelFormat);
                var row = new byte[bd.Stride];
                try
                {
                    for (int y = 0; y < h; y++)
                    {
                        int ty = h - 1 - y;
                        for (int x = 0; x < w; x++)
                        {
                            Color32 c = tex.m_Pixels[ty * w + x];
                            row[x * bpp] = c.b; row[x * bpp + 1] = c.g; row[x * bpp + 2] = c.r;
                            if (!jpeg) row[x * bpp + 3] = c.a;
                        }
                        Marshal.Copy(row, 0, bd.Scan0 + y * bd.Stride, bd.Stride);
                    }
                }
                finally { bmp.UnlockBits(bd); }
                using (var ms = new MemoryStream())
                {
                    if (jpeg)
                    {
                        ImageCodecInfo codec = null;
                        foreach (var c in ImageCodecInfo.GetImageEncoders()) if (c.FormatID == ImageFormat.Jpeg.Guid) codec = c;
                        var ps = new EncoderParameters(1);
                        ps.Param[0] = new EncoderParameter(System.Drawing.Imaging.Encoder.Quality, (long)quality);
                        bmp.Save(ms, codec, ps);
                    }
                    else
                    {
                        bmp.Save(ms, ImageFormat.Png);
                    }
                    return ms.ToArray();
                }
            }
        }
    }
}
