using System;
using System.Linq;
using EVTARA.FIT.SST;
using EVTARA.FIT.FiberChek.Graphix;

namespace EVTARA.FIT.FiberChek.Archive
{
    /// <summary>
    /// Defines a parser for parsing a PNG file to PropertyMap
    /// </summary>
    public class PngParser
    {
        /// <summary>
        /// Parses a PNG file to PropertyMap
        /// </summary>
        /// <param name="filePath">The file path</param>
        /// <returns>A PropertyMap parsed from PNG file</returns>
        public IPropertyMap parse(string filePath)
        {
            IPropertyMap parsedProperty = new PropertyMap();
            try
            {
                PngImageBase png = new PngImageBase();
                png.Load(filePath);
                SSTUtils.ReadJSONString(png.GetTextTag("JSONData"), parsedProperty);
            }
            catch (Exception e)
            {
                FCProCore.Logger.Error("PngParser.parse", e);
            }
            return parsedProperty;
        }
    }
}
