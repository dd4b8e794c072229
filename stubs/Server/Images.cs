// Image work of the station image server stand-in (its server resizes with an image library that isn't
// here): type and size of PNG, JPEG and WebP from their headers, and a small PNG decoder and encoder so
// that a PNG upload is scaled within the asked bounds and gets a thumbnail of the asked size. JPEG and
// WebP (and PNG variants the decoder doesn't read) are kept as sent, with a copy as thumbnail.
using System;
using System.IO;
using System.IO.Compression;
using System.Text;

internal static class Images
{
    internal sealed class Result
    {
        public byte[] Image;
        public byte[] Thumbnail;
        public int Width;
        public int Height;
    }

    private static uint[] crcTable;

    /// <summary>"png", "jpg", "webp" from the file's first bytes, or null.</summary>
    public static string Kind(byte[] b)
    {
        if (b.Length > 24 && b[0] == 0x89 && b[1] == 'P' && b[2] == 'N' && b[3] == 'G')
        {
            return "png";
        }

        if (b.Length > 4 && b[0] == 0xFF && b[1] == 0xD8 && b[2] == 0xFF)
        {
            return "jpg";
        }

        if (b.Length > 30 && Encoding.ASCII.GetString(b, 0, 4) == "RIFF" && Encoding.ASCII.GetString(b, 8, 4) == "WEBP")
        {
            return "webp";
        }

        return null;
    }

    public static Result Process(byte[] bytes, string kind, int maxWidth, int maxHeight, int thumbWidth, int thumbHeight, bool crop)
    {
        int w = 0, h = 0;
        byte[] rgba = kind == "png" ? DecodePng(bytes, out w, out h) : null;
        if (rgba == null)
        {
            Size(bytes, kind, out w, out h);
            return new Result { Image = bytes, Thumbnail = bytes, Width = w, Height = h };
        }

        Result result = new Result { Image = bytes, Width = w, Height = h };
        if (w > maxWidth || h > maxHeight)
        {
            double s = Math.Min((double)maxWidth / w, (double)maxHeight / h);
            int nw = Math.Max(1, (int)Math.Round(w * s));
            int nh = Math.Max(1, (int)Math.Round(h * s));
            rgba = Scale(rgba, w, 0, 0, w, h, nw, nh);
            w = result.Width = nw;
            h = result.Height = nh;
            result.Image = EncodePng(rgba, w, h);
        }

        if (crop)
        {
            // Cover the thumbnail exactly, cutting the centre out of the side that is too long.
            int sw = w, sh = h;
            if ((long)w * thumbHeight > (long)h * thumbWidth)
            {
                sw = (int)Math.Max(1, (long)h * thumbWidth / thumbHeight);
            }
            else
            {
                sh = (int)Math.Max(1, (long)w * thumbHeight / thumbWidth);
            }

            result.Thumbnail = EncodePng(Scale(rgba, w, (w - sw) / 2, (h - sh) / 2, sw, sh, thumbWidth, thumbHeight), thumbWidth, thumbHeight);
        }
        else
        {
            double s = Math.Min(1.0, Math.Min((double)thumbWidth / w, (double)thumbHeight / h));
            int tw = Math.Max(1, (int)Math.Round(w * s));
            int th = Math.Max(1, (int)Math.Round(h * s));
            result.Thumbnail = EncodePng(Scale(rgba, w, 0, 0, w, h, tw, th), tw, th);
        }

        return result;
    }

    private static void Size(byte[] b, string kind, out int w, out int h)
    {
        w = h = 0;
        if (kind == "png")
        {
            w = BigEndian(b, 16);
            h = BigEndian(b, 20);
        }
        else if (kind == "jpg")
        {
            // Walk the segments up to the first start-of-frame marker (C0-CF less C4, C8, CC).
            for (int i = 2; i + 9 < b.Length && b[i] == 0xFF;)
            {
                byte m = b[i + 1];
                if (m >= 0xC0 && m <= 0xCF && m != 0xC4 && m != 0xC8 && m != 0xCC)
                {
                    h = (b[i + 5] << 8) | b[i + 6];
                    w = (b[i + 7] << 8) | b[i + 8];
                    return;
                }

                i += 2 + ((b[i + 2] << 8) | b[i + 3]);
            }
        }
        else
        {
            string chunk = Encoding.ASCII.GetString(b, 12, 4);
            if (chunk == "VP8 ")
            {
                w = (b[26] | (b[27] << 8)) & 0x3FFF;
                h = (b[28] | (b[29] << 8)) & 0x3FFF;
            }
            else if (chunk == "VP8L")
            {
                int bits = b[21] | (b[22] << 8) | (b[23] << 16) | (b[24] << 24);
                w = (bits & 0x3FFF) + 1;
                h = ((bits >> 14) & 0x3FFF) + 1;
            }
            else if (chunk == "VP8X")
            {
                w = 1 + (b[24] | (b[25] << 8) | (b[26] << 16));
                h = 1 + (b[27] | (b[28] << 8) | (b[29] << 16));
            }
        }
    }

    /// <summary>RGBA pixels of an 8-bit, non-interlaced PNG, or null for other PNGs.</summary>
    private static byte[] DecodePng(byte[] b, out int w, out int h)
    {
        w = h = 0;
        int depth = 0, type = 0, interlace = 0;
        byte[] palette = null, alpha = null;
        MemoryStream idat = new MemoryStream();
        for (int p = 8; p + 8 <= b.Length;)
        {
            int length = BigEndian(b, p);
            string chunk = Encoding.ASCII.GetString(b, p + 4, 4);
            int d = p + 8;
            switch (chunk)
            {
                case "IHDR":
                    w = BigEndian(b, d);
                    h = BigEndian(b, d + 4);
                    depth = b[d + 8];
                    type = b[d + 9];
                    interlace = b[d + 12];
                    break;
                case "PLTE":
                    palette = b.AsSpan(d, length).ToArray();
                    break;
                case "tRNS":
                    alpha = b.AsSpan(d, length).ToArray();
                    break;
                case "IDAT":
                    idat.Write(b, d, length);
                    break;
            }

            p = d + length + 4;
        }

        int channels = type switch { 0 => 1, 2 => 3, 3 => 1, 4 => 2, 6 => 4, _ => 0 };
        if (depth != 8 || interlace != 0 || channels == 0 || (type == 3 && palette == null))
        {
            return null;
        }

        idat.Position = 0;
        MemoryStream inflated = new MemoryStream();
        using (ZLibStream z = new ZLibStream(idat, CompressionMode.Decompress))
        {
            z.CopyTo(inflated);
        }

        byte[] src = inflated.ToArray();
        int stride = w * channels;
        byte[] prev = new byte[stride], row = new byte[stride], rgba = new byte[w * h * 4];
        for (int y = 0; y < h; y++)
        {
            int filter = src[y * (stride + 1)];
            for (int i = 0; i < stride; i++)
            {
                int a = i >= channels ? row[i - channels] : 0, up = prev[i], c = i >= channels ? prev[i - channels] : 0;
                int predictor = filter switch { 1 => a, 2 => up, 3 => (a + up) / 2, 4 => Paeth(a, up, c), _ => 0 };
                row[i] = (byte)(src[y * (stride + 1) + 1 + i] + predictor);
            }

            for (int x = 0; x < w; x++)
            {
                int o = (y * w + x) * 4, s = x * channels;
                switch (type)
                {
                    case 0: rgba[o] = rgba[o + 1] = rgba[o + 2] = row[s]; rgba[o + 3] = 255; break;
                    case 2: rgba[o] = row[s]; rgba[o + 1] = row[s + 1]; rgba[o + 2] = row[s + 2]; rgba[o + 3] = 255; break;
                    case 3:
                        int index = row[s];
                        rgba[o] = palette[index * 3];
                        rgba[o + 1] = palette[index * 3 + 1];
                        rgba[o + 2] = palette[index * 3 + 2];
                        rgba[o + 3] = alpha != null && index < alpha.Length ? alpha[index] : (byte)255;
                        break;
                    case 4: rgba[o] = rgba[o + 1] = rgba[o + 2] = row[s]; rgba[o + 3] = row[s + 1]; break;
                    default: Array.Copy(row, s, rgba, o, 4); break;
                }
            }

            (prev, row) = (row, prev);
        }

        return rgba;
    }

    private static int Paeth(int a, int b, int c)
    {
        int p = a + b - c, pa = Math.Abs(p - a), pb = Math.Abs(p - b), pc = Math.Abs(p - c);
        return pa <= pb && pa <= pc ? a : pb <= pc ? b : c;
    }

    /// <summary>The source rectangle averaged (or repeated) into a picture of dw x dh.</summary>
    private static byte[] Scale(byte[] rgba, int width, int sx, int sy, int sw, int sh, int dw, int dh)
    {
        byte[] result = new byte[dw * dh * 4];
        for (int y = 0; y < dh; y++)
        {
            int y0 = sy + (int)((long)y * sh / dh), y1 = Math.Max(y0 + 1, sy + (int)((long)(y + 1) * sh / dh));
            for (int x = 0; x < dw; x++)
            {
                int x0 = sx + (int)((long)x * sw / dw), x1 = Math.Max(x0 + 1, sx + (int)((long)(x + 1) * sw / dw));
                for (int c = 0; c < 4; c++)
                {
                    long sum = 0;
                    for (int yy = y0; yy < y1; yy++)
                    {
                        for (int xx = x0; xx < x1; xx++)
                        {
                            sum += rgba[(yy * width + xx) * 4 + c];
                        }
                    }

                    result[(y * dw + x) * 4 + c] = (byte)(sum / ((y1 - y0) * (x1 - x0)));
                }
            }
        }

        return result;
    }

    private static byte[] EncodePng(byte[] rgba, int w, int h)
    {
        MemoryStream pixels = new MemoryStream();
        using (ZLibStream z = new ZLibStream(pixels, CompressionLevel.Optimal, true))
        {
            for (int y = 0; y < h; y++)
            {
                z.WriteByte(0);
                z.Write(rgba, y * w * 4, w * 4);
            }
        }

        byte[] header = new byte[13];
        WriteBigEndian(header, 0, w);
        WriteBigEndian(header, 4, h);
        header[8] = 8;
        header[9] = 6;
        MemoryStream png = new MemoryStream();
        png.Write(new byte[] { 0x89, (byte)'P', (byte)'N', (byte)'G', 13, 10, 26, 10 });
        Chunk(png, "IHDR", header);
        Chunk(png, "IDAT", pixels.ToArray());
        Chunk(png, "IEND", Array.Empty<byte>());
        return png.ToArray();
    }

    private static void Chunk(Stream s, string type, byte[] data)
    {
        byte[] head = new byte[8];
        WriteBigEndian(head, 0, data.Length);
        Encoding.ASCII.GetBytes(type, 0, 4, head, 4);
        s.Write(head);
        s.Write(data);
        byte[] crc = new byte[4];
        WriteBigEndian(crc, 0, (int)Crc(head.AsSpan(4), data));
        s.Write(crc);
    }

    private static uint Crc(ReadOnlySpan<byte> type, byte[] data)
    {
        if (crcTable == null)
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

            crcTable = table;
        }

        uint crc = 0xFFFFFFFF;
        foreach (byte x in type)
        {
            crc = crcTable[(crc ^ x) & 0xFF] ^ (crc >> 8);
        }

        foreach (byte x in data)
        {
            crc = crcTable[(crc ^ x) & 0xFF] ^ (crc >> 8);
        }

        return crc ^ 0xFFFFFFFF;
    }

    private static int BigEndian(byte[] b, int i)
    {
        return (b[i] << 24) | (b[i + 1] << 16) | (b[i + 2] << 8) | b[i + 3];
    }

    private static void WriteBigEndian(byte[] b, int i, int v)
    {
        b[i] = (byte)(v >> 24);
        b[i + 1] = (byte)(v >> 16);
        b[i + 2] = (byte)(v >> 8);
        b[i + 3] = (byte)v;
    }
}
