// Stand-in for the Android API (Mono.Android): only the members the project calls, with plain behaviour.
using System.IO;

namespace Android.Graphics
{
    public static class BitmapFactory
    {
        public static Bitmap DecodeStream(Stream stream)
        {
            return Bitmap.Decode(stream);
        }

        public static Bitmap DecodeFile(string pathName)
        {
            if (!File.Exists(pathName))
            {
                return null;
            }
            using (var stream = File.OpenRead(pathName))
            {
                return Bitmap.Decode(stream);
            }
        }
    }
}
