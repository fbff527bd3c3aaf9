/*
 * Reads a PNG from disk and walks its chunks to get the size and to collect all the IDAT data. It
 * inflates that data and undoes each row's filter to recover the raw RGBA pixels. It then hands
 * them to Png.Encode with the swap flag set, overwriting the same file. SwapRedBlue returns false
 * and leaves the file as it is when the file is too short, is not 8-bit RGBA without interlacing,
 * has no positive size, or inflates to fewer bytes than the rows need.
 */
using System;
using System.IO;
using System.IO.Compression;
using System.Text;

namespace PrivoLin
{
    /// <summary>
    /// Swaps the red and blue channels of an 8-bit RGBA PNG that the engine has
    /// saved. The rows are unfiltered on the way in and the picture is written
    /// back in place.
    /// </summary>
    internal static class PngFix
    {
        public static bool SwapRedBlue(string path)
        {
            byte[] file = File.ReadAllBytes(path);
            // 33 bytes is the smallest length that can hold the eight-byte signature plus a full
            // IHDR chunk (4 + 4 + 13 + 4).
            if (file.Length < 33 || file[1] != 0x50 || file[2] != 0x4E || file[3] != 0x47)
            {
                return false;
            }
            int width = 0, height = 0;
            MemoryStream deflate = new MemoryStream();
            int at = 8;
            // Each chunk is a 4-byte length, a 4-byte type, its data and a 4-byte CRC, so the next
            // chunk starts 12 + length bytes further on.
            while (at + 8 <= file.Length)
            {
                int length = (file[at] << 24) | (file[at + 1] << 16) | (file[at + 2] << 8) | file[at + 3];
                string kind = Encoding.ASCII.GetString(file, at + 4, 4);
                if (kind == "IHDR")
                {
                    width = (file[at + 8] << 24) | (file[at + 9] << 16) | (file[at + 10] << 8) | file[at + 11];
                    height = (file[at + 12] << 24) | (file[at + 13] << 16) | (file[at + 14] << 8) | file[at + 15];
                    // Only 8 bits per channel with RGBA, not interlaced, are accepted. Anything
                    // else is left untouched.
                    if (file[at + 16] != 8 || file[at + 17] != 6 || file[at + 20] != 0)
                    {
                        return false;
                    }
                }
                else if (kind == "IDAT")
                {
                    // IDAT chunks are joined in order, since PNG may split one compressed stream
                    // across several of them.
                    deflate.Write(file, at + 8, length);
                }
                at += 12 + length;
            }
            if (width <= 0 || height <= 0)
            {
                return false;
            }
            byte[] z = deflate.ToArray();
            // The two-byte zlib header is skipped so that DeflateStream, which reads raw deflate,
            // can decode the stream.
            using (DeflateStream inflate = new DeflateStream(new MemoryStream(z, 2, z.Length - 2), CompressionMode.Decompress))
            using (MemoryStream inflated = new MemoryStream())
            {
                inflate.CopyTo(inflated);
                byte[] rows = inflated.ToArray();
                int stride = width * 4;
                // Each row needs one filter byte plus width*4 pixel bytes; width 2 and height 3
                // need at least 27 bytes.
                if (rows.Length < (stride + 1) * height)
                {
                    return false;
                }
                byte[] pixels = new byte[stride * height];
                // The row above the first is treated as all zeros, as PNG filtering defines.
                byte[] above = new byte[stride];
                for (int y = 0; y < height; y++)
                {
                    byte filter = rows[y * (stride + 1)];
                    byte[] line = new byte[stride];
                    Buffer.BlockCopy(rows, y * (stride + 1) + 1, line, 0, stride);
                    for (int x = 0; x < stride; x++)
                    {
                        // left and upLeft use the same channel of the previous pixel, four bytes
                        // back, or 0 for the first pixel of a row.
                        int left = x >= 4 ? line[x - 4] : 0;
                        int up = above[x];
                        int upLeft = x >= 4 ? above[x - 4] : 0;
                        // Types 1 to 4 are Sub, Up, Average and Paeth, each adding a predictor to
                        // the stored byte and wrapping modulo 256 through the byte cast; type 0
                        // and unknown values leave the bytes as they are.
                        switch (filter)
                        {
                        case 1: line[x] = (byte)(line[x] + left); break;
                        case 2: line[x] = (byte)(line[x] + up); break;
                        // Average uses the floor of the mean of left and up; for example, left 200
                        // and up 51 give 125.
                        case 3: line[x] = (byte)(line[x] + (left + up) / 2); break;
                        case 4: line[x] = (byte)(line[x] + Paeth(left, up, upLeft)); break;
                        }
                    }
                    Buffer.BlockCopy(line, 0, pixels, y * stride, stride);
                    // The decoded row, not the filtered bytes, becomes the reference for the next
                    // row.
                    above = line;
                }
                // The file is replaced in place, with unfiltered rows and red and blue exchanged.
                File.WriteAllBytes(path, Png.Encode(pixels, width, height, true));
                return true;
            }
        }

        /// <summary>
        /// Picks whichever of left, up or upper-left lies closest to left+up-upperLeft, preferring
        /// left and then up on ties; a=10, b=20, c=15 give an estimate of 15 and distances 5, 5 and
        /// 0, so c is returned.
        /// </summary>
        private static int Paeth(int a, int b, int c)
        {
            int value = a + b - c;
            int pa = Math.Abs(value - a), pb = Math.Abs(value - b), pc = Math.Abs(value - c);
            if (pa <= pb && pa <= pc) return a;
            if (pb <= pc) return b;
            return c;
        }
    }
}
