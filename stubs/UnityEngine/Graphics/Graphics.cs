// Stand-in for UnityEngine.Graphics. Nothing is drawn: Blit and CopyTexture copy pixels (a material's shader
// cannot run here, so a Blit with a material copies the source unchanged).
using System;

namespace UnityEngine
{
    public partial class Graphics
    {
        /// <summary>
        /// When dest is null the copy goes to the screen buffer that Camera.ScreenBuffer returns,
        /// as Unity's Blit with a null target draws to the screen.
        /// </summary>
        static Texture Target(RenderTexture dest) { return dest != null ? (Texture)dest : Camera.ScreenBuffer(); }

        public static void Blit(Texture source, RenderTexture dest) { Blit(source, dest, Vector2.one, Vector2.zero); }
        public static void Blit(Texture source, RenderTexture dest, Material mat) { Blit(source, dest, mat, -1); }
        /// <summary>
        /// The pass argument is ignored and the material's shader never runs, so any effect a Unity
        /// Blit with this material would apply is missing and the source pixels arrive unchanged.
        /// </summary>
        public static void Blit(Texture source, RenderTexture dest, Material mat, int pass)
        {
            if (mat != null && source != null) mat.mainTexture = source;
            Blit(source, dest, Vector2.one, Vector2.zero);
        }
        public static void Blit(Texture source, Material mat) { Blit(source, null, mat, -1); }
        public static void Blit(Texture source, Material mat, int pass) { Blit(source, null, mat, pass); }
        public static void Blit(Texture source, RenderTexture dest, Vector2 scale, Vector2 offset)
        {
            if (source == null) return;
            Texture target = Target(dest);
            if (ReferenceEquals(source, target)) return;
            source.CopyScaledTo(target, scale, offset);
            RenderTexture.active = dest;
        }

        public static void CopyTexture(Texture src, Texture dst)
        {
            if (src == null) throw new ArgumentNullException("src");
            if (dst == null) throw new ArgumentNullException("dst");
            if (src.m_Width != dst.m_Width || src.m_Height != dst.m_Height)
            {
                Debug.LogError("Graphics.CopyTexture called with mismatching texture sizes (src " + src.m_Width + "x" + src.m_Height + " dst " + dst.m_Width + "x" + dst.m_Height + ")");
                return;
            }
            Array.Copy(src.m_Pixels, dst.m_Pixels, src.m_Pixels.Length);
            dst.PixelsChanged();
        }
        /// <summary>
        /// Only mip 0 to mip 0 is copied, and the element arguments are ignored; Unity copies the
        /// named element and mip level, while any other mip here leaves dst untouched.
        /// </summary>
        public static void CopyTexture(Texture src, int srcElement, int srcMip, Texture dst, int dstElement, int dstMip)
        {
            if (srcMip == 0 && dstMip == 0) CopyTexture(src, dst);
        }
        public static void CopyTexture(Texture src, int srcElement, int srcMip, int srcX, int srcY, int srcWidth, int srcHeight, Texture dst, int dstElement, int dstMip, int dstX, int dstY)
        {
            if (srcMip != 0 || dstMip != 0) return;
            for (int j = 0; j < srcHeight; j++)
                for (int i = 0; i < srcWidth; i++)
                {
                    int sx = srcX + i, sy = srcY + j, dx = dstX + i, dy = dstY + j;
                    if (sx < 0 || sy < 0 || sx >= src.m_Width || sy >= src.m_Height || dx < 0 || dy < 0 || dx >= dst.m_Width || dy >= dst.m_Height) continue;
                    dst.m_Pixels[dy * dst.m_Width + dx] = src.m_Pixels[sy * src.m_Width + sx];
                }
            dst.PixelsChanged();
        }
    }

    /// <summary>Stand-in for UnityEngine.GL: low-level drawing state. Nothing is drawn.</summary>
    public static partial class GL
    {
        public static bool invertCulling { get; set; }
        public static bool sRGBWrite { get; set; }
        public static bool wireframe { get; set; }
        public static void Clear(bool clearDepth, bool clearColor, Color backgroundColor) { Clear(clearDepth, clearColor, backgroundColor, 1f); }
        /// <summary>
        /// Only colour is written here; clearDepth and depth are ignored, whereas Unity also clears
        /// the depth buffer when clearDepth is true.
        /// </summary>
        public static void Clear(bool clearDepth, bool clearColor, Color backgroundColor, float depth)
        {
            if (!clearColor) return;
            Texture t = RenderTexture.active != null ? (Texture)RenderTexture.active : Camera.ScreenBuffer();
            for (int i = 0; i < t.m_Pixels.Length; i++) t.m_Pixels[i] = backgroundColor;
            t.PixelsChanged();
        }
        public static void Flush() { }
        /// <summary>
        /// Does nothing in this stub; Unity calls the native plugin callback with eventID on the
        /// render thread.
        /// </summary>
        public static void IssuePluginEvent(IntPtr callback, int eventID) { }
    }
}
