using System.IO;
using System.Text;
using System.Xml;
using EVTARA.FIT.DotNetCommons;
using EVTARA.FIT.FiberChek.Database;
using EVTARA.FIT.FiberChek.Evaluation;
using EVTARA.FIT.FiberChek.Profiles;
using EVTARA.FIT.FiberChek.Reports;

namespace EVTARA.FIT.FiberChek.Inspection.Reports
{
	/// <summary>
	/// Writes an inspection result as the XML source of an XSLT report: the report header (labels, date, user info),
	/// the profile and the pass/fail of each zone, then what the kind of report adds.
	/// </summary>
	public abstract class BaseXMLGenerator : ReportXmlGenerator
	{
		protected BaseXMLGenerator(IUserInfo userInfo, ReportFormat format)
		{
			UserInfo = userInfo;
			Format = format;
		}

		public IUserInfo UserInfo { get; set; }

		public ReportFormat Format { get; set; }

		/// <summary>
		/// Creates the XML source of the report of the result.
		/// </summary>
		/// <param name="result">Inspection result to report.</param>
		/// <param name="reportName">File name of the report.</param>
		/// <param name="saveSupportFiles">Save the result's XML and images beside the report.</param>
		/// <param name="reportFolder">Folder the report is saved in.</param>
		public Stream CreateXMLReportSource(CombinedInspectionResult result, string reportName, bool saveSupportFiles, string reportFolder)
		{
			MemoryStream stream = new MemoryStream();
			XmlTextWriter xmlWriter = new XmlTextWriter(stream, new UTF8Encoding(false));
			xmlWriter.WriteStartElement("Report");

			ReportComments = result.Comments;
			WriteHeaderInfo(xmlWriter, CreateReportInfo(result, reportName));
			WriteInspectionResult(xmlWriter, result);
			WriteReportData(xmlWriter, result, reportName, saveSupportFiles, reportFolder);

			xmlWriter.WriteEndElement();
			xmlWriter.Flush();
			stream.Seek(0, SeekOrigin.Begin);
			return stream;
		}

		/// <summary>
		/// Writes what the kind of report adds to the header and the zone results.
		/// </summary>
		protected abstract void WriteReportData(XmlTextWriter xmlWriter, CombinedInspectionResult result, string reportName, bool saveSupportFiles, string reportFolder);

		/// <summary>
		/// Writes the logo of the user info's company, scaled down to fit the report.
		/// </summary>
		public static void WriteLogoToXml(IUserInfo userInfo, XmlTextWriter xmlWriter)
		{
			string image = ReportUtils.GetLogoBase64(userInfo.CompanyLogo, 120, 90);
			if (image != null)
			{
				xmlWriter.WriteElementString("UserLogo", image);
			}
		}

		private ReportInfo CreateReportInfo(CombinedInspectionResult result, string reportName)
		{
			ReportInfo info = new ReportInfo();
			info.UserInfo = UserInfo ?? new UserInfo();
			info.IncludeFCProUserInfo = UserInfo != null;
			info.FileName = reportName;
			info.Format = Format;
			info.Timestamp = result.InspectionTimeStamp;
			info.JSONData = result.AuxInfoPersistent.GetString("JSONData");
			info.GPSData = result.AuxInfoPersistent.GetString("GPSData");
			info.ProjectName = result.AuxInfo.GetString("ProjectName");
			info.IsATTEdition = FCProEnvironment.IsATTEdition;
			info.IsBTEdition = FCProEnvironment.IsBTEdition;
			return info;
		}

		private static void WriteInspectionResult(XmlTextWriter xmlWriter, CombinedInspectionResult result)
		{
			InspectionProfile profile = ReportUtils.GetProfile(result);
			if (profile != null)
			{
				xmlWriter.WriteElementString("ProfileName", profile.Name);
				xmlWriter.WriteElementString("FiberType", profile.FiberType.Localize());
			}

			EvaluationResult evaluation = ReportUtils.GetEvaluationResult(result);
			if (evaluation == null)
			{
				return;
			}
			xmlWriter.WriteElementString("Result", evaluation.PassesAll ? "PASS" : "FAIL");
			xmlWriter.WriteStartElement("Zones");
			foreach (ZoneEvaluationResult zone in evaluation.Zones)
			{
				xmlWriter.WriteStartElement("Zone");
				xmlWriter.WriteElementString("Name", zone.Name);
				xmlWriter.WriteElementString("Result", zone.PassesAll ? "PASS" : "FAIL");
				xmlWriter.WriteElementString("Scratches", zone.TotalScratchCount.ToInvariantString());
				xmlWriter.WriteElementString("Defects", zone.TotalDefectCount.ToInvariantString());
				xmlWriter.WriteElementString("Dirt", zone.TotalDirtCount.ToInvariantString());
				xmlWriter.WriteElementString("Chips", zone.TotalChipCount.ToInvariantString());
				xmlWriter.WriteEndElement();
			}
			xmlWriter.WriteEndElement();
		}
	}
}
