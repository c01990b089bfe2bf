// Stand-in for the Android API (Mono.Android): only the members the project calls, with plain behaviour.
using System;
using System.IO;

namespace Android.Graphics
{
    /// <summary>An image held as ARGB pixels, one int each.</summary>
    public sealed class Bitmap : Java.Lang.Object
    {
        private readonly int[] _pixels;
        private readonly Config _config;

        private Bitmap(int width, int height, Config config, int[] pixels)
        {
            Width = width;
            Height = height;
            _config = config;
            _pixels = pixels;
        }

        public int Width { get; private set; }

        public int Height { get; private set; }

        public bool IsRecycled { get; private set; }

        public static Bitmap CreateBitmap(int width, int height, Config config)
        {
            return new Bitmap(width, height, config, new int[width * height]);
        }

        public static Bitmap CreateBitmap(int[] colors, int offset, int stride, int width, int height, Config config)
        {
            var bitmap = CreateBitmap(width, height, config);
            bitmap.SetPixels(colors, offset, stride, 0, 0, width, height);
            return bitmap;
        }

        public int GetPixel(int x, int y)
        {
            return _pixels[y * Width + x];
        }

        public void SetPixels(int[] pixels, int offset, int stride, int x, int y, int width, int height)
        {
            for (int row = 0; row < height; row++)
                Array.Copy(pixels, offset + row * stride, _pixels, (y + row) * Width + x, width);
        }

        public Config GetConfig()
        {
            return _config;
        }

        /// <summary>Writes the image as PNG or JPEG.</summary>
        public bool Compress(CompressFormat format, int quality, Stream stream)
        {
            using (var image = new System.Drawing.Bitmap(Width, Height, System.Drawing.Imaging.PixelFormat.Format32bppArgb))
            {
                for (int y = 0; y < Height; y++)
                    for (int x = 0; x < Width; x++)
                        image.SetPixel(x, y, System.Drawing.Color.FromArgb(GetPixel(x, y)));
                image.Save(stream, format == CompressFormat.Png ? System.Drawing.Imaging.ImageFormat.Png : System.Drawing.Imaging.ImageFormat.Jpeg);
            }
            return true;
        }

        public void Recycle()
        {
            IsRecycled = true;
        }

        public sealed class Config
        {
            public static readonly Config Alpha8 = new Config();
            public static readonly Config Argb8888 = new Config();
        }

        public enum CompressFormat
        {
            Jpeg = 0,
            Png = 1,
        }
    }
}
