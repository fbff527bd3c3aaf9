// Stand-in for the engine's texture: an RGBA picture that is saved as an 8-bit RGBA PNG with red
// and blue swapped, as the engine saves it.
using System.Buffers.Binary;
using System.IO.Compression;
using System.Text;

namespace TaleWorlds.Engine
{
    public sealed class Texture
    {
        private readonly int _width;
        private readonly int _height;
        private readonly byte[] _pixels;

        internal Texture(int width, int height, byte[] pixels)
        {
            _width = width;
            _height = height;
            _pixels = pixels;
        }

        public void SaveToFile(string path, bool isRelativePath)
        {
            int stride = _width * 4;
            // Each row starts with filter type 0 (none).
            var rows = new byte[(stride + 1) * _height];
            for (int y = 0; y < _height; y++)
                for (int x = 0; x < stride; x += 4)
                {
                    int from = y * stride + x, to = y * (stride + 1) + 1 + x;
                    rows[to] = _pixels[from + 2];
                    rows[to + 1] = _pixels[from + 1];
                    rows[to + 2] = _pixels[from];
                    rows[to + 3] = _pixels[from + 3];
                }
            var idat = new MemoryStream();
            using (var zlib = new ZLibStream(idat, CompressionLevel.Optimal, true))
                zlib.Write(rows);
            var ihdr = new byte[13];
            BinaryPrimitives.WriteInt32BigEndian(ihdr, _width);
            BinaryPrimitives.WriteInt32BigEndian(ihdr.AsSpan(4), _height);
            ihdr[8] = 8;
            ihdr[9] = 6;
            using var file = File.Create(path);
            file.Write([0x89, 0x50, 0x4E, 0x47, 0x0D, 0x0A, 0x1A, 0x0A]);
            Chunk(file, "IHDR", ihdr);
            Chunk(file, "IDAT", idat.ToArray());
            Chunk(file, "IEND", []);
        }

        private static void Chunk(Stream file, string type, byte[] data)
        {
            var head = new byte[8];
            BinaryPrimitives.WriteInt32BigEndian(head, data.Length);
            Encoding.ASCII.GetBytes(type, 0, 4, head, 4);
            // The CRC-32 of type and data.
            uint crc = 0xFFFFFFFF;
            foreach (var b in head.Skip(4).Concat(data))
            {
                crc ^= b;
                for (int k = 0; k < 8; k++)
                    crc = (crc & 1) != 0 ? 0xEDB88320 ^ (crc >> 1) : crc >> 1;
            }
            var tail = new byte[4];
            BinaryPrimitives.WriteUInt32BigEndian(tail, ~crc);
            file.Write(head);
            file.Write(data);
            file.Write(tail);
        }
    }
}
