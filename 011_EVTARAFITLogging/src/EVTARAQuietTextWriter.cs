/*
 * Wraps log4net's counting quiet writer so that every character of formatted log text is
 * bitwise-complemented before it reaches the file. Carriage returns and line feeds pass through
 * unchanged, so the output keeps its line structure. All three Write overloads funnel characters
 * through InvertChar, and string writes are routed into the buffer overload. Failures are reported
 * to the error handler rather than thrown.
 */
using System;
using System.IO;

using log4net.Core;
using log4net.Util;

namespace EVTARA.FIT.Logging
{
    internal class EVTARAQuietTextWriter : CountingQuietTextWriter
    {
        public EVTARAQuietTextWriter(TextWriter writer, IErrorHandler errorHandler)
            : base(writer, errorHandler) { }

        /// <summary>
        /// Flips all 16 bits of a UTF-16 code unit, so 'A' (0x0041) becomes 0xFFBE. Applying it
        /// twice restores the original, so the same routine also decodes.
        /// </summary>
        private static char InvertChar(char value)
        {
            char v = value;

            switch (value)
            {
                case '\n':
                    break;

                case '\r':
                    break;

                default:
                    v = unchecked((char)~value);
                    break;
            }

            return v;
        }

        public override void Write(char value)
        {
            try
            {
                base.Write(InvertChar(value));
            }
            catch (Exception ex)
            {
                ErrorHandler.Error("Failed to write [" + value.ToString() + "].", ex, ErrorCode.WriteFailure);
            }
        }

        public override void Write(char[] buffer, int index, int count)
        {
            if (count > 0)
            {
                try
                {
                    // A fresh array leaves the caller's buffer unmodified.
                    char[] inverted = new char[count];
                    for (int i = 0; i < count; i++)
                    {
                        inverted[i] = InvertChar(buffer[index + i]);
                    }

                    base.Write(inverted, 0, count);
                }
                catch (Exception ex)
                {
                    ErrorHandler.Error("Failed to write buffer.", ex, ErrorCode.WriteFailure);
                }
            }
        }

        public override void Write(string str)
        {
            if (str != null && str.Length > 0)
            {
                try
                {
                    Write(str.ToCharArray(), 0, str.Length);
                }
                catch (Exception ex)
                {
                    ErrorHandler.Error("Failed to write [" + str + "].", ex, ErrorCode.WriteFailure);
                }
            }
        }
    }
}
