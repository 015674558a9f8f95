/*
 * Encodes a list of frames into one GIF89a file in a single pass. Save writes the header and an
 * optional loop extension. For each frame it then writes a timing block, an image descriptor, the
 * colour table Quantize builds and the codes WriteLzw packs, and it ends with the trailer.
 * Quantize turns a bottom-up Color32 frame into a 256-entry palette plus top-down indices, and
 * WriteLzw compresses those indices into sub-blocks of at most 255 bytes. The methods share no
 * state, so every frame gets a fresh palette and a fresh code table.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using UnityEngine;

namespace LorbeRel.Gif
{
    /// <summary>
    /// Writes frames (Unity's pixel order, bottom row first) as an animated GIF89a: each frame with
    /// its own palette of the 256 most used colours, LZW-compressed. repeat: -1 plays once, 0 loops
    /// for ever, n loops n times; frames per second set each frame's delay. quality (1-100) sets how many
    /// pixels the palette is taken from.
    /// </summary>
    public static class GIFEncoder
    {
        /// <summary>
        /// Each frame must hold at least width*height pixels in row-major order. Width and height
        /// are written as 16-bit little-endian values, the byte order BinaryWriter always uses.
        /// </summary>
        public static void Save(string path, IList<Color32[]> frames, int width, int height, float framePerSecond, int repeat, int quality)
        {
            // FileMode.Create truncates any existing file at path, and disposing the writer closes
            // the stream even if encoding throws.
            using (var stream = new FileStream(path, FileMode.Create, FileAccess.Write))
            using (var writer = new BinaryWriter(stream))
            {
                writer.Write(new[] { (byte)'G', (byte)'I', (byte)'F', (byte)'8', (byte)'9', (byte)'a' });
                writer.Write((ushort)width);
                writer.Write((ushort)height);
                // Packed field 0 means no global colour table, so every frame carries its own; the
                // background index and aspect ratio are both 0.
                writer.Write(new byte[] { 0, 0, 0 });

                // Viewers loop because of the NETSCAPE2.0 application extension, so leaving it out
                // for repeat -1 gives a single play-through.
                if (repeat >= 0)
                {
                    writer.Write(new byte[] { 0x21, 0xFF, 11 });
                    writer.Write(System.Text.Encoding.ASCII.GetBytes("NETSCAPE2.0"));
                    writer.Write(new byte[] { 3, 1 });
                    writer.Write((ushort)repeat);
                    writer.Write((byte)0);
                }

                // Delay is in hundredths of a second: 5 fps gives 100/5 = 20, and 30 fps gives
                // 3.33, rounded to 3. An fps at or below 0.01 is clamped to 0.01, giving 10000.
                ushort delay = (ushort)Mathf.RoundToInt(100f / Mathf.Max(0.01f, framePerSecond));
                // Sampling stride for the palette: quality 100 gives step 1 (every pixel), 50
                // gives 1 + 50/10 = 6, and 1 gives 1 + 99/10 = 10.
                int step = 1 + (100 - Mathf.Clamp(quality, 1, 100)) / 10;
                foreach (var frame in frames)
                {
                    // Graphic control extension with packed byte 0: no disposal method and no
                    // transparent colour. It is followed by the delay, an unused transparent index
                    // and the block terminator.
                    writer.Write(new byte[] { 0x21, 0xF9, 4, 0 });
                    writer.Write(delay);
                    writer.Write(new byte[] { 0, 0 });

                    writer.Write((byte)0x2C);
                    writer.Write((ushort)0);
                    writer.Write((ushort)0);
                    writer.Write((ushort)width);
                    writer.Write((ushort)height);
                    // 0x87 sets the local colour table flag with size field 7, meaning 2^(7+1) =
                    // 256 entries, which matches the 768-byte table Quantize always returns.
                    writer.Write((byte)0x87);

                    byte[] indices;
                    // The colour table must come before the image data whose indices refer to it.
                    writer.Write(Quantize(frame, width, height, step, out indices));
                    WriteLzw(writer, indices);
                }
                writer.Write((byte)0x3B);
            }
        }

        /// <summary>
        /// Buckets a colour by the top 5 bits of each channel into a 15-bit number. For example,
        /// (255, 128, 7) gives 31&lt;&lt;10 | 16&lt;&lt;5 | 0 = 32256, and every colour that
        /// differs only in the low 3 bits shares that key.
        /// </summary>
        static int Key(Color32 c)
        {
            return (c.r >> 3) << 10 | (c.g >> 3) << 5 | (c.b >> 3);
        }

        /// <summary>The palette (256 entries, RGB) and each pixel's index, top row first.</summary>
        static byte[] Quantize(Color32[] pixels, int width, int height, int step, out byte[] indices)
        {
            // For each bucket: the sample count, then the summed r, g and b.
            var counts = new Dictionary<int, long[]>();
            // Only every step-th pixel is sampled for the palette; the mapping loop below still
            // visits every pixel.
            for (int i = 0; i < pixels.Length; i += step)
            {
                var c = pixels[i];
                long[] sum;
                if (!counts.TryGetValue(Key(c), out sum)) counts[Key(c)] = sum = new long[4];
                sum[0]++; sum[1] += c.r; sum[2] += c.g; sum[3] += c.b;
            }
            // The 256 most-sampled buckets become palette entries, each the mean colour of its
            // samples; for example, (10,20,30) and (12,22,32) average to (11,21,31). Rarer buckets
            // get no entry of their own and map to their nearest entry.
            var palette = counts.Values.OrderByDescending(s => s[0]).Take(256)
                .Select(s => new Color32((byte)(s[1] / s[0]), (byte)(s[2] / s[0]), (byte)(s[3] / s[0]), 255)).ToList();
            // With no samples the palette would be empty, so one black entry keeps it non-empty.
            if (palette.Count == 0) palette.Add(new Color32(0, 0, 0, 255));

            // Caches the chosen index per bucket key, so the distance search runs once per bucket,
            // and every pixel in a bucket gets the index chosen for the first pixel met in it.
            var nearest = new Dictionary<int, byte>();
            indices = new byte[width * height];
            for (int y = 0; y < height; y++)
                for (int x = 0; x < width; x++)
                {
                    // Output row y reads input row height-1-y, turning Unity's bottom-up order
                    // into the top-down order GIF stores.
                    var c = pixels[(height - 1 - y) * width + x];
                    int key = Key(c);
                    byte index;
                    // On a miss, the search below always assigns index, because any distance is
                    // smaller than int.MaxValue.
                    if (!nearest.TryGetValue(key, out index))
                    {
                        int best = int.MaxValue;
                        for (int p = 0; p < palette.Count; p++)
                        {
                            int dr = palette[p].r - c.r, dg = palette[p].g - c.g, db = palette[p].b - c.b;
                            // Squared RGB distance; the strict less-than keeps the lowest palette
                            // position on ties.
                            int d = dr * dr + dg * dg + db * db;
                            if (d < best) { best = d; index = (byte)p; }
                        }
                        nearest[key] = index;
                    }
                    indices[y * width + x] = index;
                }

            // The table is always 256*3 bytes, and slots past palette.Count stay zero.
            var table = new byte[256 * 3];
            for (int p = 0; p < palette.Count; p++)
            {
                table[p * 3] = palette[p].r;
                table[p * 3 + 1] = palette[p].g;
                table[p * 3 + 2] = palette[p].b;
            }
            return table;
        }

        /// <summary>
        /// LZW as GIF uses it: roots 0..255, clear code 256, end code 257, new codes from 258. Code
        /// widths grow from 9 to 12 bits, and the dictionary is reset when codes run out at 4096.
        /// </summary>
        static void WriteLzw(BinaryWriter writer, byte[] indices)
        {
            const int minCodeSize = 8, clear = 1 << minCodeSize, end = clear + 1;
            writer.Write((byte)minCodeSize);
            var block = new List<byte>();
            int bits = 0, bitCount = 0, codeSize = minCodeSize + 1, next = end + 1;
            bool cleared = false;

            Action<int> output = code =>
            {
                // Codes are packed least significant bit first, each placed above the bits still
                // pending.
                bits |= code << bitCount;
                bitCount += codeSize;
                while (bitCount >= 8)
                {
                    block.Add((byte)bits);
                    bits >>= 8;
                    bitCount -= 8;
                    // A full 255-byte block is flushed with its length prefix, since a sub-block
                    // length must fit in one byte.
                    if (block.Count == 255)
                    {
                        writer.Write((byte)255);
                        writer.Write(block.ToArray());
                        block.Clear();
                    }
                }
                // A clear code is written at the old width, and then the width drops back to 9
                // bits. Otherwise the width grows once next no longer fits: at 9 bits, next
                // reaching 512 switches to 10, up to a cap of 12.
                if (cleared)
                {
                    codeSize = minCodeSize + 1;
                    cleared = false;
                }
                else if (next > (1 << codeSize) - 1 && codeSize < 12) codeSize++;
            };

            var table = new Dictionary<int, int>();
            output(clear);
            // With no indices, the prefix defaults to 0, so one code 0 is still emitted before the
            // end code.
            int prefix = indices.Length > 0 ? indices[0] : 0;
            for (int i = 1; i < indices.Length; i++)
            {
                // Prefix is at most 4095, so shifting it 8 bits and adding the next index gives a
                // unique key for each (code, index) pair.
                int key = prefix << 8 | indices[i], code;
                if (table.TryGetValue(key, out code))
                {
                    prefix = code;
                    continue;
                }
                output(prefix);
                prefix = indices[i];
                // Once all 4096 codes are used, the dictionary is emptied and a clear code tells
                // the decoder to do the same.
                if (next < 4096) table[key] = next++;
                else
                {
                    table.Clear();
                    next = end + 1;
                    cleared = true;
                    output(clear);
                }
            }
            // Flushes the last pending string, then the end code; leftover bits are padded into
            // one final byte.
            output(prefix);
            output(end);
            if (bitCount > 0) block.Add((byte)bits);
            if (block.Count > 0)
            {
                writer.Write((byte)block.Count);
                writer.Write(block.ToArray());
            }
            // A zero-length sub-block ends the image data.
            writer.Write((byte)0);
        }
    }
}
