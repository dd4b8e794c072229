// Stand-in for UnityEngine.ImageConversion (the engine is not available here): LoadImage really decodes
// PNG and JPEG data (with StbImageSharp) into the texture's size and pixels.
using System;
using StbImageSharp;

namespace UnityEngine
{
    public static class ImageConversion
    {
        public static bool LoadImage(this Texture2D tex, byte[] data) => LoadImage(tex, data, false);

        /// <summary>Replaces the texture's size and pixels with the PNG or JPEG image; false (texture unchanged) for other data.</summary>
        public static bool LoadImage(this Texture2D tex, byte[] data, bool markNonReadable)
        {
            if (tex == null)
            {
                throw new NullReferenceException("tex");
            }
            if (data == null || !(IsPng(data) || IsJpeg(data)))
            {
                return false;
            }
            ImageResult image;
            try
            {
                image = ImageResult.FromMemory(data, ColorComponents.RedGreenBlueAlpha);
            }
            catch (Exception)
            {
                return false;
            }
            int w = image.Width;
            int h = image.Height;
            var pixels = new Color32[w * h];
            // The decoder gives the top row first; the engine keeps the bottom row first.
            for (int y = 0; y < h; y++)
            {
                int src = (h - 1 - y) * w * 4;
                for (int x = 0; x < w; x++, src += 4)
                {
                    pixels[y * w + x] = new Color32(image.Data[src], image.Data[src + 1], image.Data[src + 2], image.Data[src + 3]);
                }
            }
            tex.SetPixelData(w, h, pixels);
            return true;
        }

        private static bool IsPng(byte[] d) => d.Length > 8 && d[0] == 0x89 && d[1] == 0x50 && d[2] == 0x4E && d[3] == 0x47;

        private static bool IsJpeg(byte[] d) => d.Length > 3 && d[0] == 0xFF && d[1] == 0xD8 && d[2] == 0xFF;
    }
}
