// Stand-in for the Android API (Mono.Android): only the members the project calls, with plain behaviour.
using System;
using System.Globalization;

namespace Android.Graphics
{
    /// <summary>An ARGB colour.</summary>
    public struct Color
    {
        public Color(int argb) : this()
        {
            Argb = argb;
        }

        public Color(int r, int g, int b) : this(unchecked((int)0xff000000) | r << 16 | g << 8 | b)
        {
        }

        public int Argb { get; private set; }

        public static Color ParseColor(string colorString)
        {
            var argb = uint.Parse(colorString.TrimStart('#'), NumberStyles.HexNumber);
            return new Color((int)(colorString.Length <= 7 ? argb | 0xff000000 : argb));
        }

        public static implicit operator int(Color color)
        {
            return color.Argb;
        }
    }
}
