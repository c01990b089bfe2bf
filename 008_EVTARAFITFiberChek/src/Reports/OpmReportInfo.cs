/*
 * Builds an optical power meter report: readings, device info and user info are bundled into an
 * OpmReportInfo, summarised as a JSON header, and laid out as a string DataTable with one row per
 * reading. BuildOpmReportInfo sets the properties first and then derives JSONData from them.
 * BuildOpmDataTable reads that JSONData to create its header XML, so a report info built by hand
 * needs JSONData set before the table is built.
 */
using EVTARA.FIT.USBPowerMeter;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.Linq;
using EVTARA.FIT.DotNetCommons;
using EVTARA.FIT.Devices;
using EVTARA.FIT.FiberChek.Reports;
using EVTARA.FIT.FiberChek.Database;
using EVTARA.FIT.SST;
using EVTARA.FIT.Logging;

namespace EVTARA.FIT.FiberChek.Reports {
	public class OpmReportInfo : ReportInfo, IOpmReportInfo {
		/// <summary>
		/// Raw readings; they supply both the JSON timestamp and the table rows.
		/// </summary>
		public IList<OPMRecord> Readings { get; set; }
	}
	
	public class OpmReportInfoGenerator {
		// Create the Logger for this class
		static log4net.ILog Logger =
			log4net.LogManager.GetLogger ( typeof ( OpmReportInfoGenerator ) );
		
		/// <summary>
		/// The order must match the six values added per row in BuildOpmDataTable, since rows are
		/// added by position.
		/// </summary>
		public static readonly string[] OpmColumnNames = new String[] {
			"Timestamp", "Power Reading", "Units", "Wavelength", "Frequency(Hz)", "Notes"
		};
		
		public static OpmReportInfo BuildOpmReportInfo ( IList<OPMRecord> readings, IDeviceInfo deviceInfo, IUserInfo userInfo )
		{
			OpmReportInfo oriReady = new OpmReportInfo {
				DeviceInfo = deviceInfo,
				UserInfo = userInfo,
				Readings = readings
			};
			
			oriReady.JSONData = OpmReportInfoGenerator.BuildOpmJSONData ( oriReady );
			
			return oriReady;
		}

		#region OPM JSON data construction

		public static String BuildOpmJSONData ( IOpmReportInfo info )
		{
			PropertyMap jsonData = new PropertyMap ();
			jsonData.SetString ( "Version", "1.0.0.0" );
			jsonData.SetString ( "FileType", "TESTDATA.Power" );

			// FCPro specific
			jsonData.SetString ( "CompanyName", info.UserInfo.Company );
			jsonData.SetString ( "CompanyAddress", info.UserInfo.Address );
			jsonData.SetString ( "Customer", info.UserInfo.Customer );
			jsonData.SetString ( "Location", info.UserInfo.Location );
			jsonData.SetString ( "OperatorName", info.UserInfo.Operator );
			jsonData.SetString ( "OperatorID", info.UserInfo.OperatorID );
			jsonData.SetString ( "JobID", info.UserInfo.JobID );
			jsonData.SetString ( "CableID", info.UserInfo.CableID );
			jsonData.SetString ( "ConnectorID", info.UserInfo.ConnectorID );
			jsonData.SetString ( "FiberID", info.UserInfo.FiberID.ToString () );
			jsonData.SetString ( "JobComments", info.UserInfo.JobComments );
			
			// Use the maximum timestamp for report generation/file saving
			DateTime timestamp = (from r in info.Readings select r.TimeStamp).OrderBy ( t => t ).LastOrDefault ();
			jsonData.SetDate ( "Timestamp", timestamp.ToDateTimeOffset () );
			jsonData.SetString ( "GPSLocation", "NA,NA,NA" );

			jsonData.SetString ( "DeviceModel", info.DeviceInfo.Model );
			jsonData.SetString ( "DeviceSerialNo", info.DeviceInfo.SerialNumber );
			// Joins model and serial with an underscore, e.g. model M1 and serial 42 give "M1_42".
			jsonData.SetString ( "DeviceUniqueID", info.DeviceInfo.Model + "_" + info.DeviceInfo.SerialNumber );
			jsonData.SetString ( "DeviceHardwareVer", "NA" );
			jsonData.SetString ( "DeviceFirmwareVer", info.DeviceInfo.FirmwareVersion != null ? info.DeviceInfo.FirmwareVersion.ToString () : "NA" );
			
			// Written as true whatever the readings are.
			jsonData.SetBool ( "Passes", true );
			
			jsonData.SetString ( "ProjectName", info.ProjectName );
			
			return jsonData.ToJSONString ( false );
		}

		#endregion

		#region Opm-specific constructors

		public static DataTable BuildOpmDataTable ( IOpmReportInfo info )
		{
			DataTable table = new DataTable ();

			// Header:
			{
				System.Xml.Linq.XDocument xRecords =
					FCProRecords.CreateDefaultHeaderXml ( info.JSONData, info.FCProAppVersion );
				// Mark the record data type as OPM
				const String sRecInspectType = "RecordDataType";
				// The type is overwritten only if the default header already has a RecordDataType
				// element; none is added otherwise.
				System.Xml.Linq.XElement xRecType = xRecords.Root.Element ( sRecInspectType );
				if ( xRecType != null ) {
					xRecType.Value = "OPM";
				}
				
				// The header XML and the field separator travel with the table in
				// ExtendedProperties for whatever code writes it out.
				table.ExtendedProperties ["HeaderXml"] = xRecords;
				table.ExtendedProperties ["FieldSeparator"] = FCProRecords.GetCurrentFieldSepartor ();
			}

			// Column headers:
			foreach ( String s in OpmColumnNames ) {
				table.Columns.Add ( s, typeof ( String ) );
			}

			// Content:
			foreach ( OPMRecord rec in info.Readings ) {
				List<String> row = new List<string> ();
				// Uses the sortable "s" pattern (yyyy-MM-ddTHH:mm:ss); an unset DateTime.MinValue
				// time is shown as "--".
				row.Add ( rec.TimeStamp > DateTime.MinValue ? rec.TimeStamp.ToString ( "s", CultureInfo.CurrentCulture ) : "--" );
				// Right-aligns in six characters with two decimals and no leading zero, e.g. 0.5
				// gives "   .50" and -3.456 gives " -3.46"; the decimal separator follows the
				// current culture.
				row.Add ( String.Format ( CultureInfo.CurrentCulture, "{0,6:##.00}", rec.Reading ) );
				row.Add ( rec.Units.ToString () );
				row.Add ( rec.Wavelength.ToString () );
				row.Add ( rec.Frequency.ToString () );
				row.Add ( rec.Notes.ToString () );
				table.Rows.Add ( row.ToArray () );
			}

			return table;
		}

		#endregion
	}
}
