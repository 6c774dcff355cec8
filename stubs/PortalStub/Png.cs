// Portal stand-in for tests and dev runs: writes small RGBA PNG files (media placeholders, slider captcha images).
using System.IO.Compression;
using System.Text;

namespace PortalStub;

public static class Png
{
    /// <summary>Encodes w×h pixels given as 0xRRGGBBAA.</summary>
    public static byte[] Encode(int w, int h, Func<int, int, uint> pixel)
    {
        var raw = new MemoryStream();
        using (var z = new ZLibStream(raw, CompressionLevel.Fastest, leaveOpen: true))
        {
            var row = new byte[1 + w * 4];
            for (var y = 0; y < h; y++)
            {
                for (var x = 0; x < w; x++)
                {
                    var p = pixel(x, y);
                    row[1 + x * 4] = (byte)(p >> 24); row[2 + x * 4] = (byte)(p >> 16);
                    row[3 + x * 4] = (byte)(p >> 8); row[4 + x * 4] = (byte)p;
                }
                z.Write(row);
            }
        }
        var png = new MemoryStream();
        png.Write([137, 80, 78, 71, 13, 10, 26, 10]);
        var ihdr = new byte[13];
        BE(ihdr, 0, (uint)w); BE(ihdr, 4, (uint)h);
        ihdr[8] = 8; ihdr[9] = 6; // 8-bit RGBA
        Chunk(png, "IHDR", ihdr); Chunk(png, "IDAT", raw.ToArray()); Chunk(png, "IEND", []);
        return png.ToArray();
    }

    /// <summary>A placeholder picture coloured from its name; covers and banners are wide, the rest square.</summary>
    public static byte[] ForName(string name)
    {
        var hue = (uint)name.Aggregate(17, (h, c) => h * 31 + c);
        var wide = name.StartsWith("cover") || name.StartsWith("banner");
        var (w, h) = wide ? (320, 160) : (96, 96);
        return Encode(w, h, (x, y) => Shade(hue, x, y, w, h));
    }

    /// <summary>A soft two-colour pattern, so a captcha hole or a logo can be told apart.</summary>
    public static uint Shade(uint seed, int x, int y, int w, int h)
    {
        var r = (int)(seed & 0x7F) + 60 + 60 * x / w;
        var g = (int)((seed >> 8) & 0x7F) + 50 + 50 * y / h;
        var b = (int)((seed >> 16) & 0x7F) + ((x / 16 + y / 16) % 2 == 0 ? 40 : 0);
        return (uint)(Math.Min(r, 255) << 24 | Math.Min(g, 255) << 16 | Math.Min(b, 255) << 8 | 0xFF);
    }

    private static void Chunk(Stream s, string type, byte[] data)
    {
        var head = new byte[8];
        BE(head, 0, (uint)data.Length);
        Encoding.ASCII.GetBytes(type, 0, 4, head, 4);
        s.Write(head); s.Write(data);
        var crc = new byte[4];
        BE(crc, 0, Crc(head.AsSpan(4).ToArray().Concat(data)));
        s.Write(crc);
    }

    private static void BE(byte[] b, int o, uint v)
    {
        b[o] = (byte)(v >> 24); b[o + 1] = (byte)(v >> 16); b[o + 2] = (byte)(v >> 8); b[o + 3] = (byte)v;
    }

    private static uint Crc(IEnumerable<byte> bytes)
    {
        var c = 0xFFFFFFFFu;
        foreach (var b in bytes)
        {
            c ^= b;
            for (var k = 0; k < 8; k++) c = (c & 1) != 0 ? 0xEDB88320u ^ (c >> 1) : c >> 1;
        }
        return c ^ 0xFFFFFFFFu;
    }
}
