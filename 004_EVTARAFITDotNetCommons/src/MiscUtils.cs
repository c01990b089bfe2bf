using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;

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
        public static T Cast<T>(this object value)
        {
            // Null passes through as T's null. For a non-nullable value type T, unboxing null
            // throws instead.
            if (value == null || value is T)
                return (T)value;
            throw new InvalidCastException(string.Format("Cannot cast {0} to {1}.", value.GetType().FullName, typeof(T).FullName));
        }

        public static bool IsNullOrWhiteSpace(this string value)
        {
            return string.IsNullOrWhiteSpace(value);
        }

        /// <summary>
        /// Parses "true"/"false" (any case) or a number (non-zero is true); returns the default otherwise.
        /// </summary>
        public static bool TryParseBool(this string value, bool defaultValue)
        {
            bool result;
            if (bool.TryParse(value == null ? null : value.Trim(), out result))
                return result;
            long number;
            // Integer style allows a sign and surrounding white space: "-1" and " 2 " are true,
            // "0" is false, "1.0" falls to the default.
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
                // Skips lines with no '=' and lines with an empty key such as "=x". The split is
                // at the first '=', so "a=b=c" gives "a" → "b=c". A later duplicate key overwrites
                // an earlier one.
                if (eq <= 0)
                    continue;
                result[text.Substring(0, eq).Trim()] = text.Substring(eq + 1).Trim();
            }
            return result;
        }

        /// <summary>
        /// Parses a number written with the invariant culture; returns the default otherwise.
        /// </summary>
        public static double TryParseDouble(this string value, double defaultValue = 0.0)
        {
            double result;
            // Float style takes no thousands separator: "1,5" gives the default and "1.5e3" gives
            // 1500.
            return double.TryParse(value, NumberStyles.Float, CultureInfo.InvariantCulture, out result) ? result : defaultValue;
        }

        /// <summary>
        /// Parses an integer written with the invariant culture; returns the default otherwise.
        /// </summary>
        public static int TryParseInt(this string value, int defaultValue = 0)
        {
            int result;
            return int.TryParse(value, NumberStyles.Integer, CultureInfo.InvariantCulture, out result) ? result : defaultValue;
        }

        /// <summary>
        /// Parses a hexadecimal integer, with or without a leading "0x"; returns the default otherwise.
        /// </summary>
        public static int TryParseHexInt(this string value, int defaultValue = 0)
        {
            if (value == null)
                return defaultValue;
            value = value.Trim();
            // AllowHexSpecifier doesn't accept a "0x" prefix itself, hence the stripping. "0xFF"
            // gives 255, and eight digits wrap into the sign bit: "FFFFFFFF" gives -1.
            if (value.StartsWith("0x", StringComparison.OrdinalIgnoreCase))
                value = value.Substring(2);
            int result;
            return int.TryParse(value, NumberStyles.AllowHexSpecifier, CultureInfo.InvariantCulture, out result) ? result : defaultValue;
        }

        /// <summary>
        /// Parses a version such as "1.2"; returns null when the text is not one.
        /// </summary>
        public static Version TryParseVersion(string value)
        {
            Version result;
            return Version.TryParse(value == null ? null : value.Trim(), out result) ? result : null;
        }

        /// <summary>
        /// Parses the name or number of an enum member; returns the enum's default value otherwise.
        /// </summary>
        public static T TryParseEnum<T>(this string value, bool ignoreCase) where T : struct
        {
            T result;
            // A number that names no member still parses, e.g. "42" gives (T)42.
            return Enum.TryParse(value, ignoreCase, out result) ? result : default(T);
        }

        public static bool EqualsIgnoreCase(this string value, string other)
        {
            return string.Equals(value, other, StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// Gets the value of the named attribute, or null when the element has none.
        /// </summary>
        public static string GetAttributeValue(this System.Xml.Linq.XElement element, string name)
        {
            var attribute = element.Attribute(name);
            return attribute == null ? null : attribute.Value;
        }

        /// <summary>
        /// Gets the value of the named child element, or the default when there is none.
        /// </summary>
        public static string GetElementValue(this System.Xml.Linq.XElement element, string name, string defaultValue = null)
        {
            var child = element.Element(name);
            return child == null ? defaultValue : child.Value;
        }

        #region Used by 002 Applications

        /// <summary>
        /// Name of an enum value with its enclosing types, e.g. "EventIDs.Window.DeviceSetupClosed".
        /// </summary>
        public static string FullName(this Enum value)
        {
            string name = value.ToString();
            // Prepends each declaring type from the enum outward; the namespace is never included.
            for (Type t = value.GetType(); t != null; t = t.DeclaringType)
                name = t.Name + "." + name;
            return name;
        }

        /// <summary>
        /// Name of a type with its generic arguments, e.g. "Dictionary<String, Int32>".
        /// </summary>
        public static string GenericFriendlyName(this Type type)
        {
            // A generic type's Name carries a backtick and its arity, e.g. "Dictionary`2".
            int tick = type.Name.IndexOf('`');
            if (!type.IsGenericType || tick < 0)
                return type.Name;
            return type.Name.Substring(0, tick) + "<" + string.Join(", ", type.GetGenericArguments().Select(GenericFriendlyName)) + ">";
        }

        /// <summary>
        /// The object's hash code, or 0 for null.
        /// </summary>
        public static int TryGetHashCode(this object obj)
        {
            return obj == null ? 0 : obj.GetHashCode();
        }

        /// <summary>
        /// The value of the key, or the default value when the key is missing.
        /// </summary>
        public static TValue Get<TKey, TValue>(this IDictionary<TKey, TValue> dictionary, TKey key)
        {
            TValue value;
            return dictionary.TryGetValue(key, out value) ? value : default(TValue);
        }

        /// <summary>
        /// The interfaces of the type that none of its other interfaces derives from.
        /// </summary>
        public static IEnumerable<Type> GetMostDerivedInterfaces(this Type type)
        {
            var interfaces = type.GetInterfaces();
            // Drops each interface that another of them inherits. For a List<T>, IList<T> stays
            // and ICollection<T> and IEnumerable<T> go.
            return interfaces.Where(i => !interfaces.Any(o => o != i && i.IsAssignableFrom(o)));
        }

        /// <summary>
        /// The items followed by one more.
        /// </summary>
        public static IEnumerable<T> Add<T>(this IEnumerable<T> items, T item)
        {
            return items.Concat(new[] { item });
        }

        #endregion

        #region Used by the localized texts

        /// <summary>
        /// Fills the placeholders of the text with the arguments: "{0}", "{1}"... by their number, any other ("{N}", "{#}") in order.
        /// A placeholder without an argument stays as it is.
        /// </summary>
        public static string FormatAux(this string format, params object[] args)
        {
            int next = 0;
            // Matches braces with no brace inside. Numbered placeholders don't advance the
            // counter, so "{N} {0} {#}" takes arguments 0, 0 and 1. A negative number stays as
            // written, and a null argument becomes "".
            return Regex.Replace(format, @"\{([^{}]*)\}", m =>
            {
                int index;
                if (!int.TryParse(m.Groups[1].Value, out index))
                    index = next++;
                return index >= 0 && index < args.Length ? Convert.ToString(args[index]) : m.Value;
            });
        }

        /// <summary>
        /// The items with one more at the index.
        /// </summary>
        public static IEnumerable<T> Insert<T>(this IEnumerable<T> items, T item, int index)
        {
            // Enumerates the source twice. An index past the end appends, and a negative one puts
            // the item first.
            return items.Take(index).Concat(new[] { item }).Concat(items.Skip(index));
        }

        #endregion

        #region Used by 014 USBPowerMeter

        /// <summary>
        /// The object's text, or null for null.
        /// </summary>
        public static string TryToString(this object obj)
        {
            return obj == null ? null : obj.ToString();
        }

        /// <summary>
        /// Whether the value is not a number (e.g. a limit that is not set).
        /// </summary>
        public static bool IsNaN(double value)
        {
            return double.IsNaN(value);
        }

        /// <summary>
        /// Whether the value is a number above zero and not infinite (e.g. an image's aspect ratio).
        /// </summary>
        public static bool IsFinitePositive(double value)
        {
            // NaN fails the comparison, so it is false.
            return value > 0 && !double.IsInfinity(value);
        }

        #endregion

        #region Used by 012 SmartClassFiber

        /// <summary>
        /// The start of Unix time, from which the devices count their clock's seconds.
        /// </summary>
        public static readonly DateTime EpochTime = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);

        public static bool IsNullOrEmpty(this string value)
        {
            return string.IsNullOrEmpty(value);
        }

        public static long TryParseLong(this string value, long defaultValue = 0)
        {
            long result;
            return long.TryParse(value, NumberStyles.Integer, CultureInfo.InvariantCulture, out result) ? result : defaultValue;
        }

        /// <summary>
        /// The text with each character that a file name can't hold replaced by '_'.
        /// </summary>
        public static string EscapeFileName(this string value)
        {
            return string.Concat(value.Select(c => Path.GetInvalidFileNameChars().Contains(c) ? '_' : c));
        }

        /// <summary>
        /// Runs the action on the marshaller's thread without waiting for it.
        /// </summary>
        public static void InvokeAsync(this Threading.IThreadMarshaller marshaller, Action action)
        {
            marshaller.InvokeAsync(action);
        }

        #endregion

        #region Used by the inspection results and reports

        /// <summary>
        /// Writes the bytes of the stream, from its start, compressed (GZip) to the output stream.
        /// </summary>
        public static void Compress(Stream inStream, Stream outStream)
        {
            // The input must be seekable. Disposing the GZipStream writes its last block, and
            // leaveOpen keeps outStream open for the caller.
            inStream.Seek(0, SeekOrigin.Begin);
            using (GZipStream zipStream = new GZipStream(outStream, CompressionMode.Compress, true))
            {
                inStream.CopyTo(zipStream);
            }
        }

        /// <summary>
        /// The decompressed bytes of a stream written by <see cref="Compress"/>, from the start.
        /// </summary>
        public static MemoryStream Decompress(Stream inStream)
        {
            MemoryStream outStream = new MemoryStream();
            // Reads from the input's current position and leaves it open. The output is rewound so
            // it can be read at once.
            using (GZipStream zipStream = new GZipStream(inStream, CompressionMode.Decompress, true))
            {
                zipStream.CopyTo(outStream);
            }
            outStream.Seek(0, SeekOrigin.Begin);
            return outStream;
        }

        public static MemoryStream Base64ToStream(string base64)
        {
            return new MemoryStream(Convert.FromBase64String(base64));
        }

        public static string StreamToBase64(MemoryStream stream)
        {
            // ToArray takes the whole buffer, whatever the stream's position.
            return Convert.ToBase64String(stream.ToArray());
        }

        public static DateTimeOffset ToDateTimeOffset(this DateTime time)
        {
            // A Utc time gets offset zero; a Local or Unspecified one gets the local offset.
            return new DateTimeOffset(time);
        }

        /// <summary>
        /// The value rounded to the number of significant figures, formatted in the culture.
        /// </summary>
        public static string RoundToSigFigsString(double value, int sigFigs, IFormatProvider culture)
        {
            if (value == 0 || double.IsNaN(value) || double.IsInfinity(value))
                return value.ToString(culture);
            // Decimals needed for the figures. Example: 0.012345 with 3 gives 3-1-(-2)=4, so
            // "0.0123". When decimals is 0 or less, the value is rounded to a whole number:
            // 98765.4 with 3 gives "98765". Math.Round takes at most 15 decimals, hence the cap,
            // while the format still shows all of them.
            int decimals = sigFigs - 1 - (int)Math.Floor(Math.Log10(Math.Abs(value)));
            return decimals > 0 ? Math.Round(value, Math.Min(decimals, 15)).ToString("F" + decimals, culture) : Math.Round(value, 0).ToString("F0", culture);
        }

        /// <summary>
        /// Deletes the directory and all it holds, if it exists.
        /// </summary>
        public static void DeleteDirectory(string path)
        {
            if (Directory.Exists(path))
                Directory.Delete(path, true);
        }

        /// <summary>
        /// Lets everyone write to the directory: clears its read-only flag.
        /// </summary>
        public static void SetDirectoryAccessFullControl(string path)
        {
            DirectoryInfo info = new DirectoryInfo(path);
            // Only the read-only attribute changes; access rights stay as they are.
            info.Attributes &= ~FileAttributes.ReadOnly;
        }

        /// <summary>
        /// The name with each character that a file name can't hold replaced.
        /// </summary>
        public static string MakeValidFileName(string name, string replacement)
        {
            StringBuilder sb = new StringBuilder();
            foreach (char c in name)
            {
                if (Array.IndexOf(Path.GetInvalidFileNameChars(), c) >= 0)
                    sb.Append(replacement);
                else
                    sb.Append(c);
            }
            return sb.ToString();
        }

        #endregion

        #region Used by 007 setup and StrataSync

        /// <summary>
        /// Whether the text is a full (rooted) path holding no character that a path can't hold.
        /// </summary>
        public static bool IsValidPath(string path)
        {
            // IsPathRooted is also true for a path without a drive, e.g. "\data".
            return !path.IsNullOrWhiteSpace() && path.IndexOfAny(Path.GetInvalidPathChars()) < 0 && Path.IsPathRooted(path);
        }

        /// <summary>
        /// The time as ISO 8601 text with its offset, e.g. "2020-05-04T13:02:01.0000000+02:00".
        /// </summary>
        public static string ToISO8601String(this DateTimeOffset time)
        {
            return time.ToString("o", CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// The seconds from the start of Unix time to the time.
        /// </summary>
        public static long ToUnixTime(this DateTimeOffset time)
        {
            return time.ToUnixTimeSeconds();
        }

        /// <summary>
        /// Whether the text is a count of seconds of Unix time.
        /// </summary>
        public static bool IsUnixTimeString(this string value)
        {
            long seconds;
            // Any integer counts, negative ones too; FromUnixTimeString throws for one outside
            // DateTimeOffset's range.
            return long.TryParse(value, NumberStyles.Integer, CultureInfo.InvariantCulture, out seconds);
        }

        public static DateTimeOffset FromUnixTimeString(this string value)
        {
            return DateTimeOffset.FromUnixTimeSeconds(long.Parse(value, NumberStyles.Integer, CultureInfo.InvariantCulture));
        }

        #endregion

        #region Used by 008 Microscopes

        /// <summary>
        /// Performs the action on each element of the sequence.
        /// </summary>
        public static void ForEach<T>(this IEnumerable<T> source, Action<T> action)
        {
            foreach (T item in source)
                action(item);
        }

        #endregion

        #region Used by 007 workflows, microscope selection and setup

        /// <summary>
        /// The file name made valid (see MakeValidFileName) and, when a file of that name is already in the folder,
        /// numbered "name (2).ext", "name (3).ext"... to name a new file.
        /// </summary>
        public static string MakeValidFileNameWithPath(string folder, string fileName, string replacement)
        {
            string name = MakeValidFileName(fileName, replacement);
            string baseName = Path.GetFileNameWithoutExtension(name), extension = Path.GetExtension(name);
            // Numbering starts at 2 and stops at the first free name. The file is not created, so
            // the name is only free at the moment of the check.
            for (int i = 2; File.Exists(Path.Combine(folder, name)); i++)
                name = string.Format(CultureInfo.InvariantCulture, "{0} ({1}){2}", baseName, i, extension);
            return name;
        }

        /// <summary>
        /// The guid's 128 bits folded into 64.
        /// </summary>
        public static ulong ToULong(this Guid guid)
        {
            byte[] bytes = guid.ToByteArray();
            // XOR of the two halves, so different guids can give the same value.
            return BitConverter.ToUInt64(bytes, 0) ^ BitConverter.ToUInt64(bytes, 8);
        }

        public static void Put<TKey, TValue>(this IDictionary<TKey, TValue> dictionary, TKey key, TValue value)
        {
            dictionary[key] = value;
        }

        /// <summary>
        /// The sequence but the item.
        /// </summary>
        public static IEnumerable<T> Except<T>(this IEnumerable<T> source, T item)
        {
            return source.Where(i => !EqualityComparer<T>.Default.Equals(i, item));
        }

        /// <summary>
        /// The sequence's elements taken now, so that later changes of its source don't show.
        /// </summary>
        public static IList<T> AsNonDeferred<T>(this IEnumerable<T> source)
        {
            return source.ToList();
        }

        /// <summary>
        /// The longest start of the text that takes no more than maxBytes in the encoding.
        /// </summary>
        public static string LimitByteCount(this string value, int maxBytes, Encoding encoding)
        {
            int length = value.Length;
            // Drops one character at a time. Example: "héllo" with 3 bytes in UTF-8 gives "hé"
            // (1+2 bytes).
            while (encoding.GetByteCount(value.Substring(0, length)) > maxBytes)
                length--;
            return value.Substring(0, length);
        }

        /// <summary>
        /// Makes the collection hold the items, in their order, by removing, moving and inserting only what differs
        /// (items both held and wanted stay, so a selection of one of them holds).
        /// </summary>
        public static void TransformCollection<T>(this System.Collections.ObjectModel.ObservableCollection<T> collection, IEnumerable<T> items)
        {
            TransformCollection(collection, items, false, default(T));
        }

        /// <summary>
        /// As TransformCollection; with keepCurrentLast, the current item, when it is not wanted, is removed last, once
        /// the collection holds the others.
        /// </summary>
        public static void TransformCollection<T>(this System.Collections.ObjectModel.ObservableCollection<T> collection, IEnumerable<T> items,
            bool keepCurrentLast, T current)
        {
            // Taken once so the items are enumerated only once. Matching uses default equality.
            var wanted = items.ToList();
            var comparer = EqualityComparer<T>.Default;
            bool removeCurrent = false;
            // Goes from the end so that RemoveAt doesn't shift the indices still to be visited.
            for (int i = collection.Count - 1; i >= 0; i--)
            {
                if (!wanted.Contains(collection[i]))
                {
                    if (keepCurrentLast && comparer.Equals(collection[i], current))
                        removeCurrent = true;
                    else
                        collection.RemoveAt(i);
                }
            }
            // After the removals the collection holds only wanted items, plus the kept current
            // one, which is pushed toward the end. Example: [A,B,C] to [C,A,D] removes B, moves C
            // to 0 and inserts D, giving [C,A,D].
            for (int i = 0; i < wanted.Count; i++)
            {
                int index = collection.IndexOf(wanted[i]);
                if (index < 0)
                    collection.Insert(i, wanted[i]);
                else if (index != i)
                    collection.Move(index, i);
            }
            if (removeCurrent)
                collection.Remove(current);
        }

        #endregion
    }
}
