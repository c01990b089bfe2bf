/*
 * Adds one fiber's own data to the report XML after the base header and zone results. This covers
 * the fiber name, calibration date, device type, connector comments, the low- and
 * high-magnification and scratch-view images as base64, and the result's JSON metadata. Most of
 * these are written only when set, so the XSLT sees absent elements rather than empty ones.
 * Support files are saved last, and only when saveSupportFiles is true.
 */
using System;
using System.Globalization;
using System.IO;
using System.Xml;
using EVTARA.FIT.FiberChek.Database;
using EVTARA.FIT.FiberChek.Graphix;
using EVTARA.FIT.FiberChek.Reports;

namespace EVTARA.FIT.FiberChek.Inspection.Reports
{
	/// <summary>
	/// Writes the XML source of the report of one fiber: the fiber, the device, the images with their overlays
	/// and the report's JSON metadata; saves the support files beside the report when asked.
	/// </summary>
	public class SingleFiberXMLGenerator : BaseXMLGenerator
	{
		public SingleFiberXMLGenerator(IUserInfo userInfo, ReportFormat format) : base(userInfo, format)
		{
		}

		public string FiberName { get; set; }

		public DateTime CalibrationDate { get; set; }

		public string DeviceType { get; set; }

		/// <summary>
		/// The report being written.
		/// </summary>
		public InspectionReport ReportManager { get; set; }

		protected override void WriteReportData(XmlTextWriter xmlWriter, CombinedInspectionResult result, string reportName, bool saveSupportFiles, string reportFolder)
		{
			// The FiberName property, when set, overrides the name stored in the result.
			xmlWriter.WriteElementString("FiberName", FiberName ?? result.FiberName);
			// DateTime.MinValue stands for no calibration date and leaves the element out.
			// Otherwise the date uses the current culture's short date pattern, so its text
			// follows the language settings.
			if (CalibrationDate != DateTime.MinValue)
			{
				xmlWriter.WriteElementString("CalibrationDate", CalibrationDate.ToString("d", CultureInfo.CurrentCulture));
			}
			if (DeviceType != null)
			{
				xmlWriter.WriteElementString("DeviceType", DeviceType);
			}
			if (ReportManager != null && !String.IsNullOrEmpty(ReportManager.ConnectorComments))
			{
				xmlWriter.WriteElementString("ConnectorComments", ReportManager.ConnectorComments);
			}

			// Each image is skipped when its magnification result, the image or its bitmap is
			// missing.
			WriteImage(xmlWriter, "LowMagImage", (result.LowMagResult != null) ? result.LowMagResult.Image : null);
			WriteImage(xmlWriter, "HighMagImage", (result.HighMagResult != null) ? result.HighMagResult.Image : null);
			WriteImage(xmlWriter, "ScratchViewImage", result.HighMagScratchView);

			string jsonData = result.AuxInfoPersistent.GetString("JSONData");
			if (!String.IsNullOrEmpty(jsonData))
			{
				xmlWriter.WriteElementString("JSONData", jsonData);
			}

			if (saveSupportFiles)
			{
				// Support files go to reportFolder and are named after the report without its
				// extension, e.g. a reportName of Fiber1.html gives Fiber1.
				ReportUtils.SaveSupportFiles(result, UserInfo, reportFolder, Path.GetFileNameWithoutExtension(reportName));
			}
		}

		private static void WriteImage(XmlTextWriter xmlWriter, string name, FCProImage image)
		{
			if (image != null && image.Image != null)
			{
				// The image is flattened at the bitmap's own width and height.
				xmlWriter.WriteElementString(name, ReportUtils.GetFlattenedImageBase64(image, image.Image.Width, image.Image.Height));
			}
		}
	}
}
