using System.Collections.Generic;
using System.IO;
using System.Xml;
using EVTARA.FIT.FiberChek.Database;
using EVTARA.FIT.FiberChek.Evaluation;
using EVTARA.FIT.FiberChek.Reports;

namespace EVTARA.FIT.FiberChek.Inspection.Reports
{
	/// <summary>
	/// Writes the XML source of a consolidated report: one row per fiber of the report's results, each with the
	/// detail report it links to (listed in <see cref="DetailInfo"/> for the report to write).
	/// </summary>
	public class MultiFiberXMLGenerator : BaseXMLGenerator
	{
		public MultiFiberXMLGenerator(IUserInfo userInfo, ReportFormat format) : base(userInfo, format)
		{
		}

		public string JSONData { get; set; }

		public bool MergePDFs { get; set; }

		public bool GenerateDetails { get; set; }

		public InspectionReport ReportManager { get; set; }

		public string ReportFolder { get; set; }

		/// <summary>
		/// The detail reports of the fibers, filled in while the XML is written.
		/// </summary>
		internal List<InspectionReport.SingleFiberInfo> DetailInfo { get; set; }

		protected override void WriteReportData(XmlTextWriter xmlWriter, CombinedInspectionResult result, string reportName, bool saveSupportFiles, string reportFolder)
		{
			if (!string.IsNullOrEmpty(JSONData))
			{
				xmlWriter.WriteElementString("JSONData", JSONData);
			}

			xmlWriter.WriteStartElement("Fibers");
			foreach (int index in ReportManager.InspectionResults.Indices)
			{
				CombinedInspectionResult fiberResult;
				if (!ReportManager.InspectionResults.TryGet(index, out fiberResult) || fiberResult == null)
				{
					continue;
				}

				string fiberName = fiberResult.FiberName ?? (index + 1).ToString();
				string detailFile = Path.Combine(ReportFolder, Path.GetFileNameWithoutExtension(reportName) + "_" + FCProCore.ToSafeFileName(fiberName) + ".html");
				EvaluationResult evaluation = ReportUtils.GetEvaluationResult(fiberResult);

				xmlWriter.WriteStartElement("Fiber");
				xmlWriter.WriteElementString("Name", fiberName);
				xmlWriter.WriteElementString("Result", (evaluation == null) ? string.Empty : (evaluation.PassesAll ? "PASS" : "FAIL"));
				if (GenerateDetails)
				{
					xmlWriter.WriteElementString("DetailFile", Path.GetFileName(detailFile));
				}
				xmlWriter.WriteEndElement();

				DetailInfo.Add(new InspectionReport.SingleFiberInfo
				{
					CacheIndex = index,
					Format = Format,
					SaveSupportFiles = saveSupportFiles,
					Folder = ReportFolder,
					File = detailFile,
					FiberName = fiberName,
				});
			}
			xmlWriter.WriteEndElement();
		}
	}
}
