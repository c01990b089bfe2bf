// Stand-in for Microsoft.VisualBasic.FileIO.TextFieldParser (Microsoft.VisualBasic, not in Debian's Mono): only the members the project calls.
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;

namespace Microsoft.VisualBasic.FileIO
{
    /// <summary>
    /// Reads delimited fields line by line; a field in double quotes may hold delimiters and doubled quotes.
    /// </summary>
    public class TextFieldParser
    {
        private readonly TextReader _reader;

        public TextFieldParser(TextReader reader)
        {
            _reader = reader;
        }

        public string[] Delimiters { get; set; }

        public bool HasFieldsEnclosedInQuotes { get; set; }

        public bool TrimWhiteSpace { get; set; }

        /// <summary>
        /// The fields of the next line, or null at the end.
        /// </summary>
        public string[] ReadFields()
        {
            string line = _reader.ReadLine();
            if (line == null)
            {
                return null;
            }

            var fields = new List<string>();
            var field = new StringBuilder();
            bool quoted = false;
            int i = 0;
            while (i <= line.Length)
            {
                string delimiter = i < line.Length && !quoted ? Delimiters.FirstOrDefault(d => string.CompareOrdinal(line, i, d, 0, d.Length) == 0) : null;
                if (i == line.Length || delimiter != null)
                {
                    fields.Add(TrimWhiteSpace ? field.ToString().Trim() : field.ToString());
                    field.Clear();
                    i += delimiter == null ? 1 : delimiter.Length;
                }
                else if (HasFieldsEnclosedInQuotes && line[i] == '"')
                {
                    if (quoted && i + 1 < line.Length && line[i + 1] == '"')
                    {
                        field.Append('"');
                        i++;
                    }
                    else
                    {
                        quoted = !quoted;
                    }
                    i++;
                }
                else
                {
                    field.Append(line[i]);
                    i++;
                }
            }
            return fields.ToArray();
        }
    }
}
