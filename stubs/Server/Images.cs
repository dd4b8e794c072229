// Image work of the station image server stand-in (its server resizes with an image library that isn't
// here): PNG and JPEG are decoded with StbImageSharp, scaled within the asked bounds, given a thumbnail
// of the asked size and encoded in their own format with StbImageWriteSharp. WebP, which neither
// package reads, is kept as sent, with its size from the header and a copy as thumbnail.
using System;
using System.IO;
using System.Text;
using StbImageSharp;
using StbImageWriteSharp;

internal static class Images
{
    internal sealed class Result
    {
        public byte[] Image;
        public byte[] Thumbnail;
        public int Width;
        public int Height;
    }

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

    /// <summary>The stored image and its thumbnail; null when the PNG or JPEG cannot be decoded.</summary>
    public static Result Process(byte[] bytes, string kind, int maxWidth, int maxHeight, int thumbWidth, int thumbHeight, bool crop, int quality)
    {
        if (kind == "webp")
        {
            return WebP(bytes);
        }

        ImageResult decoded;
        try
        {
            decoded = ImageResult.FromMemory(bytes, StbImageSharp.ColorComponents.RedGreenBlueAlpha);
        }
        catch (Exception)
        {
            return null;
        }

        int w = decoded.Width, h = decoded.Height;
        byte[] rgba = decoded.Data;
        Result result = new Result { Image = bytes, Width = w, Height = h };
        if (w > maxWidth || h > maxHeight)
        {
            double s = Math.Min((double)maxWidth / w, (double)maxHeight / h);
            int nw = Math.Max(1, (int)Math.Round(w * s)), nh = Math.Max(1, (int)Math.Round(h * s));
            rgba = Scale(rgba, w, 0, 0, w, h, nw, nh);
            w = result.Width = nw;
            h = result.Height = nh;
            result.Image = Encode(rgba, w, h, kind, quality);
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

            result.Thumbnail = Encode(Scale(rgba, w, (w - sw) / 2, (h - sh) / 2, sw, sh, thumbWidth, thumbHeight), thumbWidth, thumbHeight, kind, quality);
        }
        else
        {
            double s = Math.Min(1.0, Math.Min((double)thumbWidth / w, (double)thumbHeight / h));
            int tw = Math.Max(1, (int)Math.Round(w * s)), th = Math.Max(1, (int)Math.Round(h * s));
            result.Thumbnail = Encode(Scale(rgba, w, 0, 0, w, h, tw, th), tw, th, kind, quality);
        }

        return result;
    }

    private static byte[] Encode(byte[] rgba, int w, int h, string kind, int quality)
    {
        MemoryStream stream = new MemoryStream();
        ImageWriter writer = new ImageWriter();
        if (kind == "jpg")
        {
            writer.WriteJpg(rgba, w, h, StbImageWriteSharp.ColorComponents.RedGreenBlueAlpha, stream, quality);
        }
        else
        {
            writer.WritePng(rgba, w, h, StbImageWriteSharp.ColorComponents.RedGreenBlueAlpha, stream);
        }

        return stream.ToArray();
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

    /// <summary>A WebP as sent, with the size of its lossy (VP8), lossless (VP8L) or extended (VP8X) header.</summary>
    private static Result WebP(byte[] b)
    {
        Result result = new Result { Image = b, Thumbnail = b };
        switch (Encoding.ASCII.GetString(b, 12, 4))
        {
            case "VP8 ":
                result.Width = (b[26] | (b[27] << 8)) & 0x3FFF;
                result.Height = (b[28] | (b[29] << 8)) & 0x3FFF;
                break;
            case "VP8L":
                int bits = b[21] | (b[22] << 8) | (b[23] << 16) | (b[24] << 24);
                result.Width = (bits & 0x3FFF) + 1;
                result.Height = ((bits >> 14) & 0x3FFF) + 1;
                break;
            case "VP8X":
                result.Width = 1 + (b[24] | (b[25] << 8) | (b[26] << 16));
                result.Height = 1 + (b[27] | (b[28] << 8) | (b[29] << 16));
                break;
        }

        return result;
    }
}
