using System.IO;
using UnityEngine;

namespace LorbeRel
{
    /// <summary>
    /// Textures made at run time: loaded from image files, or small built-in placeholders.
    /// </summary>
    public static class ResourcesTool
    {
        const int PLACEHOLDER_SIZE = 4;

        static Texture2D _alphaTexture;

        /// <summary>
        /// One shared, fully transparent texture, the same size and format as NewWhiteTexture so
        /// that it can be copied into one.
        /// </summary>
        public static Texture2D AlphaTexture
        {
            get
            {
                if (!_alphaTexture)
                {
                    _alphaTexture = CreateFilled(new Color(1f, 1f, 1f, 0f));
                    _alphaTexture.name = "AlphaTexture";
                }
                return _alphaTexture;
            }
        }

        /// <summary>
        /// A new white texture on every read.
        /// </summary>
        public static Texture2D NewWhiteTexture
        {
            get { return CreateFilled(Color.white); }
        }

        /// <summary>
        /// True when the path names an image file that loads.
        /// </summary>
        public static bool HasTexture(string path)
        {
            var texture = LoadTexture(path);
            if (!texture) return false;
            Object.Destroy(texture);
            return true;
        }

        /// <summary>
        /// A new texture from a PNG or JPEG file; null when the file is missing or not an image.
        /// </summary>
        public static Texture2D LoadTexture(string path)
        {
            return path.LoadTexture();
        }

        static Texture2D CreateFilled(Color color)
        {
            var texture = new Texture2D(PLACEHOLDER_SIZE, PLACEHOLDER_SIZE, TextureFormat.RGBA32, false);
            var pixels = new Color[PLACEHOLDER_SIZE * PLACEHOLDER_SIZE];
            for (int i = 0; i < pixels.Length; i++) pixels[i] = color;
            texture.SetPixels(pixels);
            texture.Apply();
            return texture;
        }
    }
}
