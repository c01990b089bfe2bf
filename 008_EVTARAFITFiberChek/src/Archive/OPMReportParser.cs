/*
 * Reads an XML report line by line and finds the first line containing <JsonData>, in any casing.
 * It loads the JSON between that line's first { and last } into a new property map. Any failure is
 * logged, and the map is returned with whatever was filled before it.
 */
using System;
using System.Linq;
using System.IO;
using EVTARA.FIT.SST;

namespace EVTARA.FIT.FiberChek.Archive
{
    public class OPMReportParser
    {
        /// <summary>
        /// Parses OPM json embedded within the XML report
        /// </summary>
        /// <param name="filePath">XML report with embedded json</param>
        /// <returns></returns>
        public IPropertyMap parse(string filePath)
        {
            IPropertyMap parsedProperty = new PropertyMap();
            try
            {
                StreamReader reader = new StreamReader(filePath);
                string fileContents;
                while ((fileContents = reader.ReadLine()) != null)
                {
                    fileContents = fileContents.Trim();
                    if (fileContents.IndexOf("<JsonData>", StringComparison.OrdinalIgnoreCase) >= 0)
                    {
                        // The JSON must sit on the same line as the tag. Example:
                        // <JsonData>{"a":1}</JsonData> gives IndexOf('{') 10 and LastIndexOf('}')
                        // 16, so the length is 7 and the result is {"a":1}. If the line has no
                        // braces, Substring throws and the catch logs it.
                        SSTUtils.ReadJSONString(fileContents.Trim().Substring(fileContents.IndexOf('{'), fileContents.LastIndexOf('}') - fileContents.IndexOf('{') + 1), parsedProperty);
                        break;
                    }
                }
                reader.Close();
            }
            catch (Exception e)
            {
                FCProCore.Logger.Error("OPMReportParser.parse", e);
            }
            return parsedProperty;
        }
    }
}
