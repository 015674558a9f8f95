/*
 * Detects PNG, GIF or JPEG from the first bytes of a file and reads the width and height stored in
 * its header, seeking only as far as needed. GetDimensions picks the format, ReadJpegSize walks
 * JPEG markers, and ReadBigEndian assembles the multi-byte numbers.
 */
using System.IO;
using UnityEngine;

namespace LorbeRel
{
    /// <summary>
    /// Reads an image's size from its file header without decoding the pixels.
    /// </summary>
    public static class ImageHelper
    {
        /// <summary>
        /// Width and height of a PNG, JPEG or GIF file; Vector2.zero for a missing file or another
        /// format.
        /// </summary>
        public static Vector2 GetDimensions(string path)
        {
            if (!QuickMethods.FileExist(path)) return Vector2.zero;
            using (var reader = new BinaryReader(File.OpenRead(path)))
            {
                var head = reader.ReadBytes(10);
                // The IHDR chunk always comes first in a PNG, so width and height are the
                // big-endian 32-bit values at offsets 16 and 20.
                if (head.Length >= 8 && head[0] == 0x89 && head[1] == 'P' && head[2] == 'N' && head[3] == 'G')
                {
                    reader.BaseStream.Position = 16;
                    return new Vector2(ReadBigEndian(reader, 4), ReadBigEndian(reader, 4));
                }
                if (head.Length >= 10 && head[0] == 'G' && head[1] == 'I' && head[2] == 'F')
                {
                    // GIF stores the logical screen size little-endian in bytes 6 to 9; for
                    // example, bytes 0x2C 0x01 give width 300.
                    return new Vector2(head[6] | head[7] << 8, head[8] | head[9] << 8);
                }
                if (head.Length >= 2 && head[0] == 0xFF && head[1] == 0xD8)
                {
                    return ReadJpegSize(reader);
                }
            }
            return Vector2.zero;
        }

        static Vector2 ReadJpegSize(BinaryReader reader)
        {
            var stream = reader.BaseStream;
            stream.Position = 2;
            while (stream.Position + 4 <= stream.Length)
            {
                // Bytes that are not 0xFF, such as entropy-coded data, are skipped one at a time
                // until the next marker.
                if (reader.ReadByte() != 0xFF) continue;
                int marker = reader.ReadByte();
                while (marker == 0xFF && stream.Position < stream.Length) marker = reader.ReadByte();
                // These markers have no length field, so none is read for them.
                if (marker == 0xD8 || marker == 0x01 || (marker >= 0xD0 && marker <= 0xD7)) continue;
                int length = ReadBigEndian(reader, 2);
                // SOF0..SOF15 carry the frame size; C4 (DHT), C8 (JPG) and CC (DAC) do not.
                if (marker >= 0xC0 && marker <= 0xCF && marker != 0xC4 && marker != 0xC8 && marker != 0xCC)
                {
                    // Skips the sample-precision byte; in SOF, height comes before width.
                    reader.ReadByte();
                    int height = ReadBigEndian(reader, 2);
                    int width = ReadBigEndian(reader, 2);
                    return new Vector2(width, height);
                }
                // The length counts its own two bytes, which have already been read.
                stream.Position += length - 2;
            }
            return Vector2.zero;
        }

        static int ReadBigEndian(BinaryReader reader, int count)
        {
            int value = 0;
            // Most significant byte first: 0x01 0x2C gives 300.
            for (int i = 0; i < count; i++) value = value << 8 | reader.ReadByte();
            return value;
        }
    }
}
