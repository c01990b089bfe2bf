/*
 * Pulls the JSON block embedded in an archived inspection report and turns it into a property map.
 * extractJson picks a strategy by file extension: for HTML it scans for the JSON script tag, and
 * for PDF it reads a named file attachment. Any other extension yields null. parse feeds that
 * string to SSTUtils.ReadJSONString. Both methods log exceptions instead of throwing, so callers
 * see null or an empty map on failure.
 */
using System;
using System.IO;
using System.Linq;
using System.Text;
using EVTARA.FIT.SST;
using Syncfusion.Pdf.Parsing;
using Syncfusion.Pdf.Interactive;

namespace EVTARA.FIT.FiberChek.Archive
{
    public class InspectionReportParser
    {
        /// <summary>
        /// Extract the embedded JSON data from the specified report file
        /// </summary>
        /// <param name="filePath">The specified report file path</param>
        /// <returns>JSON data string extracted from the specified inspection report</returns>
        public string extractJson(string filePath)
        {
            string jsonString = null;
            try
            {
                // Lower-casing makes ".HTML" and ".PDF" match as well.
                string fileExt = Path.GetExtension(filePath).ToLowerInvariant();
                if (fileExt == ".html")
                {
                    StreamReader reader = new StreamReader(filePath);
                    string fileContents;
                    while ((fileContents = reader.ReadLine()) != null)
                    {
                        fileContents = fileContents.Trim();
                        if (fileContents.Contains(@"<script type=""application/json"" id=""JSONData"">"))
                        {
                            // The JSON must be on the same line as the opening tag; if either
                            // brace is missing, scanning stops and null is returned.
                            if (fileContents.IndexOf('{') == -1 || fileContents.LastIndexOf('}') == -1)
                            {
                                break;
                            }

                            // Keeps everything from the first '{' to the last '}' inclusive, e.g.
                            // `<script ...>{"a":1}</script>` yields `{"a":1}`.
                            jsonString = fileContents.Trim().Substring(fileContents.IndexOf('{'), fileContents.LastIndexOf('}') - fileContents.IndexOf('{') + 1);
                            break;
                        }
                    }
                    reader.Close();
                }
                else if (fileExt == ".pdf")
                {
                    using (var fs = File.OpenRead(filePath))
                    {
                        PdfLoadedDocument loadedDocument = new PdfLoadedDocument(fs);
                        if (loadedDocument.Attachments != null)
                        {
                            // The attachment is matched on the exact file name "JSONData"; the
                            // first match wins.
                            PdfAttachment attachment = loadedDocument.Attachments.Cast<PdfAttachment>().FirstOrDefault(a => a.FileName == "JSONData");
                            if (attachment != null)
                            {
                                // The attachment bytes are decoded as UTF-8.
                                jsonString = Encoding.UTF8.GetString(attachment.Data);
                            }
                        }
                    }
                }
            }
            catch (Exception e)
            {
                FCProCore.Logger.Error("InspectionReportParser.extractJson", e);
            }
            return jsonString;
        }

        /// <summary>
        /// Extract embedded JSON from archived inspection report and parse it into a PropertyMap
        /// </summary>
        /// <param name="filePath">The archived report path</param>
        /// <returns>A parsed PropertyMap</returns>
        public IPropertyMap parse(string filePath)
        {
            IPropertyMap parsedProperty = new PropertyMap();
            try
            {
                InspectionReportParser parser = new InspectionReportParser();
                string jsonData = parser.extractJson(filePath);
                // A null result leaves the map empty rather than being passed to the JSON reader.
                if (jsonData != null)
                {
                    SSTUtils.ReadJSONString(jsonData, parsedProperty);
                }
            }
            catch (Exception e)
            {
                FCProCore.Logger.Error("InspectionReportParser.parse", e);
            }
            return parsedProperty;
        }
    }
}
