/*
 * Builds an in-memory XML document for an OPM report from an IOpmReportInfo. The root OpmReport
 * element holds the JSON data, the generation time, the shared header written by the base class,
 * one OpmReading element per record and a fixed page number. The override of WriteHeaderInfo
 * copies the job comments into ReportComments before the base header runs. Dates use the current
 * UI culture, while numeric reading values go through plain ToString with the current culture. The
 * returned stream is left positioned at its end, so readers such as ReportUtils.TransformToHtml
 * seek back to the start first.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text;
using System.Threading;
using System.Xml;
using EVTARA.FIT.DotNetCommons;
using EVTARA.FIT.USBPowerMeter;

namespace EVTARA.FIT.FiberChek.Reports
{
    /// <summary>
    /// Generates OPM report XML
    /// </summary>
    public class OpmReportXmlGenerator : ReportXmlGenerator
    {
        /// <summary>
        /// Writes header information
        /// </summary>
        /// <param name="xmlWriter">Xml writer</param>
        /// <param name="info">Report info</param>
        protected override void WriteHeaderInfo(XmlTextWriter xmlWriter, IReportInfo info)
        {
            // info.UserInfo is used here before the base method's null checks run, so a null
            // UserInfo fails at this line rather than in the base.
            ReportComments = info.UserInfo.JobComments;
            base.WriteHeaderInfo(xmlWriter, info);
        }

        protected static string FormatDate(DateTime timeStamp)
        {
            StringBuilder sb = new StringBuilder();
            // Gives the UI culture's short date pattern followed by a 24-hour time, e.g. the short
            // date then " 14:07:09". This differs from ReportUtils.FormatDate, which uses the
            // culture's general format.
            sb.Append(timeStamp.ToString(Thread.CurrentThread.CurrentUICulture.DateTimeFormat.ShortDatePattern, Thread.CurrentThread.CurrentUICulture));
            sb.Append(" ");
            sb.Append(timeStamp.ToString("HH:mm:ss", Thread.CurrentThread.CurrentUICulture));

            return sb.ToString();
        }

        public MemoryStream GenerateXml(IOpmReportInfo info)
        {
            MemoryStream stream = new MemoryStream();
            // UTF8Encoding(false) writes no byte order mark; ReportUtils.TransformToHtml adds one
            // only to the HTML file it writes.
            XmlTextWriter xmlWriter = new XmlTextWriter(stream, new UTF8Encoding(false));
            // There is no WriteStartDocument call, so the output has no XML declaration, only the
            // OpmReport root.
            xmlWriter.WriteStartElement("OpmReport");

            xmlWriter.WriteElementString("JSONData", info.JSONData);
            // The report date is the time of generation, not the time of any reading.
            xmlWriter.WriteElementString("Date", FormatDate(DateTime.Now));
            // Header elements land after Date and before OpmReadings, inside the same root
            // element.
            WriteHeaderInfo(xmlWriter, info);

            DateTime resultTimestamp = DateTime.MinValue;

            WriteReadings(xmlWriter, info.Readings, ref resultTimestamp);

            xmlWriter.WriteElementString("PageNumber", "1");

            xmlWriter.WriteEndElement();
            // Flush pushes buffered output into the stream. The writer is not closed, so the
            // MemoryStream stays open for the caller to read and dispose.
            xmlWriter.Flush();
            stream.Flush();
            return stream;
        }

        /// <summary>
        /// Writes reading information
        /// </summary>
        /// <param name="xmlWriter">Xml writer</param>
        /// <param name="readings">Readings</param>
        private void WriteReadings(XmlTextWriter xmlWriter, IList<OPMRecord> readings, ref DateTime resultTimestamp)
        {
            xmlWriter.WriteStartElement("OpmReadings");
            // readings must not be null; an empty list yields an empty OpmReadings element.
            foreach (OPMRecord reading in readings)
            {
                if (reading.TimeStamp > resultTimestamp)
                {
                    resultTimestamp = reading.TimeStamp;
                }

                xmlWriter.WriteStartElement("OpmReading");
                xmlWriter.WriteElementString("Reading", reading.Reading.ToString());
                xmlWriter.WriteElementString("Wavelength", reading.Wavelength.ToString());
                xmlWriter.WriteElementString("Frequency", reading.Frequency.ToString());
                xmlWriter.WriteElementString("IsAutoWavelength", reading.IsAutoWavelength.ToString());
                xmlWriter.WriteElementString("IsRefMode", reading.IsRefMode.ToString());
                xmlWriter.WriteElementString("IsWattsMode", reading.IsWattsMode.ToString());
                xmlWriter.WriteElementString("IsThresholdExceeded", reading.IsThresholdExceeded.ToString());
                xmlWriter.WriteElementString("ReadingType", reading.ReadingType.ToString());
                xmlWriter.WriteElementString("ResistorValue", reading.ResistorValue.ToString());
                xmlWriter.WriteElementString("Temperature", reading.Temperature.ToString());
                // A timestamp of DateTime.MinValue marks a missing time and prints as "--".
                xmlWriter.WriteElementString("Timestamp", reading.TimeStamp > DateTime.MinValue ? FormatDate(reading.TimeStamp) : "--");
                xmlWriter.WriteElementString("Units", reading.Units);
                // The value is right-aligned to width 6 with two decimals and no forced leading
                // zero. For example, -3.5 gives " -3.50" and 0.5 gives "   .50".
                xmlWriter.WriteElementString("Reference", string.Format(CultureInfo.CurrentCulture, "{0,6:##.00}", reading.Reference));
                xmlWriter.WriteElementString("Limit", reading.Limit.ToString());
                xmlWriter.WriteElementString("Model", reading.Model.ToString());
                xmlWriter.WriteElementString("DeviceId", reading.DeviceId.ToString());
                xmlWriter.WriteElementString("Notes", reading.Notes);

                string result = reading.IsThresholdExceeded ? "PASS" : "FAIL";
#pragma warning disable 618
                xmlWriter.WriteElementString("Result", result.Localize());
#pragma warning restore 618
                // Keeps the untranslated value alongside the localized one, so consumers can match
                // on it whatever the UI language.
                xmlWriter.WriteElementString("NonLocalizedResult", result);

                xmlWriter.WriteEndElement();
            }
            xmlWriter.WriteEndElement();
        }
    }
}
