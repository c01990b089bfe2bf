/*
 * Parses a UTF-8 text buffer of group records into a dictionary keyed by handle. Records are cut
 * at their first space into a handle and a name. Names lose surrounding spaces and quotes, pass
 * through EscapeFileName, and get a numbered default when empty. A record that throws is logged
 * and skipped.
 */
using System;
using System.Collections.Generic;
using System.Text;

using EVTARA.FIT.Logging;
using EVTARA.FIT.DotNetCommons;

namespace EVTARA.FIT.SmartClassFiber
{
    public class StoredGroupInfo
    {
        public string Handle { get; set; }
        public string GroupName { get; set; }

        protected static readonly ILogger Logger = LoggingService.GetLogger(typeof(StoredImageInfo));

        public static Dictionary<string, StoredGroupInfo> ParseFile(byte[] fileContents)
        {
            Dictionary<string, StoredGroupInfo> parsed = new Dictionary<string, StoredGroupInfo>();

            string content = Encoding.UTF8.GetString(fileContents);
            if (content.Length > 0)
            {
                // Splitting only on '\r' leaves a leading '\n' on each following record when lines
                // end in "\r\n". The Trim below removes it.
                string[] lines = content.Split('\r');
                foreach (string record in lines)
                {
                    // A count of 2 keeps spaces inside the name: '12 "My Group"' gives "12" and
                    // "\"My Group\"". A record with no space yields one field and is skipped.
                    string[] fields = record.Trim().Split(new char[] { ' '}, 2);
                    if (fields.Length == 2)
                    {
                        try
                        {
                            StoredGroupInfo info = new StoredGroupInfo();
                            info.Handle = fields[0].Trim();
                            info.GroupName = fields[1].Trim(new char[] { ' ', '"' }).EscapeFileName();
                            if (info.GroupName.IsNullOrEmpty())
                            {
                                // For handle "12" this gives DEFAULT-GROUP-NAME(0012), since D4
                                // pads to four digits.
                                info.GroupName = string.Format("DEFAULT-GROUP-NAME({0:D4})", info.Handle.TryParseInt(0));
                            }
                            if (info.GroupName.Length > 0 && info.Handle.Length > 0)
                            {
                                // Indexer assignment instead of Add, so a repeated handle replaces
                                // the earlier entry rather than throwing.
                                parsed[info.Handle] = info;
                            }
                        }
                        catch (Exception ex)
                        {
                            Logger.Error("Error Parsing Group Information from device.", ex);
                        }
                    }
                }
            }
            return parsed;
        }
    }
}
