/*
 * Writes an OPM report as XML into an in-memory stream. The root OpmReport element holds the JSON
 * header text, the generation date, the base generator's header info, one OpmReading element per
 * reading and a fixed page number. Dates are formatted with the current UI culture's short date
 * pattern followed by a 24-hour time.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Globalization;
using System.Threading;
using System.Xml;
using EVTARA.FIT.DotNetCommons;
using EVTARA.FIT.USBPowerMeter;


namespace EVTARA.FIT.FiberChek.Reports
{
  #region OpmReportXmlGenerator class
  public class OpmReportXmlGenerator : ReportXmlGenerator
  {
    protected override void WriteHeaderInfo(XmlTextWriter xmlWriter, IReportInfo info)
    {
      // Assigned before the base call, so any use of ReportComments inside the base header writer
      // sees this report's job comments.
      ReportComments = info.UserInfo.JobComments;
      base.WriteHeaderInfo(xmlWriter, info);
    }

    // Format dates per current CultureInfo setttings
    protected static string FormatDate(DateTime timeStamp)
    {
      // Uses CurrentUICulture rather than CurrentCulture. With en-US this gives the M/d/yyyy
      // pattern, a space, then HH:mm:ss.
      StringBuilder dateTimeBuilder = new StringBuilder();
      dateTimeBuilder.Append(
        timeStamp.ToString(
          Thread.CurrentThread.CurrentUICulture.DateTimeFormat.ShortDatePattern,
          Thread.CurrentThread.CurrentUICulture
          )
        );
      dateTimeBuilder.Append(" ");
      dateTimeBuilder.Append(timeStamp.ToString("HH:mm:ss", Thread.CurrentThread.CurrentUICulture));
      return dateTimeBuilder.ToString();
    }

    public MemoryStream GenerateXml(IOpmReportInfo info)
    {
    MemoryStream ms = new MemoryStream();

    // UTF8Encoding(false) writes no byte order mark, and because WriteStartDocument is never
    // called, no XML declaration is written either.
    XmlTextWriter xmlWriter = new XmlTextWriter(ms, new UTF8Encoding(false));
    xmlWriter.WriteStartElement("OpmReport");
    xmlWriter.WriteElementString("JSONData", info.JSONData);
    xmlWriter.WriteElementString("Date", FormatDate(DateTime.Now));

    WriteHeaderInfo(xmlWriter, info);
    // Starts at DateTime.MinValue, so any real reading time replaces it. WriteReadings raises it
    // to the latest timestamp it sees.
    DateTime resultTimestamp = DateTime.MinValue;
    WriteReadings(xmlWriter, info.Readings, ref resultTimestamp);
    xmlWriter.WriteElementString("PageNumber", "1");

    xmlWriter.WriteEndElement();

    // After flushing, the stream's position sits past the written bytes, so a reader has to seek
    // back to the start first.
    xmlWriter.Flush();
    ms.Flush();
    return ms;
    }

    void WriteReadings(XmlTextWriter xmlWriter, IList<OPMRecord> readings, ref DateTime resultTimestamp)
    {
      xmlWriter.WriteStartElement("OpmReadings");

      foreach (OPMRecord opmRecord in readings)
      {
        if (opmRecord.TimeStamp > resultTimestamp)
        {
          resultTimestamp = opmRecord.TimeStamp;
        }

        xmlWriter.WriteStartElement("OpmReading");
        xmlWriter.WriteElementString("Reading", opmRecord.Reading.ToString());
        xmlWriter.WriteElementString("Wavelength", opmRecord.Wavelength.ToString());
        xmlWriter.WriteElementString("Frequency", opmRecord.Frequency.ToString());
        xmlWriter.WriteElementString("IsAutoWavelength", opmRecord.IsAutoWavelength.ToString());
        xmlWriter.WriteElementString("IsRefMode", opmRecord.IsRefMode.ToString());
        xmlWriter.WriteElementString("IsWattsMode", opmRecord.IsWattsMode.ToString());
        xmlWriter.WriteElementString("IsThresholdExceeded", opmRecord.IsThresholdExceeded.ToString());
        xmlWriter.WriteElementString("ReadingType", opmRecord.ReadingType.ToString());
        xmlWriter.WriteElementString("ResistorValue", opmRecord.ResistorValue.ToString());
        xmlWriter.WriteElementString("Temperature", opmRecord.Temperature.ToString());
        // A timestamp equal to DateTime.MinValue counts as missing and is written as "--".
        xmlWriter.WriteElementString("Timestamp", opmRecord.TimeStamp > DateTime.MinValue ? FormatDate(opmRecord.TimeStamp) : "--");
        xmlWriter.WriteElementString("Units", opmRecord.Units);
        // Uses the same six-wide, two-decimal current-culture format as the Power Reading column
        // of the data table.
        xmlWriter.WriteElementString("Reference", string.Format(CultureInfo.CurrentCulture, "{0,6:##.00}", opmRecord.Reference));
        xmlWriter.WriteElementString("Limit", opmRecord.Limit.ToString());
        xmlWriter.WriteElementString("Model", opmRecord.Model.ToString());
        xmlWriter.WriteElementString("DeviceId", opmRecord.DeviceId.ToString());
        xmlWriter.WriteElementString("Notes", opmRecord.Notes);
        string LocalizableTestResult = opmRecord.IsThresholdExceeded ? "PASS" : "FAIL";
        // Two forms are written: Result holds the Localize() output of PASS or FAIL, and
        // NonLocalizedResult keeps the fixed text.
        xmlWriter.WriteElementString("Result", LocalizableTestResult.Localize());
        xmlWriter.WriteElementString("NonLocalizedResult", LocalizableTestResult);
        xmlWriter.WriteEndElement();
      }
      xmlWriter.WriteEndElement(); // <OpmReadings>
    }

  }
  #endregion OpmReportXmlGenerator class
}
