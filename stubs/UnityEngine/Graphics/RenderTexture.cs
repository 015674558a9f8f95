// Stand-in for UnityEngine.RenderTexture: a render target whose pixels are kept in memory (cameras fill it
// with their background colour, Graphics.Blit copies into it, Texture2D.ReadPixels reads it).
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public enum RenderTextureFormat
    {
        ARGB32 = 0, Depth = 1, ARGBHalf = 2, Shadowmap = 3, RGB565 = 4, ARGB4444 = 5, ARGB1555 = 6, Default = 7,
        ARGB2101010 = 8, DefaultHDR = 9, ARGB64 = 10, ARGBFloat = 11, RGFloat = 12, RGHalf = 13, RFloat = 14,
        RHalf = 15, R8 = 16, ARGBInt = 17, RGInt = 18, RInt = 19, BGRA32 = 20, RGB111110Float = 22, RG32 = 23,
        RGBAUShort = 24, RG16 = 25, BGRA10101010_XR = 26, BGR101010_XR = 27, R16 = 28
    }

    public enum RenderTextureReadWrite { Default = 0, Linear = 1, sRGB = 2 }

    public partial class RenderTexture : Texture
    {
        static RenderTexture s_Active;
        static readonly List<RenderTexture> s_TempPool = new List<RenderTexture>();
        bool m_Created;

        public RenderTexture(int width, int height, int depth) : this(width, height, depth, RenderTextureFormat.Default) { }
        public RenderTexture(int width, int height, int depth, RenderTextureFormat format) : this(width, height, depth, format, RenderTextureReadWrite.Default) { }
        public RenderTexture(int width, int height, int depth, RenderTextureFormat format, RenderTextureReadWrite readWrite)
        {
            m_Width = width;
            m_Height = height;
            this.depth = depth;
            this.format = format;
            this.readWrite = readWrite;
            Allocate(width, height, default(Color));
        }
        public RenderTexture(RenderTexture textureToCopy) : this(textureToCopy.width, textureToCopy.height, textureToCopy.depth, textureToCopy.format, textureToCopy.readWrite)
        {
            antiAliasing = textureToCopy.antiAliasing;
        }

        public static RenderTexture active { get { return s_Active; } set { s_Active = value; } }

        public override int width
        {
            get { return m_Width; }
            set { if (value != m_Width) { m_Width = value; Allocate(m_Width, m_Height, default(Color)); } }
        }
        public override int height
        {
            get { return m_Height; }
            // Changing the width or height reallocates the pixels and clears them, even after
            // Create. Unity does not allow resizing a render texture that is already created.
            set { if (value != m_Height) { m_Height = value; Allocate(m_Width, m_Height, default(Color)); } }
        }
        public int depth { get; set; }
        public RenderTextureFormat format { get; set; }
        internal RenderTextureReadWrite readWrite { get; set; }
        public int antiAliasing { get; set; } = 1;
        public bool useMipMap { get; set; }
        public bool autoGenerateMips { get; set; } = true;
        public bool enableRandomWrite { get; set; }
        public bool sRGB { get { return readWrite != RenderTextureReadWrite.Linear; } }
        internal bool m_Temporary;

        internal override void PixelsChanged()
        {
            switch (format)
            {
                case RenderTextureFormat.ARGB32: case RenderTextureFormat.Default: case RenderTextureFormat.BGRA32:
                case RenderTextureFormat.RGB565: case RenderTextureFormat.ARGB4444: case RenderTextureFormat.ARGB1555:
                case RenderTextureFormat.R8: case RenderTextureFormat.RG16:
                    // Every format listed here is rounded to 8 bits per channel through Color32.
                    // Unity stores RGB565, ARGB4444 and ARGB1555 with fewer bits, so this stub
                    // keeps more precision for them. All other formats keep full float values.
                    for (int i = 0; i < m_Pixels.Length; i++) m_Pixels[i] = (Color32)m_Pixels[i];
                    break;
            }
        }

        /// <summary>
        /// Create only sets a flag and always returns true. Unity allocates the GPU resource here,
        /// but this stub allocates pixel memory in the constructor.
        /// </summary>
        public bool Create() { m_Created = true; return true; }
        public bool IsCreated() { return m_Created; }
        public void Release() { m_Created = false; }
        public void DiscardContents() { }
        public void DiscardContents(bool discardColor, bool discardDepth) { }
        public void MarkRestoreExpected() { }

        /// <summary>A render texture from a pool: one released earlier with the same size and format, or a new one.</summary>
        public static RenderTexture GetTemporary(int width, int height) { return GetTemporary(width, height, 0, RenderTextureFormat.Default, RenderTextureReadWrite.Default, 1); }
        public static RenderTexture GetTemporary(int width, int height, int depthBuffer) { return GetTemporary(width, height, depthBuffer, RenderTextureFormat.Default, RenderTextureReadWrite.Default, 1); }
        public static RenderTexture GetTemporary(int width, int height, int depthBuffer, RenderTextureFormat format) { return GetTemporary(width, height, depthBuffer, format, RenderTextureReadWrite.Default, 1); }
        public static RenderTexture GetTemporary(int width, int height, int depthBuffer, RenderTextureFormat format, RenderTextureReadWrite readWrite) { return GetTemporary(width, height, depthBuffer, format, readWrite, 1); }
        public static RenderTexture GetTemporary(int width, int height, int depthBuffer, RenderTextureFormat format, RenderTextureReadWrite readWrite, int antiAliasing)
        {
            lock (s_TempPool)
            {
                for (int i = 0; i < s_TempPool.Count; i++)
                {
                    var t = s_TempPool[i];
                    if (t == null) { s_TempPool.RemoveAt(i--); continue; }
                    if (t.m_Width == width && t.m_Height == height && t.depth == depthBuffer && t.format == format && t.antiAliasing == antiAliasing)
                    {
                        s_TempPool.RemoveAt(i);
                        return t;
                    }
                }
            }
            var rt = new RenderTexture(width, height, depthBuffer, format, readWrite) { antiAliasing = antiAliasing, m_Temporary = true };
            rt.name = "TempBuffer";
            rt.Create();
            return rt;
        }

        public static void ReleaseTemporary(RenderTexture temp)
        {
            if (temp == null) return;
            lock (s_TempPool)
                if (!s_TempPool.Contains(temp)) s_TempPool.Add(temp);
        }
    }
}
