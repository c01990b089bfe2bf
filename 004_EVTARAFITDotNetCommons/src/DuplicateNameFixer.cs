/*
 * Produces names that don't collide by appending or incrementing a trailing parenthesized counter.
 * An instance remembers each name that Fix returns, so repeated calls on one instance give
 * distinct results. The static methods keep no state and check the file system or a
 * caller-supplied list instead. Every variant uses the same step: a name ending in "(digits)" has
 * that number raised by one, and any other name gets " (startIndex)" appended.
 */
using System;
using System.Text.RegularExpressions;
using System.IO;
using System.Collections.Generic;
using System.Linq;
using System.Text;
namespace EVTARA.FIT.DotNetCommons
{
    /// <summary>
    /// A simple class to prevent file/directory name duplication. Append (n) to the end by default.
    /// </summary>
    public class DuplicateNameFixer
    {
        /// <summary>
        /// Keys are the names Fix has already returned; only the keys are consulted. The default
        /// comparer is ordinal and case-sensitive, so "A" and "a" count as different names.
        /// </summary>
        Dictionary<string, object> _map = new Dictionary<string, object>();
        /// <summary>
        /// The first counter appended to a name that has none; later collisions count up from here.
        /// </summary>
        int _startIndex = 1;

        /// <summary>
        /// DuplicateNameFixer
        /// </summary>
        public DuplicateNameFixer()
        { }
        /// <summary>
        /// With start index.
        /// </summary>
        /// <param name="startIndex"></param>
        public DuplicateNameFixer(int startIndex)
        {
            _startIndex = startIndex;
        }

        /// <summary>
        /// Returns a unique string.
        /// </summary>
        /// <param name="name"></param>
        /// <returns></returns>
        public string Fix(string name)
        {
            bool nameChanged;
            return Fix(name, out nameChanged);
        }
        /// <summary>
        /// Returns a unique string.
        /// </summary>
        /// <param name="name"></param>
        /// <param name="nameChanged"></param>
        /// <returns></returns>
        public string Fix(string name, out bool nameChanged)
        {
            nameChanged = false;

            // A name not seen before is returned unchanged, and nameChanged stays false.
            if (_map.ContainsKey(name))
            {
                nameChanged = true;
                // Matches only a parenthesized number at the very end, such as "(2)" in "a (2)";
                // the preceding space is not part of the match.
                var regex = new Regex(@"\([0-9]+\)$");
                string str = name;
                MatchCollection matchColl = regex.Matches(str);
                // "a" becomes "a (1)" with the default start index, and the loop below then raises
                // the counter while that is taken. A name already ending in "(2)" skips the append
                // and goes straight to incrementing, giving "a (3)".
                if (matchColl.Count == 0)
                {
                    str += string.Format(" ({0})", _startIndex);
                }
                while (_map.ContainsKey(str))
                {
                    matchColl = regex.Matches(str);
                    StringBuilder sb = new StringBuilder(str);
                    // Index + 1 and Length - 2 cut off the two parentheses, leaving only the
                    // digits to parse.
                    int number = int.Parse(str.Substring(matchColl[0].Index + 1, matchColl[0].Length - 2)) + 1;

                    // The digits are replaced in place, so the text before the parenthesis is kept
                    // exactly.
                    sb.Remove(matchColl[0].Index + 1, matchColl[0].Length - 2);
                    sb.Insert(matchColl[0].Index + 1, number);
                    str = sb.ToString();
                }
                name = str;
            }

            // Only the final name is recorded, so later calls treat it as taken.
            _map[name] = name;

            return name;
        }

        /// <summary>
        /// Overloading of Fix() for directory fixing.
        /// </summary>
        /// <param name="directory"></param>
        /// <param name="startIndex"></param>
        /// <returns></returns>
        public static string FixDirectory(string directory, int startIndex)
        {
            var info = new DirectoryInfo(directory);

            var regex = new Regex(@"\([0-9]+\)$");

            // The loop stops at the first candidate path that does not exist; the path is returned
            // but the directory is not created.
            while (info.Exists)
            {
                string str = info.Name;
                MatchCollection matchColl = regex.Matches(str);
                if (matchColl.Count == 0)
                {
                    str += string.Format(" ({0})", startIndex);
                }
                else
                {
                    StringBuilder sb = new StringBuilder(str);
                    int number = int.Parse(str.Substring(matchColl[0].Index + 1, matchColl[0].Length - 2)) + 1;

                    sb.Remove(matchColl[0].Index + 1, matchColl[0].Length - 2);
                    sb.Insert(matchColl[0].Index + 1, number);
                    str = sb.ToString();
                }
                // Each candidate is a sibling in the same parent directory. With startIndex 1, an
                // existing "data" leads to "data (1)", then "data (2)" if that also exists.
                info = new DirectoryInfo(Path.Combine(info.Parent.FullName, str));
            }
            return info.FullName;
        }

        /// <summary>
        /// Overloading of Fix() for file fixing.
        /// </summary>
        /// <param name="filePath"></param>
        /// <param name="startIndex"></param>
        /// <returns></returns>
        public static string FixFile(string filePath, int startIndex)
        {
            var info = new FileInfo(filePath);

            var regex = new Regex(@"\([0-9]+\)$");

            // The extension is taken once, so the counter goes before it: "report.txt" becomes
            // "report (1).txt".
            string extensionPart = Path.GetExtension(filePath);

            while (info.Exists)
            {
                // The counter is looked for on the name without its extension, so "report (1).txt"
                // is seen as numbered.
                string str = Path.GetFileNameWithoutExtension(info.FullName);
                MatchCollection matchColl = regex.Matches(str);
                if (matchColl.Count == 0)
                {
                    str += string.Format(" ({0})", startIndex);
                }
                else
                {
                    StringBuilder sb = new StringBuilder(str);
                    int number = int.Parse(str.Substring(matchColl[0].Index + 1, matchColl[0].Length - 2)) + 1;

                    sb.Remove(matchColl[0].Index + 1, matchColl[0].Length - 2);
                    sb.Insert(matchColl[0].Index + 1, number);
                    str = sb.ToString();
                }
                info = new FileInfo(Path.Combine(info.DirectoryName, str + extensionPart));
            }
            return info.FullName;
        }

        /// <summary>
        /// A more self-defined version here.
        /// </summary>
        /// <param name="name"></param>
        /// <param name="startIndex"></param>
        /// <returns></returns>
        public static string FixSingleName(string name, int startIndex)
        {
            // Performs one renaming step only; nothing here checks whether the result is free.
            var regex = new Regex(@"\([0-9]+\)$");
            MatchCollection matchColl = regex.Matches(name);
            if (matchColl.Count == 0)
            {
                name += string.Format(" ({0})", startIndex);
            }
            else
            {
                StringBuilder sb = new StringBuilder(name);
                int number = int.Parse(name.Substring(matchColl[0].Index + 1, matchColl[0].Length - 2)) + 1;

                sb.Remove(matchColl[0].Index + 1, matchColl[0].Length - 2);
                sb.Insert(matchColl[0].Index + 1, number);
                name = sb.ToString();
            }
            return name;
        }

        /// <summary>
        /// A more convenient version of the single file naming fixer here.
        /// </summary>
        /// <param name="name"></param>
        /// <param name="startIndex"></param>
        /// <param name="existingNames"></param>
        /// <returns></returns>
        public static string FixSingleName(string name, int startIndex, IEnumerable<string> existingNames)
        {
            // Applies single steps until the name is absent from the list. With existing names "a"
            // and "a (1)" and startIndex 1, "a" becomes "a (1)" and then "a (2)".
            while (existingNames.Contains(name))
            {
                name = FixSingleName(name, startIndex);
            }
            return name;
        }
    }
}
