using System;

namespace EVTARA.FIT.DotNetCommons
{
    /// <summary>
    /// The text of a key in the actual language (see <see cref="TranslationTables"/>), its placeholders filled with the arguments.
    /// </summary>
    public static class LocalizationExtensions
    {
        public static string Localize(this string key, params object[] args)
        {
            return TranslationTables.Lookup(key).FormatAux(args);
        }

        public static string Localize(this Enum value, params object[] args)
        {
            return TranslationTables.Lookup(value).FormatAux(args);
        }
    }
}
