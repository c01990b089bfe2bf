// Stand-in for the Android API (Mono.Android): only the members the project calls, with plain behaviour.
using System;
using System.IO;
using System.Runtime.InteropServices;
using Imaging = System.Drawing.Imaging;

namespace Android.Graphics
{
    /// <summary>Holds ARGB pixels; encodes PNG/JPEG through System.Drawing.</summary>
    public class Bitmap : Java.Lang.Object
    {
        public enum Config
        {
            Alpha8,
            Argb8888
        }

        public enum CompressFormat
        {
            Jpeg,
            Png
        }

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

        public int RowBytes
        {
            get { return Width * (_config == Config.Alpha8 ? 1 : 4); }
        }

        public int ByteCount
        {
            get { return RowBytes * Height; }
        }

        public Config GetConfig()
        {
            return _config;
        }

        public AndroidBitmapInfo GetBitmapInfo()
        {
            return new AndroidBitmapInfo { Width = (uint)Width, Height = (uint)Height, Stride = (uint)RowBytes };
        }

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
            // Coordinates outside the bitmap give an IndexOutOfRangeException or the wrong row's
            // pixel here, unlike Android, which throws IllegalArgumentException.
            return _pixels[y * Width + x];
        }

        public void SetPixels(int[] pixels, int offset, int stride, int x, int y, int width, int height)
        {
            for (int row = 0; row < height; row++)
                Array.Copy(pixels, offset + row * stride, _pixels, (y + row) * Width + x, width);
        }

        /// <summary>Scales by taking the nearest source pixel.</summary>
        public static Bitmap CreateScaledBitmap(Bitmap src, int dstWidth, int dstHeight, bool filter)
        {
            int[] pixels = new int[dstWidth * dstHeight];
            for (int y = 0; y < dstHeight; y++)
            {
                for (int x = 0; x < dstWidth; x++)
                {
                    pixels[y * dstWidth + x] = src._pixels[(y * src.Height / dstHeight) * src.Width + x * src.Width / dstWidth];
                }
            }
            return new Bitmap(dstWidth, dstHeight, src._config, pixels);
        }

        public Bitmap Copy(Config config, bool isMutable)
        {
            // The pixels are cloned unchanged whatever config is asked for, unlike Android, which
            // converts them to the new config.
            return new Bitmap(Width, Height, config, (int[])_pixels.Clone());
        }

        /// <summary>Writes the pixels as Android keeps them: RGBA bytes for Argb8888, the alpha byte for Alpha8.</summary>
        public void CopyPixelsToBuffer(Java.Nio.ByteBuffer dst)
        {
            byte[] bytes = new byte[ByteCount];
            for (int index = 0; index < _pixels.Length; index++)
            {
                int argb = _pixels[index];
                if (_config == Config.Alpha8)
                {
                    bytes[index] = (byte)(argb >> 24);
                }
                else
                {
                    bytes[index * 4] = (byte)(argb >> 16);
                    bytes[index * 4 + 1] = (byte)(argb >> 8);
                    bytes[index * 4 + 2] = (byte)argb;
                    bytes[index * 4 + 3] = (byte)(argb >> 24);
                }
            }
            dst.Put(bytes);
        }

        public bool Compress(CompressFormat format, int quality, Stream stream)
        {
            using (var image = new System.Drawing.Bitmap(Width, Height, Imaging.PixelFormat.Format32bppArgb))
            {
                var data = image.LockBits(new System.Drawing.Rectangle(0, 0, Width, Height), Imaging.ImageLockMode.WriteOnly, Imaging.PixelFormat.Format32bppArgb);
                Marshal.Copy(_pixels, 0, data.Scan0, _pixels.Length);
                image.UnlockBits(data);
                // The quality argument is ignored here, unlike Android, where it sets the JPEG
                // compression level.
                image.Save(stream, format == CompressFormat.Jpeg ? Imaging.ImageFormat.Jpeg : Imaging.ImageFormat.Png);
            }
            return true;
        }

        /// <summary>Decodes PNG, JPEG and the other formats System.Drawing reads; null when the data is no image.</summary>
        internal static Bitmap Decode(Stream stream)
        {
            try
            {
                using (var image = new System.Drawing.Bitmap(stream))
                {
                    var data = image.LockBits(new System.Drawing.Rectangle(0, 0, image.Width, image.Height), Imaging.ImageLockMode.ReadOnly, Imaging.PixelFormat.Format32bppArgb);
                    int[] pixels = new int[image.Width * image.Height];
                    Marshal.Copy(data.Scan0, pixels, 0, pixels.Length);
                    image.UnlockBits(data);
                    return new Bitmap(image.Width, image.Height, Config.Argb8888, pixels);
                }
            }
            catch (ArgumentException)
            {
                return null;
            }
        }

        public void Recycle()
        {
            // Pixels read later give 0 in this stub, unlike Android, where a recycled bitmap's
            // GetPixel throws.
            Array.Clear(_pixels, 0, _pixels.Length);
            IsRecycled = true;
        }
    }
}
