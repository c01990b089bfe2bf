/*
 * Packs power-meter readings with device and user info into a report object, then turns that
 * object into two outputs. One is a JSON header string built through a PropertyMap; the other is a
 * DataTable with one row of strings per reading. BuildOpmReportInfo fills the report and computes
 * JSONData straight away. That matters because BuildOpmDataTable builds its header XML from
 * JSONData and FCProAppVersion.
 */
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;
using System;
using System.Data;
using System.Globalization;
using log4net;
using EVTARA.FIT.DotNetCommons;
using EVTARA.FIT.SST;
using EVTARA.FIT.Devices;
using EVTARA.FIT.FiberChek.Database;

namespace EVTARA.FIT.FiberChek.Reports
{
  // ---------------------------------
  #region OpmReportInfo
  public class OpmReportInfo : ReportInfo, IOpmReportInfo
  {
    /// <summary>
    /// JSONData is computed from this list only inside BuildOpmReportInfo, so replacing or editing
    /// Readings afterwards does not refresh it.
    /// </summary>
    public IList<USBPowerMeter.OPMRecord> Readings
    {
      get;
      set;
    }
  }
  #endregion OpmReportInfo

  // -----------------------------------
  #region OpmReportInfoGenerator
  public class OpmReportInfoGenerator
  {
    #region private nested data type definitions

    private static ILog Logger = LogManager.GetLogger(typeof(OpmReportInfoGenerator));

    #endregion private nested data type definitions

    #region public data types
    /// <summary>
    /// Rows are added as positional arrays, so this order has to match the order of the values
    /// appended per reading in BuildOpmDataTable.
    /// </summary>
    public static readonly string[] OpmColumnNames =
      {
        "Timestamp", "Power Reading", "Units", "Wavelength", "Frequency(Hz)", "Notes"
      };
    #endregion public data types

    public static OpmReportInfo BuildOpmReportInfo(IList<USBPowerMeter.OPMRecord> readings,
                                                   IDeviceInfo deviceInfo,
                                                   IUserInfo userInfo)
    {
      OpmReportInfo result = new OpmReportInfo
                             {
                               DeviceInfo = deviceInfo,
                               UserInfo = userInfo,
                               Readings = readings
                             };

      // Computed from the finished object, so the JSON sees the same device, user and reading
      // data.
      result.JSONData = BuildOpmJSONData(result);
      return result;
    }

    public static string BuildOpmJSONData(IOpmReportInfo info)
    {
      PropertyMap map = new PropertyMap();
      map.SetString("Version", "1.0.0.0");
      map.SetString("FileType", "TESTDATA.Power");
      map.SetString("CompanyName", info.UserInfo.Company);
      map.SetString("CompanyAddress", info.UserInfo.Address);
      map.SetString("Customer", info.UserInfo.Customer);
      map.SetString("Location", info.UserInfo.Location);
      map.SetString("OperatorName", info.UserInfo.Operator);
      map.SetString("OperatorID", info.UserInfo.OperatorID);
      map.SetString("JobID", info.UserInfo.JobID);
      map.SetString("CableID", info.UserInfo.CableID);
      map.SetString("ConnectorID", info.UserInfo.ConnectorID);
      map.SetString("FiberID", info.UserInfo.FiberID.ToString());
      map.SetString("JobComments", info.UserInfo.JobComments);
      // Sorting and taking the last element yields the latest reading time. With no readings,
      // LastOrDefault returns default(DateTime), which is DateTime.MinValue.
      DateTime resultTimestamp = info.Readings.Select(r => r.TimeStamp).OrderBy(t => t).LastOrDefault();
      map.SetDate("Timestamp", resultTimestamp.ToDateTimeOffset());
      map.SetString("GPSLocation", "NA,NA,NA");
      map.SetString("DeviceModel", info.DeviceInfo.Model);
      map.SetString("DeviceSerialNo", info.DeviceInfo.SerialNumber);
      // Joins model and serial with an underscore: model M1 and serial 42 give M1_42.
      map.SetString("DeviceUniqueID", info.DeviceInfo.Model + "_" + info.DeviceInfo.SerialNumber);
      map.SetString("DeviceHardwareVer", "NA");
      // A null firmware version is written as NA instead of being converted to text.
      map.SetString("DeviceFirmwareVer", info.DeviceInfo.FirmwareVersion != null ? info.DeviceInfo.FirmwareVersion.ToString() : "NA");
      // Passes is written as true whatever the readings hold.
      map.SetBool("Passes", true);
      map.SetString("ProjectName", info.ProjectName);

      return SSTUtils.ToJSONString(map, false);
    }

    public static DataTable BuildOpmDataTable(IOpmReportInfo info)
    {
      var table = new DataTable();    // Data returned to the caller

      // The header XML is built from JSONData, so BuildOpmReportInfo or another source must have
      // set JSONData before this call. If a RecordDataType element exists under the root, it is
      // then set to OPM.
      var emptyResultXml = FCProRecords.CreateDefaultHeaderXml(info.JSONData, info.FCProAppVersion);
      XElement element = emptyResultXml.Root.Element("RecordDataType");
      if (element != null) element.Value = "OPM";

      // The header XML and the field separator ride along in ExtendedProperties for whoever
      // consumes the table.
      table.ExtendedProperties["HeaderXml"] = emptyResultXml;
      table.ExtendedProperties["FieldSeparator"] = FCProRecords.GetCurrentFieldSepartor();

      // Create table columns
      foreach (string columnName in OpmColumnNames)
      {
        table.Columns.Add(columnName, typeof(string));
      }

      foreach (var r in info.Readings)
      {
        List<string> rowValues = new List<string>();
        // DateTime.MinValue marks a missing time and is shown as "--". The "s" pattern is the
        // sortable yyyy-MM-ddTHH:mm:ss form, which is the same in every culture.
        rowValues.Add(r.TimeStamp > DateTime.MinValue ? r.TimeStamp.ToString("s", CultureInfo.CurrentCulture) : "--");
        // Right-aligned in six characters with two decimals, using the current culture's decimal
        // separator: -12.345 gives -12.35, and 0.5 gives "   .50" because the # digits are
        // optional.
        rowValues.Add( string.Format(CultureInfo.CurrentCulture, "{0,6:##.00}", r.Reading));
        rowValues.Add(r.Units.ToString());
        rowValues.Add(r.Wavelength.ToString());
        rowValues.Add(r.Frequency.ToString());
        rowValues.Add(r.Notes.ToString());
        table.Rows.Add(rowValues.ToArray());
      }
      return table;
    }
  }
  #endregion OpmReportInfoGenerator
}
