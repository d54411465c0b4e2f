// Stand-in replacement for the app's server, which is not in the repository: the certificate
// image. The real server draws one; this is a small PNG of coloured bars computed from the text.
using System.Buffers.Binary;
using System.IO.Compression;
using System.Security.Cryptography;
using System.Text;

namespace MilaDor.Backend;

static class CertificateImage
{
    const int Bars = 8, BarWidth = 24, Height = 64;

    /// <summary>An RGB PNG of eight vertical bars coloured by a hash of name, exam and date.</summary>
    public static byte[] Png(string name, string exam, string date)
    {
        var hash = SHA256.HashData(Encoding.UTF8.GetBytes($"{name}\n{exam}\n{date}"));
        int width = Bars * BarWidth;
        var raw = new byte[Height * (1 + width * 3)];
        for (int y = 0, i = 0; y < Height; y++)
        {
            raw[i++] = 0; // row filter: none
            for (int x = 0; x < width; x++, i += 3)
                Array.Copy(hash, x / BarWidth * 3, raw, i, 3);
        }
        var pixels = new MemoryStream();
        using (var z = new ZLibStream(pixels, CompressionLevel.Optimal))
            z.Write(raw);
        var header = new byte[13];
        BinaryPrimitives.WriteInt32BigEndian(header, width);
        BinaryPrimitives.WriteInt32BigEndian(header.AsSpan(4), Height);
        header[8] = 8; // bits per sample
        header[9] = 2; // colour type: RGB
        var png = new MemoryStream();
        png.Write([137, 80, 78, 71, 13, 10, 26, 10]);
        Chunk(png, "IHDR", header);
        Chunk(png, "IDAT", pixels.ToArray());
        Chunk(png, "IEND", []);
        return png.ToArray();
    }

    static void Chunk(Stream png, string type, byte[] data)
    {
        var body = Encoding.ASCII.GetBytes(type).Concat(data).ToArray();
        var number = new byte[4];
        BinaryPrimitives.WriteInt32BigEndian(number, data.Length);
        png.Write(number);
        png.Write(body);
        BinaryPrimitives.WriteUInt32BigEndian(number, Crc32(body));
        png.Write(number);
    }

    static uint Crc32(byte[] data)
    {
        uint c = 0xFFFFFFFF;
        foreach (var b in data)
        {
            c ^= b;
            for (int k = 0; k < 8; k++)
                c = (c & 1) != 0 ? (c >> 1) ^ 0xEDB88320 : c >> 1;
        }
        return ~c;
    }
}
