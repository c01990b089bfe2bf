using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Xml.Linq;

namespace EVTARA.FIT.DotNetCommons
{
    /// <summary>
    /// The texts of the user interface by key, one table per language: the resources "Translations.{language}.xml"
    /// of this assembly. A key missing from the actual language's table is looked up in English, then stands for itself.
    /// </summary>
    public static class TranslationTables
    {
        private const string _DefaultLanguage = "en";
        private const string _ResourcePrefix = "Translations.";

        private static readonly Dictionary<string, Dictionary<string, string>> _tables = LoadTables();
        private static string _actualLanguage = _DefaultLanguage;

        /// <summary>
        /// The names of the languages that have a table.
        /// </summary>
        public static IEnumerable<string> SupportedLanguages
        {
            get { return _tables.Keys; }
        }

        /// <summary>
        /// The language the texts are looked up in; set to a culture name, it becomes its best supported match.
        /// </summary>
        public static string ActualLanguage
        {
            get { return _actualLanguage; }
            set { _actualLanguage = GetBestMatch(value); }
        }

        /// <summary>
        /// The supported language nearest to the culture ("de-DE" gives "de"), or English.
        /// </summary>
        public static string GetBestMatch(string cultureName)
        {
            for (var culture = new CultureInfo(cultureName); culture.Name != string.Empty; culture = culture.Parent)
            {
                if (_tables.ContainsKey(culture.Name))
                    return culture.Name;
            }
            return _DefaultLanguage;
        }

        /// <summary>
        /// The text of the key in the actual language.
        /// </summary>
        public static string Lookup(string key)
        {
            string text;
            if (_tables[_actualLanguage].TryGetValue(key, out text) || _tables[_DefaultLanguage].TryGetValue(key, out text))
                return text;
            return key;
        }

        /// <summary>
        /// The text of an enum value, by the key "Type.Value".
        /// </summary>
        public static string Lookup(Enum value)
        {
            return Lookup(value.GetType().Name + "." + value);
        }

        private static Dictionary<string, Dictionary<string, string>> LoadTables()
        {
            var assembly = typeof(TranslationTables).Assembly;
            var tables = new Dictionary<string, Dictionary<string, string>>();
            foreach (var name in assembly.GetManifestResourceNames().Where(n => n.StartsWith(_ResourcePrefix) && n.EndsWith(".xml")))
            {
                using (var stream = assembly.GetManifestResourceStream(name))
                {
                    var language = name.Substring(_ResourcePrefix.Length, name.Length - _ResourcePrefix.Length - ".xml".Length);
                    tables[language] = XDocument.Load(stream).Root.Elements("Text").ToDictionary(e => (string)e.Attribute("Key"), e => e.Value);
                }
            }
            return tables;
        }
    }
}
