// Stand-in for the Android API (Mono.Android): only the members the project calls, with plain behaviour.
using System.Globalization;

namespace Java.Util
{
    /// <summary>The device's locale: the current culture's language and country.</summary>
    public class Locale : Java.Lang.Object
    {
        public static Locale Default
        {
            get { return new Locale(CultureInfo.CurrentCulture); }
        }

        private Locale(CultureInfo culture)
        {
            Language = culture.TwoLetterISOLanguageName;
            Country = culture.Name.Contains("-") ? new RegionInfo(culture.Name).TwoLetterISORegionName : "";
        }

        public string Language { get; private set; }

        public string Country { get; private set; }
    }
}
