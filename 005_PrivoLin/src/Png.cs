/*
 * Builds a complete PNG in memory from a tightly packed buffer of four bytes per pixel, with
 * width*4 bytes per row, and can exchange the first and third byte of each pixel on the way.
 * Encode lays the rows out behind a filter byte of zero and compresses them with Zlib. It then
 * wraps the result as IHDR, IDAT and IEND chunks, each written by Chunk with a big-endian length
 * and a CRC-32 over its type and data. PngFix uses it to write the corrected picture back.
 */
using System.IO;
using System.IO.Compression;
using System.Text;

namespace PrivoLin
{
    /// <summary>
    /// Writes 8-bit RGBA PNGs with unfiltered rows.
    /// </summary>
    internal static class Png
    {
        public static byte[] Encode(byte[] pixels, int width, int height, bool swapRedBlue)
        {
            // Input rows are packed with no padding, so pixels must hold at least width*4*height
            // bytes; width 2 gives a stride of 8, and with height 3 raw is 27 bytes.
            int stride = width * 4;
            // Each PNG row starts with a filter type byte; 0 means none.
            byte[] raw = new byte[(stride + 1) * height];
            for (int y = 0; y < height; y++)
            {
                raw[y * (stride + 1)] = 0;
                for (int x = 0; x < width; x++)
                {
                    int from = y * stride + x * 4;
                    // The output offset skips one filter byte for each row already written plus
                    // one for this row.
                    int to = y * (stride + 1) + 1 + x * 4;
                    // Red and blue trade places when asked to.
                    raw[to + 0] = swapRedBlue ? pixels[from + 2] : pixels[from + 0];
                    raw[to + 1] = pixels[from + 1];
                    raw[to + 2] = swapRedBlue ? pixels[from + 0] : pixels[from + 2];
                    raw[to + 3] = pixels[from + 3];
                }
            }

            using (MemoryStream ms = new MemoryStream())
            {
                ms.Write(new byte[] { 0x89, 0x50, 0x4E, 0x47, 0x0D, 0x0A, 0x1A, 0x0A }, 0, 8);
                // Bytes 10 to 12 stay zero, meaning the only compression and filter methods PNG
                // defines and no interlacing.
                byte[] ihdr = new byte[13];
                BigEndian(ihdr, 0, (uint)width);
                BigEndian(ihdr, 4, (uint)height);
                ihdr[8] = 8;  // bits per channel
                ihdr[9] = 6;  // RGBA
                Chunk(ms, "IHDR", ihdr);
                // All the image data goes into a single IDAT chunk.
                Chunk(ms, "IDAT", Zlib(raw));
                Chunk(ms, "IEND", new byte[0]);
                return ms.ToArray();
            }
        }

        private static byte[] Zlib(byte[] data)
        {
            // DeflateStream writes raw deflate, so the zlib header and the
            // Adler-32 checksum of the input are added by hand.
            using (MemoryStream body = new MemoryStream())
            {
                body.WriteByte(0x78);
                body.WriteByte(0x9C);
                // leaveOpen is true, so disposing the deflate stream flushes the compressed data
                // without closing body, which still has to take the checksum.
                using (DeflateStream deflate = new DeflateStream(body, CompressionLevel.Optimal, true))
                {
                    deflate.Write(data, 0, data.Length);
                }
                // Adler-32 over the uncompressed input, with both sums taken modulo 65521; for
                // input bytes 1 and 2 the sums go to 2,2 and then 4,6, giving 0x00060004.
                uint adler1 = 1, adler2 = 0;
                foreach (byte b in data)
                {
                    adler1 = (adler1 + b) % 65521;
                    adler2 = (adler2 + adler1) % 65521;
                }
                byte[] sum = new byte[4];
                BigEndian(sum, 0, (adler2 << 16) | adler1);
                body.Write(sum, 0, 4);
                return body.ToArray();
            }
        }

        /// <summary>
        /// The length field counts only the data; the CRC covers the four type bytes and the data,
        /// but not the length.
        /// </summary>
        private static void Chunk(Stream s, string type, byte[] data)
        {
            byte[] length = new byte[4];
            BigEndian(length, 0, (uint)data.Length);
            s.Write(length, 0, 4);
            byte[] name = Encoding.ASCII.GetBytes(type);
            s.Write(name, 0, 4);
            s.Write(data, 0, data.Length);
            byte[] crc = new byte[4];
            BigEndian(crc, 0, Crc(name, data));
            s.Write(crc, 0, 4);
        }

        /// <summary>
        /// Lookup table for the reflected CRC-32 polynomial that PNG uses, built once when the
        /// class is first used.
        /// </summary>
        private static readonly uint[] Table = MakeTable();

        private static uint[] MakeTable()
        {
            uint[] table = new uint[256];
            for (uint n = 0; n < 256; n++)
            {
                uint c = n;
                for (int k = 0; k < 8; k++)
                {
                    c = (c & 1) != 0 ? 0xEDB88320 ^ (c >> 1) : c >> 1;
                }
                table[n] = c;
            }
            return table;
        }

        /// <summary>
        /// Feeds the type and then the data through one running CRC, starting from all ones and
        /// inverting at the end, as PNG chunk CRCs require.
        /// </summary>
        private static uint Crc(byte[] type, byte[] data)
        {
            uint c = 0xFFFFFFFF;
            foreach (byte b in type)
            {
                c = Table[(c ^ b) & 0xFF] ^ (c >> 8);
            }
            foreach (byte b in data)
            {
                c = Table[(c ^ b) & 0xFF] ^ (c >> 8);
            }
            return c ^ 0xFFFFFFFF;
        }

        /// <summary>
        /// Writes v most significant byte first, as PNG stores all multi-byte integers; for
        /// example, 300 becomes 00 00 01 2C.
        /// </summary>
        private static void BigEndian(byte[] b, int o, uint v)
        {
            b[o] = (byte)(v >> 24);
            b[o + 1] = (byte)(v >> 16);
            b[o + 2] = (byte)(v >> 8);
            b[o + 3] = (byte)v;
        }
    }
}
