using Hjg.Pngcs;
using Xunit;

namespace PrivoLin.Tests;

public sealed class PngTests
{
    private const int Size = 16;
    private static readonly byte[] Picture = new byte[Size * Size * 4];

    static PngTests() => new Random(1).NextBytes(Picture);

    [Fact]
    public void SwapRedBlueUnfiltersEveryFilterTypeAndEncodeWritesThePicture()
    {
        var path = Path.GetTempFileName();
        var swapped = Picture.Select((b, i) => (i % 4) switch { 0 => Picture[i + 2], 2 => Picture[i - 2], _ => b }).ToArray();
        foreach (var filter in new[] { FilterType.FILTER_NONE, FilterType.FILTER_SUB, FilterType.FILTER_UP, FilterType.FILTER_AVERAGE, FilterType.FILTER_PAETH })
        {
            Write(path, Picture, alpha: true, filter);
            Assert.True(PngFix.SwapRedBlue(path));
            Assert.Equal(swapped, Pixels(path));
        }
        File.WriteAllBytes(path, Png.Encode(Picture, Size, Size, false));
        Assert.Equal(Picture, Pixels(path));
        File.Delete(path);
    }

    [Fact]
    public void SwapRedBlueLeavesWhatIsNotAnRgbaPngAlone()
    {
        var path = Path.GetTempFileName();
        Write(path, Picture.Take(Size * Size * 3).ToArray(), alpha: false, FilterType.FILTER_NONE);
        foreach (var file in new[] { File.ReadAllBytes(path), "not a picture, but long enough to be read"u8.ToArray() })
        {
            File.WriteAllBytes(path, file);
            Assert.False(PngFix.SwapRedBlue(path));
            Assert.Equal(file, File.ReadAllBytes(path));
        }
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

    internal static byte[] Pixels(string path)
    {
        using var stream = File.OpenRead(path);
        var reader = new PngReader(stream);
        var pixels = Enumerable.Range(0, reader.ImgInfo.Rows).SelectMany(y => reader.ReadRowByte(y).ScanlineB).ToArray();
        reader.End();
        return pixels;
    }
}
