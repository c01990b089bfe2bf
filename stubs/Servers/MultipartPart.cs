// Stand-in helper for the StrataSync server: one part of a multipart/form-data upload, as the app's REST client sends it.
namespace EVTARA.FIT.Stubs.Servers
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Text;
    using System.Text.RegularExpressions;

    /// <summary>
    /// A part of a multipart/form-data body: its form name, file name, content type and bytes.
    /// </summary>
    public class MultipartPart
    {
        public string Name { get; private set; }
        public string FileName { get; private set; }
        public string ContentType { get; private set; }
        public byte[] Data { get; private set; }

        /// <summary>
        /// Splits the body at the boundary named by the request's Content-Type; none if there is no boundary.
        /// </summary>
        public static IList<MultipartPart> Parse(string contentType, byte[] body)
        {
            var parts = new List<MultipartPart>();
            var boundaryMatch = Regex.Match(contentType ?? "", "boundary=\"?([^\";]+)\"?");
            if (!boundaryMatch.Success)
                return parts;
            byte[] delimiter = Encoding.ASCII.GetBytes("--" + boundaryMatch.Groups[1].Value);
            int start = IndexOf(body, delimiter, 0);
            while (start >= 0)
            {
                int headersStart = start + delimiter.Length + 2; // past the CRLF after the delimiter
                int next = IndexOf(body, delimiter, headersStart);
                if (next < 0)
                    break; // the closing delimiter was the last one
                int headersEnd = IndexOf(body, Encoding.ASCII.GetBytes("\r\n\r\n"), headersStart);
                string headers = Encoding.UTF8.GetString(body, headersStart, headersEnd - headersStart);
                int dataStart = headersEnd + 4;
                var part = new MultipartPart
                {
                    Name = Header(headers, "name"),
                    FileName = Header(headers, "filename"),
                    ContentType = Regex.Match(headers, @"Content-Type:\s*(\S+)", RegexOptions.IgnoreCase).Groups[1].Value,
                    Data = body.Skip(dataStart).Take(next - 2 - dataStart).ToArray() // the CRLF before the delimiter is not data
                };
                parts.Add(part);
                start = next;
            }
            return parts;
        }

        private static string Header(string headers, string field)
        {
            var match = Regex.Match(headers, "[; ]" + field + "=\"([^\"]*)\"");
            return match.Success ? match.Groups[1].Value : null;
        }

        private static int IndexOf(byte[] data, byte[] pattern, int from)
        {
            for (int i = from; i <= data.Length - pattern.Length; i++)
            {
                int j = 0;
                while (j < pattern.Length && data[i + j] == pattern[j])
                    j++;
                if (j == pattern.Length)
                    return i;
            }
            return -1;
        }
    }
}
