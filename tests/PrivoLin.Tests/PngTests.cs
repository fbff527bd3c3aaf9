/*
 * Checks PngFix.SwapRedBlue and Png.Encode against files written and read with the Pngcs library.
 * A fixed 16 by 16 RGBA picture of seeded random bytes is written once per filter type, swapped in
 * place and read back. An RGB file, a non-PNG file and an Adam7-interlaced file must each be
 * reported false and left byte for byte unchanged. The interlaced file is assembled by hand, with
 * its own chunks and CRC.
 */
using System.IO.Compression;
using System.Text;
using Hjg.Pngcs;
using Xunit;

namespace PrivoLin.Tests;

public sealed class PngTests
{
    private const int Size = 16;
    /// <summary>
    /// Four bytes per pixel, red, green, blue, alpha: 1024 bytes in all.
    /// </summary>
    private static readonly byte[] Picture = new byte[Size * Size * 4];

    /// <summary>
    /// Seed 1 gives the same bytes on every run.
    /// </summary>
    static PngTests() => new Random(1).NextBytes(Picture);

    [Fact]
    public void SwapRedBlueUnfiltersEveryFilterTypeAndEncodeWritesThePicture()
    {
        var path = Path.GetTempFileName();
        // In each pixel bytes 0 and 2 trade places: (10, 20, 30, 40) becomes (30, 20, 10, 40).
        var swapped = Picture.Select((b, i) => (i % 4) switch { 0 => Picture[i + 2], 2 => Picture[i - 2], _ => b }).ToArray();
        // Filtered rows store differences between bytes, so the swap must unfilter every type to
        // reach the true colours.
        foreach (var filter in new[] { FilterType.FILTER_NONE, FilterType.FILTER_SUB, FilterType.FILTER_UP, FilterType.FILTER_AVERAGE, FilterType.FILTER_PAETH })
        {
            Write(path, Picture, alpha: true, filter);
            Assert.True(PngFix.SwapRedBlue(path));
            Assert.Equal(swapped, Pixels(path));
        }
        // Encode's file must read back as the exact input.
        File.WriteAllBytes(path, Png.Encode(Picture, Size, Size, false));
        Assert.Equal(Picture, Pixels(path));
        File.Delete(path);
    }

    [Fact]
    public void SwapRedBlueLeavesWhatIsNotAnRgbaPngAlone()
    {
        var path = Path.GetTempFileName();
        // The first 768 bytes as three per pixel, for an RGB file without alpha.
        Write(path, Picture.Take(Size * Size * 3).ToArray(), alpha: false, FilterType.FILTER_NONE);
        foreach (var file in new[] { File.ReadAllBytes(path), "not a picture, but long enough to be read"u8.ToArray() })
        {
            File.WriteAllBytes(path, file);
            Assert.False(PngFix.SwapRedBlue(path));
            Assert.Equal(file, File.ReadAllBytes(path));
        }
        File.Delete(path);
    }

    [Fact]
    public void SwapRedBlueLeavesAnInterlacedPngAlone()
    {
        var path = Path.GetTempFileName();
        var file = Interlaced(Picture);
        File.WriteAllBytes(path, file);
        // Reading it back first shows the hand-built file is a valid PNG, so a false result means
        // refusal, not a broken file.
        Assert.Equal(Picture, Pixels(path));
        Assert.False(PngFix.SwapRedBlue(path));
        Assert.Equal(file, File.ReadAllBytes(path));
        File.Delete(path);
    }

    private static void Write(string path, byte[] pixels, bool alpha, FilterType filter)
    {
        var info = new ImageInfo(Size, Size, 8, alpha);
        using var stream = File.Create(path);
        var writer = new PngWriter(stream, info);
        writer.SetFilterType(filter);
        for (var y = 0; y < Size; y++)
            writer.WriteRowByte(pixels.Skip(y * info.BytesPerRow).Take(info.BytesPerRow).ToArray(), y);
        writer.End();
    }

    // An 8-bit RGBA PNG saved with Adam7 interlacing: seven passes, each of every dx-th pixel of
    // every dy-th row from (x0, y0), with unfiltered rows.
    private static byte[] Interlaced(byte[] pixels)
    {
        var rows = new MemoryStream();
        // Pass (x0, y0, dx, dy); the first, (0, 0, 8, 8), covers rows 0 and 8 at columns 0 and 8:
        // two rows of two pixels.
        foreach (var (x0, y0, dx, dy) in new[] { (0, 0, 8, 8), (4, 0, 8, 8), (0, 4, 4, 8), (2, 0, 4, 4), (0, 2, 2, 4), (1, 0, 2, 2), (0, 1, 1, 2) })
            for (var y = y0; y < Size; y += dy)
            {
                // Each row of each pass begins with its filter byte, 0 for none.
                rows.WriteByte(0);
                for (var x = x0; x < Size; x += dx)
                    rows.Write(pixels, (y * Size + x) * 4, 4);
            }
        var data = new MemoryStream();
        // leaveOpen keeps data readable after the zlib stream is disposed, which flushes it.
        using (var zlib = new ZLibStream(data, CompressionLevel.Optimal, true))
            rows.WriteTo(zlib);
        // Width, height, 8 bits per channel, colour type 6 (RGBA), compression 0, filter 0 and
        // interlace method 1 (Adam7).
        byte[] header = [.. BigEndian(Size), .. BigEndian(Size), 8, 6, 0, 0, 1];
        // The eight-byte PNG signature, then header, data and end chunks.
        return [0x89, 0x50, 0x4E, 0x47, 0x0D, 0x0A, 0x1A, 0x0A, .. Chunk("IHDR", header), .. Chunk("IDAT", data.ToArray()), .. Chunk("IEND", [])];
    }

    private static byte[] Chunk(string kind, byte[] data)
    {
        byte[] body = [.. Encoding.ASCII.GetBytes(kind), .. data];
        // CRC-32 with polynomial 0xEDB88320, bit by bit over type and data, starting from all ones
        // and inverted at the end, as PNG requires.
        var crc = ~body.Aggregate(~0u, (c, b) => Enumerable.Range(0, 8).Aggregate(c ^ b, (bits, _) => (bits & 1) != 0 ? 0xEDB88320 ^ (bits >> 1) : bits >> 1));
        // The length counts the data only, not the four type bytes.
        return [.. BigEndian(data.Length), .. body, .. BigEndian((int)crc)];
    }

    private static byte[] BigEndian(int value) => [(byte)(value >> 24), (byte)(value >> 16), (byte)(value >> 8), (byte)value];

    internal static byte[] Pixels(string path)
    {
        using var stream = File.OpenRead(path);
        var reader = new PngReader(stream);
        // Rows are read in order and their bytes joined into one array, four per pixel for RGBA.
        var pixels = Enumerable.Range(0, reader.ImgInfo.Rows).SelectMany(y => reader.ReadRowByte(y).ScanlineB).ToArray();
        reader.End();
        return pixels;
    }
}
