// Stand-in for the Android API (Mono.Android): only the members the project calls, with plain behaviour.
using System.IO;

namespace Android.Graphics
{
    /// <summary>Reads images (PNG, JPEG, BMP) into bitmaps.</summary>
    public static class BitmapFactory
    {
        public static Bitmap DecodeFile(string pathName)
        {
            using (var stream = File.OpenRead(pathName))
                return DecodeStream(stream);
        }

        public static Bitmap DecodeStream(Stream stream)
        {
            using (var image = new System.Drawing.Bitmap(stream))
            {
                var bitmap = Bitmap.CreateBitmap(image.Width, image.Height, Bitmap.Config.Argb8888);
                var row = new int[image.Width];
                for (int y = 0; y < image.Height; y++)
                {
                    for (int x = 0; x < image.Width; x++)
                        row[x] = image.GetPixel(x, y).ToArgb();
                    bitmap.SetPixels(row, 0, image.Width, 0, y, image.Width, 1);
                }
                return bitmap;
            }
        }
    }
}
