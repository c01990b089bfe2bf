// Stand-in for the Android API (Mono.Android): only the members the project calls, with plain behaviour.
namespace Android.Graphics
{
    /// <summary>An ARGB colour.</summary>
    public struct Color
    {
        public static readonly Color Black = new Color(unchecked((int)0xff000000));
        public static readonly Color Red = new Color(unchecked((int)0xffff0000));
        public static readonly Color Transparent = new Color(0);
        public static readonly Color White = new Color(unchecked((int)0xffffffff));
        public static readonly Color Yellow = new Color(unchecked((int)0xffffff00));

        private readonly int _argb;

        public Color(int argb)
        {
            _argb = argb;
        }

        public Color(int red, int green, int blue, int alpha) : this(alpha << 24 | red << 16 | green << 8 | blue)
        {
        }

        public static Color Argb(int alpha, int red, int green, int blue)
        {
            return new Color(red, green, blue, alpha);
        }

        public static Color Rgb(int red, int green, int blue)
        {
            return Argb(0xff, red, green, blue);
        }

        /// <summary>
        /// Only hex parses here; colour names like "red", which Android accepts, throw
        /// FormatException, and the '#' is optional, unlike Android.
        /// </summary>
        public static Color ParseColor(string colorString)
        {
            var argb = uint.Parse(colorString.TrimStart('#'), System.Globalization.NumberStyles.HexNumber);
            return new Color((int)(colorString.Length <= 7 ? argb | 0xff000000 : argb));
        }

        public int ToArgb()
        {
            return _argb;
        }

        public static implicit operator int(Color color)
        {
            return color._argb;
        }
    }
}
