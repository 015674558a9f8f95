using System;
using System.Globalization;
using System.IO;
using UnityEngine;

namespace LorbeRel
{
    /// <summary>
    /// Short helpers for strings, paths, enums and colours, called both as QuickMethods.X(value)
    /// and as extensions (value.X()).
    /// </summary>
    public static class QuickMethods
    {
        public static bool IsNullOrEmpty(this string value)
        {
            return string.IsNullOrEmpty(value);
        }

        /// <summary>
        /// True only for a string that parses as a GUID; null and empty give false.
        /// </summary>
        public static bool IsGuid(this string value)
        {
            Guid guid;
            return !value.IsNullOrEmpty() && Guid.TryParse(value, out guid);
        }

        public static bool EqualsIgnoreCase(this string value, string other)
        {
            return string.Equals(value, other, StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// The last part of a path: the file name with its extension, or a folder's own name.
        /// </summary>
        public static string FileName(this string path)
        {
            if (path.IsNullOrEmpty()) return path;
            return Path.GetFileName(path.TrimEnd('/', '\\'));
        }

        /// <summary>
        /// Path.Combine that takes a null or empty part as nothing.
        /// </summary>
        public static string CombinePath(string path1, string path2)
        {
            return Path.Combine(path1 ?? "", path2 ?? "");
        }

        public static bool FileExist(string path)
        {
            return !path.IsNullOrEmpty() && File.Exists(path);
        }

        /// <summary>
        /// The file's extension as an ExtensionType, ignoring case ("Language.CSV" gives CSV); no
        /// or an unknown extension gives NONE.
        /// </summary>
        public static ExtensionType GetPathType(this string path)
        {
            if (path.IsNullOrEmpty()) return ExtensionType.NONE;
            var extension = Path.GetExtension(path).TrimStart('.');
            return TryParse(extension, ExtensionType.NONE);
        }

        /// <summary>
        /// Parses an enum member's name, ignoring case and surrounding spaces. Anything else,
        /// numbers included, gives defaultValue.
        /// </summary>
        public static T TryParse<T>(string value, T defaultValue) where T : struct
        {
            T result;
            if (value.IsNullOrEmpty()) return defaultValue;
            value = value.Trim();
            if (Enum.TryParse(value, true, out result) && Enum.IsDefined(typeof(T), result)
                && !char.IsDigit(value[0]) && value[0] != '-' && value[0] != '+')
            {
                return result;
            }
            return defaultValue;
        }

        /// <summary>
        /// Reads a size written as "1080x1920" (also with '*' or ','). Text that does not hold two
        /// numbers gives Vector2.zero.
        /// </summary>
        public static Vector2 ToVector2(this string value)
        {
            if (value.IsNullOrEmpty()) return Vector2.zero;
            var parts = value.Split(new[] { 'x', 'X', '*', ',' }, StringSplitOptions.RemoveEmptyEntries);
            float x, y;
            if (parts.Length == 2
                && float.TryParse(parts[0].Trim(), NumberStyles.Float, CultureInfo.InvariantCulture, out x)
                && float.TryParse(parts[1].Trim(), NumberStyles.Float, CultureInfo.InvariantCulture, out y))
            {
                return new Vector2(x, y);
            }
            return Vector2.zero;
        }

        /// <summary>
        /// Loads an image file (PNG or JPEG) into a new texture; null when the file is missing or
        /// is not an image.
        /// </summary>
        public static Texture2D LoadTexture(this string path)
        {
            if (!FileExist(path)) return null;
            var texture = new Texture2D(2, 2);
            if (!texture.LoadImage(File.ReadAllBytes(path)))
            {
                UnityEngine.Object.Destroy(texture);
                return null;
            }
            texture.name = Path.GetFileNameWithoutExtension(path);
            return texture;
        }

        /// <summary>
        /// "#RRGGBB", or "#RRGGBBAA" with the alpha.
        /// </summary>
        public static string ToHexString(this Color color, bool withAlpha)
        {
            Color32 c = color;
            return withAlpha
                ? string.Format("#{0:X2}{1:X2}{2:X2}{3:X2}", c.r, c.g, c.b, c.a)
                : string.Format("#{0:X2}{1:X2}{2:X2}", c.r, c.g, c.b);
        }

        /// <summary>
        /// Reads "#RRGGBB" or "#RRGGBBAA" (the '#' is optional); anything else gives white.
        /// </summary>
        public static Color ToColor(this string hex)
        {
            uint rgba;
            if (!hex.IsNullOrEmpty())
            {
                hex = hex.Trim().TrimStart('#');
                if ((hex.Length == 6 || hex.Length == 8)
                    && uint.TryParse(hex, NumberStyles.HexNumber, CultureInfo.InvariantCulture, out rgba))
                {
                    if (hex.Length == 6) rgba = (rgba << 8) | 0xFF;
                    return new Color32((byte)(rgba >> 24), (byte)(rgba >> 16), (byte)(rgba >> 8), (byte)rgba);
                }
            }
            return Color.white;
        }
    }
}
