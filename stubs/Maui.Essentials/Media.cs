// Stand-in for Microsoft.Maui.Media.Screenshot of MAUI Essentials: there is no screen, so the
// capture is a blank (white) PNG of a phone's size.
using System.IO.Compression;
using System.Text;

namespace Microsoft.Maui.Media;

public enum ScreenshotFormat
{
    Png,
    Jpeg
}

public interface IScreenshotResult
{
    int Width { get; }

    int Height { get; }

    Task<Stream> OpenReadAsync(ScreenshotFormat format = ScreenshotFormat.Png, int quality = 100);
}

public static class Screenshot
{
    public static Task<IScreenshotResult> CaptureAsync()
    {
        Console.WriteLine("[screenshot] blank capture");
        return Task.FromResult<IScreenshotResult>(new BlankScreenshot(360, 640));
    }

    private sealed class BlankScreenshot : IScreenshotResult
    {
        public BlankScreenshot(int width, int height)
        {
            Width = width;
            Height = height;
        }

        public int Width { get; }

        public int Height { get; }

        public Task<Stream> OpenReadAsync(ScreenshotFormat format = ScreenshotFormat.Png, int quality = 100)
        {
            if (format != ScreenshotFormat.Png)
            {
                throw new NotSupportedException($"Screenshot format {format}");
            }
            return Task.FromResult<Stream>(new MemoryStream(BlankPng(Width, Height)));
        }
    }

    /// <summary>
    /// An 8-bit greyscale PNG with every pixel white.
    /// </summary>
    private static byte[] BlankPng(int width, int height)
    {
        var header = new byte[13];
        WriteBigEndian(header, 0, (uint)width);
        WriteBigEndian(header, 4, (uint)height);
        header[8] = 8; // bit depth; colour type 0 (greyscale), default compression, filter, no interlace

        var pixels = new MemoryStream();
        using (var zlib = new ZLibStream(pixels, CompressionLevel.Optimal, leaveOpen: true))
        {
            var row = new byte[width + 1]; // filter byte 0, then the row
            Array.Fill(row, (byte)0xFF, 1, width);
            for (var y = 0; y < height; y++)
            {
                zlib.Write(row);
            }
        }

        var png = new MemoryStream();
        png.Write(new byte[] { 0x89, (byte)'P', (byte)'N', (byte)'G', 0x0D, 0x0A, 0x1A, 0x0A });
        WriteChunk(png, "IHDR", header);
        WriteChunk(png, "IDAT", pixels.ToArray());
        WriteChunk(png, "IEND", Array.Empty<byte>());
        return png.ToArray();
    }

    private static void WriteChunk(Stream png, string type, byte[] data)
    {
        var buffer = new byte[4];
        WriteBigEndian(buffer, 0, (uint)data.Length);
        png.Write(buffer);
        var typeAndData = Encoding.ASCII.GetBytes(type).Concat(data).ToArray();
        png.Write(typeAndData);
        WriteBigEndian(buffer, 0, Crc32(typeAndData));
        png.Write(buffer);
    }

    private static void WriteBigEndian(byte[] buffer, int offset, uint value)
    {
        buffer[offset] = (byte)(value >> 24);
        buffer[offset + 1] = (byte)(value >> 16);
        buffer[offset + 2] = (byte)(value >> 8);
        buffer[offset + 3] = (byte)value;
    }

    private static uint Crc32(byte[] data)
    {
        var crc = 0xFFFFFFFFu;
        foreach (var b in data)
        {
            crc ^= b;
            for (var k = 0; k < 8; k++)
            {
                crc = (crc & 1) != 0 ? 0xEDB88320u ^ (crc >> 1) : crc >> 1;
            }
        }
        return crc ^ 0xFFFFFFFFu;
    }
}
