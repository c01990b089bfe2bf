/*
 * Collects static helpers that feed report generation. They pick the evaluation and profile from a
 * combined inspection result, turn images, overlays and logos into PNG or Base64 text, and format
 * dates and frequencies. Others decide whether a profile uses advanced zone limits, save the
 * result's XML and PNG support files, and run an XSLT template over an XML report stream to
 * produce HTML. Image and logo helpers log failures through the shared Logger instead of throwing.
 * The HTML transform seeks its XML stream to the start itself, so a stream straight from a report
 * XML generator can be passed in as is.
 */
#region Using Directives

using System;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using System.Xml;
using System.Xml.XPath;
using System.Xml.Xsl;
using EVTARA.FIT.FiberChek.Graphix;
using EVTARA.FIT.FiberChek.Inspection;
using EVTARA.FIT.FiberChek.Profiles;
using EVTARA.FIT.Logging;
using EVTARA.FIT.SST.MCOSST;
using EVTARA.FIT.FiberChek.Database;
using EVTARA.FIT.FiberChek.Evaluation;

#endregion

namespace EVTARA.FIT.FiberChek.Reports
{
    public static class ReportUtils
    {
        #region Variables and Properties

        internal static ILogger Logger = LoggingService.GetLogger(typeof(ReportUtils));

        #endregion

        #region Utilities

        /// <summary>
        /// Gets the evaluation results based on the inspection result mode
        /// </summary>
        public static EvaluationResult GetEvaluationResult(CombinedInspectionResult result)
        {
            EvaluationResult evalResult = null;
            // The order of precedence is combined evaluation, then high mag, then low mag. The
            // method returns null when all three are null.
            if (result.CombinedEvaluation != null)
            {
                evalResult = result.CombinedEvaluation;
            }
            else if (result.HighMagResult != null)
            {
                evalResult = result.HighMagResult.Evaluation;
            }
            else if (result.LowMagResult != null)
            {
                evalResult = result.LowMagResult.Evaluation;
            }
            return evalResult;
        }

        /// <summary>
        /// Returns the first inspection profile found in the result's low or high mag results.
        /// </summary>
        public static InspectionProfile GetProfile(CombinedInspectionResult result)
        {
            // Low mag is checked first here, the reverse of GetEvaluationResult, so a result
            // holding both returns the low mag profile.
            if (result.LowMagResult != null)
            {
                return result.LowMagResult.Profile;
            }
            if (result.HighMagResult != null)
            {
                return result.HighMagResult.Profile;
            }
            return null;
        }

        public static MemoryStream GetFlattenedImage(FCProImage image, int width, int height, string format)
        {
            MemoryStream imageStream = new MemoryStream();

            // A failure while saving is logged and swallowed. The caller then gets whatever was
            // written, possibly an empty stream, instead of an exception.
            try
            {                 
                image.Save(imageStream, ImageFormat.Png, width, height, true);  
            }
            catch (Exception ex)
            {
                Logger.Error("Error flattening overlays into image.", ex);
            }

            return imageStream;
        }

        public static string GetFlattenedImageBase64(FCProImage image, int width, int height)
        {
            using (MemoryStream imageStream = GetFlattenedImage(image, width, height, "PNG"))
            {
                // ToArray copies the whole buffer regardless of the stream's position, so no
                // rewind is needed after the image is saved.
                return Convert.ToBase64String(imageStream.ToArray());
            }
        }

        public static string GetBitmapBase64(Image image)
        {
            using (MemoryStream fileStream = new MemoryStream())
            {
                GraphicsEngine.Current.Save(image, fileStream, ImageFormat.Png);
                return Convert.ToBase64String(fileStream.ToArray());
            }
        }

        public static string GetOverlayBase64(GraphicOverlay overlay)
        {
            // A new serializer is made per call. The overlay is serialized with the shared
            // framework type mappers before the compressed Base64 JSON is read back.
            MCOSSTSerializer serializer = new MCOSSTSerializer();
            serializer.Serialize(overlay, FrameworkTypeMappers.Mappers);

            return serializer.GetCompressedBase64JSON();
        }

        public static string GetLogoBase64(string logoFile, int maxLogoWidth, int maxLogoHeight)
        {
            try
            {
                // A missing file, like any exception below, leads to a null return rather than an
                // error.
                if (File.Exists(logoFile))
                {
                    Image image = GraphicsEngine.Current.FromFile(logoFile);
                    int logoWidth = image.Width;
                    int logoHeight = image.Height;

                    // An image inside both limits keeps its own size. Otherwise the longer side is
                    // set to its limit and the other side is scaled with integer arithmetic. With
                    // limits 200 x 100, a 400 x 100 logo becomes 200 x 50 (100 * 200 / 400), and a
                    // 100 x 300 logo becomes 33 x 100 (100 * 100 / 300, truncated).
                    if (image.Width > maxLogoWidth || image.Height > maxLogoHeight)
                    {
                        if (image.Height > image.Width)
                        {
                            logoHeight = maxLogoHeight;
                            // Multiplying before dividing matters in integer math: maxLogoHeight /
                            // image.Height alone is 0 whenever the image is taller than the limit.
                            logoWidth = image.Width * maxLogoHeight / image.Height;
                        }
                        else if (image.Width > image.Height)
                        {
                            logoWidth = maxLogoWidth;
                            logoHeight = image.Height * maxLogoWidth / image.Width;
                        }
                        else
                        {
                            // A square logo takes maxLogoHeight for both sides.
                            logoHeight = logoWidth = maxLogoHeight;
                        }
                    }

                    using (MemoryStream stream = new MemoryStream())
                    {
                        GraphicsEngine.Current.Save(image, stream, ImageFormat.Png, logoWidth, logoHeight);
                        return Convert.ToBase64String(stream.ToArray());
                    }
                }
            }
            catch (Exception ex)
            {
                Logger.Error("Unable to create logo for report", ex);
            }

            return null;
        }

        /// <summary>
        /// Format the given time formatted for the current locale
        /// </summary>
        /// <param name="timeStamp">The time to format</param> 
        /// <returns>The given time formatted for the current locale</returns>
        public static string FormatDate(DateTime timeStamp)
        {
            // For some reason Xamarin doesn't use the current locale from the current culture for string representations of dates, so we do it here
            if (Thread.CurrentThread.CurrentUICulture.IsNeutralCulture)
                return timeStamp.ToString(CultureInfo.InvariantCulture);
            // ToString with a provider uses the general "G" format, the UI culture's short date
            // plus long time. A neutral UI culture falls back to the invariant culture instead.
            return timeStamp.ToString(Thread.CurrentThread.CurrentUICulture);
        }

        public static string FormatFrequency(int frequency)
        {
            // Zero or negative frequencies give an empty string. 270 and 330 stay in hertz, and
            // any other value is shown in kilohertz. For example, 2000 gives "2 kHz" and 1500
            // gives "1.5 kHz", with the current culture's decimal separator.
            if (frequency > 0)
            {
                switch (frequency)
                {
                    case 270:
                    case 330:
                        return frequency.ToString() + " Hz";
                    default:
                        return (frequency / 1000.0).ToString() + " kHz";
                }
            }

            return string.Empty;
        }

        public static bool IsProfileAdvanced(InspectionProfile profile)
        {
            bool isAdvanced = false;
            // Zones are read by index up to NumberOfZones, so Zones must hold at least that many
            // entries.
            for (int i = 0; i < profile.Criteria.NumberOfZones; i++)
            {
                InspectionZone zone = profile.Criteria.Zones[i];

                // A maximum below its type's MaxValue, or a minimum above zero, counts as a set
                // limit. Any one such limit in any zone makes the profile advanced.
                isAdvanced |= zone.MaximumDefectAreaSum < double.MaxValue;
                isAdvanced |= zone.MaximumDirtArea < double.MaxValue;
                isAdvanced |= zone.MaximumDirtAreaSum < double.MaxValue;
                isAdvanced |= zone.MaximumDirtDiameter < double.MaxValue;
                isAdvanced |= zone.MaximumDirtDiameterSum < double.MaxValue;
                isAdvanced |= zone.MaximumNumDirtParticles < int.MaxValue;
                isAdvanced |= zone.MinimumDirtArea > 0;
                isAdvanced |= zone.MinimumDirtDiameter > 0;
                isAdvanced |= zone.MaximumChipArea < double.MaxValue;
                isAdvanced |= zone.MaximumChipAreaSum < double.MaxValue;
                isAdvanced |= zone.MaximumChipDiameter < double.MaxValue;
                isAdvanced |= zone.MaximumChipDiameterSum < double.MaxValue;
                isAdvanced |= zone.MaximumChipRadialExtent < double.MaxValue;
                isAdvanced |= zone.MaximumChipRadialExtentSum < double.MaxValue;
                isAdvanced |= zone.MaximumNumChipParticles < int.MaxValue;
                isAdvanced |= zone.MinimumChipArea > 0;
                isAdvanced |= zone.MinimumChipDiameter > 0;
                isAdvanced |= zone.MinimumChipRadialExtent > 0;

                // Stops at the first zone with a set limit. Later zones cannot change the answer,
                // because the flag is only ever OR-ed.
                if (isAdvanced) break;
            }
            return isAdvanced;
        }

        /// <summary>
        /// Saves the result's XML and its low mag, high mag and scratch view images to the given folder
        /// </summary>
        public static void SaveSupportFiles(CombinedInspectionResult result, IUserInfo userInfo, string folder, string fileNameWithoutExtension)
        {
            // Serializes the result together with the user info, then hands off to the overload
            // that writes the files.
            string fc2Xml = result.SerializeAsFC2XML(userInfo);
            SaveSupportFiles(result, fc2Xml, folder, fileNameWithoutExtension);
        }

        /// <summary>
        /// Saves the given XML and the result's low mag, high mag and scratch view images to the given folder
        /// </summary>
        public static void SaveSupportFiles(CombinedInspectionResult result, string fc2Xml, string folder, string fileNameWithoutExtension)
        {
            // Four files share the base name: name.xml, name[lowmag].png, name[highmag].png and
            // name[highmag-scratchview].png. File.WriteAllText fails if the folder does not exist
            // and replaces an existing XML file.
            File.WriteAllText(Path.Combine(folder, fileNameWithoutExtension + ".xml"), fc2Xml);
            CombinedInspectionResult.SaveToPngFile(result, CombinedInspectionResult.SerializationType.LowMag, Path.Combine(folder, fileNameWithoutExtension + "[lowmag].png"));
            CombinedInspectionResult.SaveToPngFile(result, CombinedInspectionResult.SerializationType.HighMag, Path.Combine(folder, fileNameWithoutExtension + "[highmag].png"));
            CombinedInspectionResult.SaveToPngFile(result, CombinedInspectionResult.SerializationType.HighMagScratch, Path.Combine(folder, fileNameWithoutExtension + "[highmag-scratchview].png"));
        }

        #endregion
       
        #region Transforms

        public static MemoryStream TransformToHtml(MemoryStream xmlReport, string xsltTemplate)
        {
            XslCompiledTransform transform = new XslCompiledTransform();
            // Load treats the template string as a path or URI to the stylesheet, and a new
            // transform is compiled on every call.
            transform.Load(xsltTemplate);
            // Rewinds the report because generators such as OpmReportXmlGenerator.GenerateXml
            // return their stream positioned at the end. Without this, the XPathDocument would
            // find no content to read.
            xmlReport.Seek(0, SeekOrigin.Begin);
            XPathDocument document = new XPathDocument(xmlReport);
            
            XmlWriterSettings settings = new XmlWriterSettings();
            settings.OmitXmlDeclaration = false;
            settings.Indent = true;
            settings.Encoding = Encoding.UTF8;
            settings.ConformanceLevel = ConformanceLevel.Fragment;

            MemoryStream outStream = new MemoryStream();
            // After Transform the output stream is left positioned at its end. Callers that read
            // it directly, rather than using WriteTo or ToArray, must seek to the start.
            transform.Transform(document, null, outStream);
            if(!outStream.CanRead) // weird xamarin bug (as of v3.5): can't read from the result stream unless I put it in a new MemoryStream buffer first
                outStream = new MemoryStream(outStream.ToArray());
            
            return outStream;
        }

        public static void TransformToHtml(MemoryStream xmlReport, string xsltTemplate, string htmlFilePath)
        {
            // create the output directory if it's not already there
            Directory.CreateDirectory(Path.GetDirectoryName(htmlFilePath));

            // FileMode.Create truncates an existing file. The nested using blocks dispose the
            // transformed stream before the file stream.
            using (var outFileStream = File.Open(htmlFilePath, FileMode.Create))
            using (var transformedReport = TransformToHtml(xmlReport, xsltTemplate))
            {
                // Write the UTF8 BOM, which isn't written automatically for some reason
                outFileStream.WriteByte(0xEF);
                outFileStream.WriteByte(0xBB);
                outFileStream.WriteByte(0xBF);
                // WriteTo copies the full buffer wherever the stream's position is, so the end
                // position left by the transform does no harm.
                transformedReport.WriteTo(outFileStream);
            }
        }

        #endregion
   }
}
