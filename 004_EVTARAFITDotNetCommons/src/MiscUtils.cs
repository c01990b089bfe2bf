using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;

namespace EVTARA.FIT.DotNetCommons
{
    /// <summary>
    /// Small helpers shared by every part: invariant-culture formatting and parsing, casts, key/value files.
    /// </summary>
    public static class MiscUtils
    {
        /// <summary>
        /// Formats the value with the invariant culture.
        /// </summary>
        public static string ToInvariantString(this object value)
        {
            return Convert.ToString(value, CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// Casts the value to T, with a message that names both types when it isn't one.
        /// </summary>
        public static T Cast<T>(object value)
        {
            if (value == null || value is T)
                return (T)value;
            throw new InvalidCastException(string.Format("Cannot cast {0} to {1}.", value.GetType().FullName, typeof(T).FullName));
        }

        public static bool IsNullOrWhiteSpace(string value)
        {
            return string.IsNullOrWhiteSpace(value);
        }

        /// <summary>
        /// Parses "true"/"false" (any case) or a number (non-zero is true); returns the default otherwise.
        /// </summary>
        public static bool TryParseBool(string value, bool defaultValue)
        {
            bool result;
            if (bool.TryParse(value == null ? null : value.Trim(), out result))
                return result;
            long number;
            if (long.TryParse(value, NumberStyles.Integer, CultureInfo.InvariantCulture, out number))
                return number != 0;
            return defaultValue;
        }

        /// <summary>
        /// Reads a file of "key=value" lines. Blank lines and lines starting with '#' or ';' are skipped.
        /// </summary>
        public static Dictionary<string, string> ReadKVPFile(string path)
        {
            var result = new Dictionary<string, string>();
            foreach (var line in File.ReadAllLines(path))
            {
                var text = line.Trim();
                if (text.Length == 0 || text.StartsWith("#") || text.StartsWith(";"))
                    continue;
                var eq = text.IndexOf('=');
                if (eq <= 0)
                    continue;
                result[text.Substring(0, eq).Trim()] = text.Substring(eq + 1).Trim();
            }
            return result;
        }
    }
}
