/*
 * Writes the common header block of a report's XML: localized label texts, a font name, show/hide
 * style flags for PDF output, dates, device details, GPS data, optional company and user fields,
 * comments and project name. WriteHeaderInfo drives it. It first calls WriteLocalizedLabels, which
 * turns the static LocalizedLabelMap into a Labels element, then WriteLocalizedFont, and then
 * writes the data elements in a fixed order. The caller owns the XmlTextWriter and must already
 * have opened the parent element. ReportComments should be set before WriteHeaderInfo runs,
 * because it is written near the end.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Xml;
using EVTARA.FIT.FiberChek.Inspection.Reports; 
using System.Drawing;
using EVTARA.FIT.DotNetCommons.Collections;
using EVTARA.FIT.DotNetCommons;
using System.IO;
using log4net;
using System.Threading;

namespace EVTARA.FIT.FiberChek.Reports
{
	/// <summary>
	/// Report generators derive from this class and can override WriteHeaderInfo to change or
	/// extend the header elements.
	/// </summary>
	public class ReportXmlGenerator
	{
		#region fields
		/// <summary>
		/// CSS declaration written into the HideForPDF and HideHeading elements for the output
		/// formats that should hide those parts; other formats get an empty string, so nothing is
		/// hidden.
		/// </summary>
		public const string HIDE_ELEMENT = "display:none;";

		//String constants
		private static ReadOnlyDictionary<string, string> LocalizedLabelMap = new ReadOnlyDictionary<string, string>(new Dictionary<string, string>()
		{
			{"LBL_FIBER_INSPECTION",	        "Report/Fiber Inspection"},
			{"LBL_REPORT_DATE",	                "Report/Report Date"},
			{"LBL_INSPECTION_DATE",	            "Report/Inspection Date"},
			{"LBL_CUSTOMER_NAME",	            "Report/Customer"},
			{"LBL_COMPANY_NAME",	            "Report/Company Name"},
			{"LBL_COMPANY_LOCATION",	        "Report/Company Location"},
			{"LBL_OPERATOR",	                "Report/Operator"},
			{"LBL_OPERATOR_ID",	                "Report/Operator ID"},
			{"LBL_COMPANY_ADDRESS",	            "Address"},
			{"LBL_FIBER_INFORMATION",	        "Report/Fiber Information"},
			{"LBL_PROJECT_INFORMATION",	        "Report/Project Information"},
			{"LBL_FILE_NAME",	                "Report/File Name"},
			{"LBL_FIBER_TYPE",                  "Report/Fiber Type"},
			{"LBL_JOB_NO",	                    "Report/Job ID"},
			{"LBL_CABLE_NO",	                "Report/Cable ID"},
			{"LBL_CONNECTOR_NO",	            "Report/Connector ID"},
			{"LBL_FIBER_ID",	                "Report/Fiber ID"},
			{"LBL_COMMENTS",	                "Report/Comments"},
			{"LBL_INSPECTION_SUMMARY",	        "Report/Inspection Summary"},
			{"LBL_TEST_SUMMARY",	            "Report/Test Summary"},
			{"LBL_SUMMARY",	                    "Report/Summary"},
			{"LBL_PROFILE_NAME",                "Report/ProfileName"},
			{"LBL_ZONE",	                    "Report/Zone"},
			{"LBL_DEFECTS",                     "Report/Defects"},
			{"LBL_CONTAMINATION",	            "Report/Contamination"},
			{"LBL_PIT_CHIPS",	                "Report/Pit/Chips"},
			{"LBL_SCRATCHES",	                "Report/Scratches"},
			{"LBL_POWER_MEASUREMENT",	        "Report/Power Measurement"},
			{"LBL_LEVEL",	                    "Report/Level"},
			{"LBL_UNIT",	                    "Report/Unit"},
			{"LBL_WAVELENGTH",	                "Report/Wavelength"},
			{"LBL_FREQUENCY",	                "Report/Frequency"},
			{"LBL_NOTES",                       "Report/Notes"},
			{"LBL_LOW_MAG",	                    "Report/Low Magnification"},
			{"LBL_HIGH_MAG",	                "Report/High Magnification"},
			{"LBL_SHOW_OVERLAYS1",	            "Report/Show Overlays"},
			{"LBL_SHOW_OVERLAYS2",	            "Report/Show Overlays"},
			{"LBL_SCRATCH_VIEW",	            "Report/Scratch View"},
			{"LBL_ANALYSIS_DETAILS",	        "Report/Analysis Details"},
			{"LBL_PAGE_NO",	                    "Report/Page #"},
			{"LBL_COPYRIGHT",	                "AboutCopyright"},
			{"LBL_PASS",	                    "PASS"},
			{"LBL_FAIL",	                    "FAIL"},
			{"LBL_TITLE",	                    "Report/Title"},
			{"LBL_FIBER",						"Report/Fiber"},
			{"LBL_VIEW_DETAILS",				"Report/ViewDetails"},
			{"LBL_RESULT",                      "Result"},
			{"LBL_LIMIT",                       "Limit"},

			{"LBL_OPTICALRPT_ABSOLUTEPOWER",        "Report/OpticalRptAbsolute"},
			{"LBL_OPTICALRPT_RELATIVEPOWER",        "Report/OpticalRptRelative"},
			{"LBL_OPTICALRPT_CRITERIA",             "Report/OpticalRptCriteria"},
			{"LBL_OPTICALRPT_FIBERID",              "Report/Fiber ID"},
			{"LBL_OPTICALRPT_MEASUREMENTMODE",      "Report/MeasurementMode"},
			{"LBL_OPTICALRPT_REF",                  "Reference"},
			{"LBL_OPTICALRPT_AUTO",                 "Report/OpticalRptAuto"},
			{"LBL_OPTICALRPT_TONE",                 "Report/OpticalRptTone"},
			{"LBL_OPTICALRPT_RESULT",               "Result"},
			{"LBL_THRESHOLDSET",                    "Report/OpticalRptThresholdSet"},
			{"LBL_THRESHOLDOVER",                   "Report/OpticalRptThresholdOver"},
			{"LBL_THRESHOLDPASS",                   "Report/OpticalRptThresholdPass"},
			{"LBL_THRESHOLDWARN",                   "Report/OpticalRptThresholdWarn"},
			{"LBL_OPTICALRPT_TIMESTAMP",            "Report/OpticalRptTimestamp"},
			{"LBL_OPTICALRPT_PROJECTNAME",          "Report/OpticalRptProjectName"},
			{"LBL_DEVICE_TYPE",                     "Report/DeviceType"},
			{"LBL_SERIAL_NUMBER",                   "Serial Number"},
			{"LBL_CALIBRATION_DATE",                "Report/OpticalRptCalibrationDate"},
			{"LBL_REMOTE_CALIBRATION_DATE",         "Report/OpticalRptRemoteCalibrationDate"},
			{"LBL_GPS_DATA",                        "Report/GPSData"},
			{"LBL_FOCUS",                           "Focus:"},

			#region OLTS85 Report
			{"LBL_OLTS85RPT_RPTNAME",               "Report/OLTS85/ReportName"},
			{"LBL_OLTS85RPT_SITE",                  "Report/OLTS85/Site"},
			{"LBL_OLTS85RPT_CABLE_LABEL",           "Report/OLTS85/CableLabel"},
			{"LBL_OLTS85RPT_CABLE_NAME",            "Report/OLTS85/CableName"},
			{"LBL_OLTS85RPT_TIMESTAMP",             "Report/OLTS85/TimeStamp"},
			{"LBL_OLTS85RPT_LOCALSERNO",            "Report/OLTS85/LocalSerNo"},
			{"LBL_OLTS85RPT_LIMIT",                 "Report/OLTS85/Limit"},
			{"LBL_OLTS85RPT_REMOTESERNO",           "Report/OLTS85/RemoteSerNo"},
			{"LBL_OLTS85RPT_CABLETYPE",             "Report/OLTS85/CableType"},
			{"LBL_OLTS85RPT_LOCALADAPTER",          "Report/OLTS85/LocalAdapter"},
			{"LBL_OLTS85RPT_OPERNAME",              "Report/OLTS85/OperName"},
			{"LBL_OLTS85RPT_REMOTEADAPTER",         "Report/OLTS85/RemoteAdapter"},
			{"LBL_OLTS85RPT_CONNECTORNAME",         "Report/OLTS85/ConnectorName"},
			{"LBL_OLTS85RPT_LENGTH",                "Report/OLTS85/Length"},
			{"LBL_OLTS85RPT_CONNECTORS",            "Report/OLTS85/Connectors"},
			{"LBL_OLTS85RPT_LENGTHLIMIT",           "Report/OLTS85/LengthLimit"},
			{"LBL_OLTS85RPT_SPLICES",               "Report/OLTS85/Splices"},
			{"LBL_OLTS85RPT_PROPAGATIONDELAY",      "Report/OLTS85/PropagationDelay"},
			{"LBL_OLTS85RPT_LOCALCALDATE",          "Report/OLTS85/LocalCalDate"},
			{"LBL_OLTS85RPT_REFRACTIONINDEX",       "Report/OLTS85/RefractionIndex"},
			{"LBL_OLTS85RPT_REMOTECALDATE",         "Report/OLTS85/RemoteCalDate"},
			{"LBL_OLTS85RPT_REFSCHEME",             "Report/OLTS85/RefScheme"},
			{"LBL_OLTS85RPT_MEASUREMENT",           "Report/OLTS85/Measurement"},
			{"LBL_OLTS85RPT_WAVELENGTH",            "Report/OLTS85/Wavelength"},
			{"LBL_OLTS85RPT_FIBER1",                "Report/OLTS85/Fiber1"},
			{"LBL_OLTS85RPT_FIBER2",                "Report/OLTS85/Fiber2"},
			{"LBL_OLTS85RPT_LR",                    "Report/OLTS85/LR"},
			{"LBL_OLTS85RPT_RL",                    "Report/OLTS85/RL"},
			{"LBL_OLTS85RPT_RESULT",                "Report/OLTS85/Result"},
			{"LBL_OLTS85RPT_LOSSDB",                "Report/OLTS85/LossdB"},
			{"LBL_OLTS85RPT_LIMITDB",               "Report/OLTS85/LimitdB"},
			{"LBL_OLTS85RPT_MARGINDB",              "Report/OLTS85/MargindB"},
			{"LBL_OLTS85RPT_ABSDBM",                "Report/OLTS85/AbsdBm"},
			{"LBL_OLTS85RPT_REFDBM",                "Report/OLTS85/RefdBm"},
			{"LBL_OLTS85RPT_NETWORKLIMITS",         "Report/OLTS85/NetworkLimits"},
			{"LBL_OLTS85RPT_RESULTS",               "Report/OLTS85/Results"},
			{"LBL_OLTS85RPT_COMPNETWORKS",          "Report/OLTS85/CompNetworks"},
			{"LBL_OLTS85RPT_PRINTED",               "Report/OLTS85/Printed"},
			{"LBL_OLTS85RPT_SIGNATURE",             "Report/OLTS85/Signature"},
			{"LBL_OLTS85RPT_DEVICENAME",            "Report/OLTS85/DeviceName"},
			{"LBL_OLTS85RPT_DEVICESOFTWARE",        "Report/OLTS85/DeviceSoftware"},
			{"LBL_OLTS85RPT_REPORTINGSOFTWARE",     "Report/OLTS85/ReportingSoftware"},
			{"LBL_OLTS85RPT_FIBERENDFACES",         "Report/OLTS85/FiberEndFaces"},
			{"LBL_OLTS85RPT_TIER1INSPECTION",       "Report/OLTS85/Tier1Inspection"},
			{"LBL_OLTS85RPT_FIBERNUM",              "Report/OLTS85/FiberNum"},
			{"LBL_OLTS85RPT_CONSIDERPF",            "Report/OLTS85/ConsiderPF"},
			{"LBL_OLTS85RPT_MPOLPSERNO",            "Report/OLTS85/MPOLPSerNo"},
			{"LBL_OLTS85RPT_MPOLSSERNO",            "Report/OLTS85/MPOLSSerNo"},
			{"LBL_OLTS85RPT_POLARITY",              "Report/OLTS85/Polarity"},
			{"LBL_OLTS85RPT_EXPECTEDPOLARITY",      "Report/OLTS85/ExpectedPolarity"},
			{"LBL_OLTS85RPT_POLARITYRESULT",        "Report/OLTS85/PolarityResult"},

			#endregion
			#region Job Report

			{"LBL_JOB_REPORT",                     "Report/Job/JobReport"},
			{"LBL_JOB_INFORMATION",                "Report/Job/JobInfo"},
			{"LBL_JOB_WORKORDERID",                "Report/Job/WorkOrderId"},
			{"LBL_JOB_STARTDATE",                  "Report/Job/StartDate"},
			{"LBL_JOB_COMPLETEDATE",               "Report/Job/CompleteDate"},
			{"LBL_JOB_TECH",                       "Report/Job/TechName"},
			{"LBL_JOB_TECHID",                     "Tech ID"},
			{"LBL_JOB_STATUS",                     "Report/Job/Status"},
			{"LBL_JOB_TOTALFIBERS",                "Report/Job/TotalFibers"},
			{"LBL_JOB_TESTEDFIBERS",               "Report/Job/TestedFibers"},
			{"LBL_JOB_PERCENTCOMPLETE",            "Report/Job/PctComplete"},
			{"LBL_JOB_PASSES",                     "Report/Job/Passes"},
			{"LBL_JOB_FAILURES",                   "Report/Job/Failures"},
			{"LBL_FIBER_LABEL",                    "Report/Job/FiberID"},
			{"LBL_FIBER_RESULT",                   "Report/Job/FiberResult"},
			{"LBL_FIBER_TIMESTAMP",                "Report/Job/FiberResult"},
        //** Inspection Fiber Report **//
        {"LBL_INSPECTION_CONNECTORNAME",       "Report/ConnectorName"},

			#endregion

		});

		#endregion

		#region constructor

		public ReportXmlGenerator() {}

		#endregion

		#region protected members

		/// <summary>
		/// Written as the Comments element near the end of WriteHeaderInfo. When user info is
		/// included, a second Comments element follows the one taken from UserInfo.JobComments.
		/// </summary>
		protected string ReportComments { get; set; }

		/// <summary>
		/// Writes header info, user info, and meta info
		/// </summary>
		protected virtual void WriteHeaderInfo(XmlTextWriter xmlWriter, IReportInfo info)
		{
			// Labels and font go first, so the Labels element always comes before the report data
			// elements.
			WriteLocalizedLabels(xmlWriter, info.IsATTEdition);
			WriteLocalizedFont(xmlWriter);
			// HideForPDF gets the hide style only for PDF, and HideHeading only for PDFfromHTML.
			// For example, PDF output writes "display:none;" into HideForPDF and an empty
			// HideHeading.
			xmlWriter.WriteElementString("HideForPDF", info.Format == ReportFormat.PDF ? HIDE_ELEMENT : string.Empty);
			xmlWriter.WriteElementString("HideHeading", info.Format == ReportFormat.PDFfromHTML ? HIDE_ELEMENT : string.Empty);

			// ReportDate is the moment of generation. Date is the inspection timestamp and is left
			// out entirely when Timestamp has no value.
			xmlWriter.WriteElementString("ReportDate", ReportUtils.FormatDate(DateTime.Now));
			if (info.Timestamp.HasValue)
				xmlWriter.WriteElementString("Date", ReportUtils.FormatDate(info.Timestamp.Value));
			// The EIN is written only in the BT edition, and only when UserInfo is the database
			// UserInfo type, so the cast below cannot yield null.
			if (FCProEnvironment.IsBTEdition && info.UserInfo is EVTARA.FIT.FiberChek.Database.UserInfo)
				xmlWriter.WriteElementString("CompanyEIN", (info.UserInfo as EVTARA.FIT.FiberChek.Database.UserInfo).EINField.Value);

			// The company logo is requested at 120 by 90. A null result means no CompanyLogo
			// element is written.
			string image = ReportUtils.GetLogoBase64(info.UserInfo.CompanyLogo, 120, 90);
			if (image != null)
				xmlWriter.WriteElementString("CompanyLogo", image);

			// FileName is written unconditionally, unlike most of the elements around it.
			xmlWriter.WriteElementString("FileName", info.FileName);

			// The whole device block is skipped when DeviceInfo is null. Within it, each element
			// appears only when its value is present.
			if (info.DeviceInfo != null)
			{
				if (info.DeviceInfo.CalibrationDate.HasValue)
					xmlWriter.WriteElementString("CalibrationDate", info.DeviceInfo.CalibrationDate.Value.ToString("d", CultureInfo.CurrentCulture));
				if (info.DeviceInfo.SerialNumber != null)
					xmlWriter.WriteElementString("SerialNumber", info.DeviceInfo.SerialNumber);
				if (info.DeviceInfo.Model != null)
					xmlWriter.WriteElementString("DeviceType", info.DeviceInfo.Model);
				// UniqueID needs both values. For example, model "M" and serial "42" give "M_42".
				if (info.DeviceInfo.Model != null && info.DeviceInfo.SerialNumber != null)
					xmlWriter.WriteElementString("UniqueID", info.DeviceInfo.Model + "_" + info.DeviceInfo.SerialNumber);
			}

			// Null, empty or whitespace-only GPS text produces no GPSData element.
			if (!string.IsNullOrWhiteSpace(info.GPSData))
				xmlWriter.WriteElementString("GPSData", info.GPSData);

      // Counts the custom fields written so far. It also forms the 1-based number in the element
      // names.
      int userFieldCount = 0;
      
      // Both conditions must hold: UserInfo must be the database type and IncludeFCProUserInfo
      // must be true. HasUserInfo "TRUE" tells the consumer of the XML that these elements are
      // present.
      if(info.UserInfo is EVTARA.FIT.FiberChek.Database.UserInfo && info.IncludeFCProUserInfo)
			{
				xmlWriter.WriteElementString("HasUserInfo", "TRUE");
				xmlWriter.WriteElementString("CompanyName", info.UserInfo.Company);
				xmlWriter.WriteElementString("Customer", info.UserInfo.Customer);
				xmlWriter.WriteElementString("CompanyLocation", info.UserInfo.Location);
				xmlWriter.WriteElementString("CompanyOperator", info.UserInfo.Operator);
				xmlWriter.WriteElementString("CompanyOperatorID", info.UserInfo.OperatorID);

				xmlWriter.WriteElementString("ConnectorNo", info.UserInfo.ConnectorID);
				xmlWriter.WriteElementString("CompanyAdrress", info.UserInfo.Address);
				xmlWriter.WriteElementString("JobNo", info.UserInfo.JobID);
				xmlWriter.WriteElementString("CableId", info.UserInfo.CableID);
				xmlWriter.WriteElementString("Comments", info.UserInfo.JobComments);

				BaseXMLGenerator.WriteLogoToXml(info.UserInfo, xmlWriter);

                // Custom fields are written in collection order as UserField1Name/UserField1Value,
                // UserField2Name/UserField2Value, and so on.
                foreach (EVTARA.FIT.FiberChek.Database.InfoField customField in
                    (info.UserInfo as EVTARA.FIT.FiberChek.Database.UserInfo).CustomFields)
                {

                    xmlWriter.WriteElementString(string.Format("UserField{0}Name", (userFieldCount + 1)), customField.Name);
                    xmlWriter.WriteElementString(string.Format("UserField{0}Value", (userFieldCount + 1)), customField.Value);
                    // The counter is incremented before the test. After the first field it is 1
                    // and the loop continues; after the second it is 2 and the loop breaks, so at
                    // most two custom fields are written.
                    if ((++userFieldCount) > 1) break;
                  
                }
			}
      
			// Written even when user info is omitted, so Comments always appears at least once,
			// with the text taken from ReportComments.
			xmlWriter.WriteElementString("Comments", this.ReportComments);
            xmlWriter.WriteElementString("ProjectName", info.ProjectName);
		}

		/// <summary>
		/// Picks the report font from the UI culture of the current thread. The culture name is
		/// lower-cased, so "ja-JP" matches, while a neutral "ja" does not and falls back to Segoe
		/// UI. The Segoe UI value carries its own double quotes, so the multi-word name can be used
		/// directly as a quoted font family.
		/// </summary>
		static void WriteLocalizedFont(XmlTextWriter xmlWriter)
		{
			if (Thread.CurrentThread.CurrentUICulture.Name.ToLower() == "ja-jp")
				xmlWriter.WriteElementString("Font", @"Meiryo");
			else
				xmlWriter.WriteElementString("Font", @"""Segoe UI""");

		}

		/// <summary>
		/// Wraps every entry of LocalizedLabelMap in a Labels element, in map order, with each
		/// entry's text localized for the current culture. The ATT edition adds one extra label at
		/// the end. The start and end calls must stay paired, or every later element would be
		/// nested inside Labels.
		/// </summary>
		static void WriteLocalizedLabels(XmlTextWriter xmlWriter, bool isATTEdition)
		{
			xmlWriter.WriteStartElement("Labels");
			foreach (var label in LocalizedLabelMap)
			{
				if (label.Value == "AboutCopyright")
					xmlWriter.WriteElementString(label.Key, string.Format(label.Value.Localize(), DateTime.Now.Year.ToString()));
				else
					xmlWriter.WriteElementString(label.Key, label.Value.Localize());
								

			}

			if (isATTEdition)
			{
				// LBL_TRAY_SLOT is not in the map, so it exists only in ATT edition output, after
				// all mapped labels.
				xmlWriter.WriteElementString("LBL_TRAY_SLOT", "Tray/Slot".Localize());
			}

			// Closes Labels before WriteHeaderInfo writes the font and data elements at the
			// caller's level.
			xmlWriter.WriteEndElement();
		}

		#endregion
	}
}
