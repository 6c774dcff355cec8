/*
 * Encodes text as a QR code with medium error correction, draws it pixel by pixel into an
 * in-memory 24-bit BMP, and loads that file into a BitmapImage. EncodeBmp builds the whole file,
 * header included, with the little-endian write helpers.
 */
using System.Runtime.InteropServices.WindowsRuntime;
using Microsoft.UI.Xaml.Media.Imaging;
using Net.Codecrete.QrCodeGenerator;
using Windows.Storage.Streams;

namespace OpenSteam.Services;

internal static class QrCodeImageFactory
{
    public static async Task<BitmapImage> CreateAsync(string content, int scale = 8, int borderModules = 2)
    {
        var qr = QrCode.EncodeText(content, QrCode.Ecc.Medium);
        var size = qr.Size;
        // Each module becomes scale×scale pixels, with borderModules of margin on each side; a
        // 25-module code with the defaults is (25 + 4) × 8 = 232 pixels square.
        var pixelSize = (size + borderModules * 2) * scale;
        var bmp = EncodeBmp(qr, scale, borderModules);

        var image = new BitmapImage();
        using var stream = new InMemoryRandomAccessStream();
        await stream.WriteAsync(bmp.AsBuffer());
        // Rewinds the stream so SetSourceAsync reads the BMP from its first byte.
        stream.Seek(0);
        await image.SetSourceAsync(stream);
        image.DecodePixelWidth = pixelSize;
        image.DecodePixelHeight = pixelSize;
        return image;
    }

    private static byte[] EncodeBmp(QrCode qr, int scale, int borderModules)
    {
        var size = qr.Size;
        var pixelSize = (size + borderModules * 2) * scale;
        // BMP rows are padded to a multiple of four bytes, so a 25-pixel row needs 75 bytes and is
        // stored as 76.
        var rowSize = (pixelSize * 3 + 3) / 4 * 4;
        var imageSize = rowSize * pixelSize;
        var fileSize = 54 + imageSize;

        var bytes = new byte[fileSize];
        // Standard BMP header: a 14-byte file header plus a 40-byte info header, so pixel data
        // starts at 54. It has one plane and 24 bits per pixel, with the other fields left zero.
        bytes[0] = (byte)'B';
        bytes[1] = (byte)'M';
        WriteInt32(bytes, 2, fileSize);
        WriteInt32(bytes, 10, 54);
        WriteInt32(bytes, 14, 40);
        WriteInt32(bytes, 18, pixelSize);
        WriteInt32(bytes, 22, pixelSize);
        WriteInt16(bytes, 26, 1);
        WriteInt16(bytes, 28, 24);
        WriteInt32(bytes, 34, imageSize);

        for (var y = 0; y < pixelSize; y++)
        {
            // With a positive height, BMP stores rows bottom-up, so file row y draws image row
            // pixelSize - 1 - y.
            var moduleY = (pixelSize - 1 - y) / scale;
            var rowOffset = 54 + y * rowSize;
            for (var x = 0; x < pixelSize; x++)
            {
                var moduleX = x / scale;
                // Subtracting the border puts margin coordinates outside the symbol, where
                // GetModule reports a light module.
                var dark = qr.GetModule(moduleX - borderModules, moduleY - borderModules);
                var color = dark ? (byte)0 : (byte)255;
                var offset = rowOffset + x * 3;
                bytes[offset] = color;
                bytes[offset + 1] = color;
                bytes[offset + 2] = color;
            }
        }

        return bytes;
    }

    private static void WriteInt16(byte[] buffer, int offset, short value)
    {
        buffer[offset] = (byte)value;
        buffer[offset + 1] = (byte)(value >> 8);
    }

    private static void WriteInt32(byte[] buffer, int offset, int value)
    {
        buffer[offset] = (byte)value;
        buffer[offset + 1] = (byte)(value >> 8);
        buffer[offset + 2] = (byte)(value >> 16);
        buffer[offset + 3] = (byte)(value >> 24);
    }
}
