// Stand-in for UnityEngine.Texture: the base of textures. Nothing reaches a GPU; every texture keeps its
// pixels in memory (rows from the bottom up, as Unity's GetPixels orders them).
using System;

namespace UnityEngine
{
    public enum FilterMode { Point = 0, Bilinear = 1, Trilinear = 2 }
    public enum TextureWrapMode { Repeat = 0, Clamp = 1, Mirror = 2, MirrorOnce = 3 }

    public enum TextureFormat
    {
        Alpha8 = 1, ARGB4444 = 2, RGB24 = 3, RGBA32 = 4, ARGB32 = 5, RGB565 = 7, R16 = 9, DXT1 = 10, DXT5 = 12,
        RGBA4444 = 13, BGRA32 = 14, RHalf = 15, RGHalf = 16, RGBAHalf = 17, RFloat = 18, RGFloat = 19, RGBAFloat = 20,
        YUY2 = 21, RGB9e5Float = 22, BC6H = 24, BC7 = 25, BC4 = 26, BC5 = 27, DXT1Crunched = 28, DXT5Crunched = 29,
        ETC_RGB4 = 34, EAC_R = 41, ETC2_RGB = 45, ETC2_RGBA8 = 47, ASTC_4x4 = 48, RG16 = 62, R8 = 63
    }

    public partial class Texture : Object
    {
        internal int m_Width;
        internal int m_Height;
        internal Color[] m_Pixels = new Color[0];

        public virtual int width { get { return m_Width; } set { throw new NotSupportedException("Setting width is not supported on this texture."); } }
        public virtual int height { get { return m_Height; } set { throw new NotSupportedException("Setting height is not supported on this texture."); } }
        public FilterMode filterMode { get; set; } = FilterMode.Bilinear;
        public TextureWrapMode wrapMode { get { return wrapModeU; } set { wrapModeU = value; wrapModeV = value; } }
        public TextureWrapMode wrapModeU { get; set; } = TextureWrapMode.Repeat;
        public TextureWrapMode wrapModeV { get; set; } = TextureWrapMode.Repeat;
        public int anisoLevel { get; set; } = 1;
        public float mipMapBias { get; set; }
        /// <summary>
        /// Fixed at 1 in this stub. Unity reports the real number of mip levels, which is above 1
        /// for a texture with mipmaps.
        /// </summary>
        public virtual int mipmapCount { get { return 1; } }
        /// <summary>
        /// Always true here. In Unity it is false for textures imported without read/write enabled,
        /// and reading their pixels then fails.
        /// </summary>
        public virtual bool isReadable { get { return true; } }
        public Vector2 texelSize { get { return new Vector2(m_Width > 0 ? 1f / m_Width : 0f, m_Height > 0 ? 1f / m_Height : 0f); } }
        /// <summary>
        /// Returns the instance ID wrapped in an IntPtr, not a graphics API handle as Unity does.
        /// </summary>
        public IntPtr GetNativeTexturePtr() { return new IntPtr(GetInstanceID()); }

        internal void Allocate(int w, int h, Color fill)
        {
            if (w < 0 || h < 0) throw new ArgumentException("Texture size must not be negative");
            m_Width = w;
            m_Height = h;
            m_Pixels = new Color[w * h];
            if (fill != default(Color))
                for (int i = 0; i < m_Pixels.Length; i++) m_Pixels[i] = fill;
        }

        static int Wrap(int c, int size, TextureWrapMode mode)
        {
            if (size <= 0) return 0;
            switch (mode)
            {
                case TextureWrapMode.Repeat:
                    c %= size; if (c < 0) c += size; return c;
                case TextureWrapMode.Mirror:
                    {
                        int period = size * 2;
                        c %= period; if (c < 0) c += period;
                        return c < size ? c : period - 1 - c;
                    }
                case TextureWrapMode.MirrorOnce:
                    if (c < 0) c = -c - 1;
                    return c >= size ? size - 1 : c;
                default:
                    return c < 0 ? 0 : (c >= size ? size - 1 : c);
            }
        }

        /// <summary>The texel at (x, y) after the texture's wrap mode.</summary>
        internal Color Texel(int x, int y)
        {
            if (m_Width == 0 || m_Height == 0) return Color.clear;
            x = Wrap(x, m_Width, wrapModeU);
            y = Wrap(y, m_Height, wrapModeV);
            return m_Pixels[y * m_Width + x];
        }

        /// <summary>Samples at normalized (u, v) with the texture's filter mode.</summary>
        internal Color Sample(float u, float v)
        {
            if (m_Width == 0 || m_Height == 0) return Color.clear;
            float px = u * m_Width - 0.5f, py = v * m_Height - 0.5f;
            if (filterMode == FilterMode.Point)
                return Texel((int)Math.Floor(px + 0.5f), (int)Math.Floor(py + 0.5f));
            int x0 = (int)Math.Floor(px), y0 = (int)Math.Floor(py);
            float fx = px - x0, fy = py - y0;
            Color a = Texel(x0, y0), b = Texel(x0 + 1, y0), c = Texel(x0, y0 + 1), d = Texel(x0 + 1, y0 + 1);
            return Color.LerpUnclamped(Color.LerpUnclamped(a, b, fx), Color.LerpUnclamped(c, d, fx), fy);
        }

        /// <summary>Copies this texture's pixels into dest, scaled to dest's size.</summary>
        internal void CopyScaledTo(Texture dest, Vector2 scale, Vector2 offset)
        {
            int w = dest.m_Width, h = dest.m_Height;
            if (w == m_Width && h == m_Height && scale == Vector2.one && offset == Vector2.zero)
            {
                Array.Copy(m_Pixels, dest.m_Pixels, m_Pixels.Length);
                dest.PixelsChanged();
                return;
            }
            var result = new Color[w * h];
            for (int y = 0; y < h; y++)
                for (int x = 0; x < w; x++)
                    result[y * w + x] = Sample((x + 0.5f) / w * scale.x + offset.x, (y + 0.5f) / h * scale.y + offset.y);
            dest.m_Pixels = result;
            dest.PixelsChanged();
        }

        /// <summary>Called after pixels were written from outside; formats with fewer bits round them.</summary>
        internal virtual void PixelsChanged() { }
    }
}
