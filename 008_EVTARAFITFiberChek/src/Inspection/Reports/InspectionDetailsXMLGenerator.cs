/*
 * Adds the failure details of one inspection to the report XML, after the header and zone summary
 * that the base class writes. It reads the profile and evaluation through ReportUtils and writes a
 * Failures list for the whole-fiber checks. It then writes a ZoneDetails list that pairs each
 * evaluated zone with the profile's zone rules by position. All texts come from
 * FailureTextProvider.
 */
using System.Xml;
using EVTARA.FIT.FiberChek.Database;
using EVTARA.FIT.FiberChek.Evaluation;
using EVTARA.FIT.FiberChek.Profiles;
using EVTARA.FIT.FiberChek.Reports;

namespace EVTARA.FIT.FiberChek.Inspection.Reports
{
	/// <summary>
	/// Writes the XML source of the inspection details view: for each zone, why it failed.
	/// </summary>
	public class InspectionDetailsXMLGenerator : BaseXMLGenerator
	{
		public InspectionDetailsXMLGenerator(IUserInfo userInfo, ReportFormat format) : base(userInfo, format)
		{
		}

		protected override void WriteReportData(XmlTextWriter xmlWriter, CombinedInspectionResult result, string reportName, bool saveSupportFiles, string reportFolder)
		{
			InspectionProfile profile = ReportUtils.GetProfile(result);
			EvaluationResult evaluation = ReportUtils.GetEvaluationResult(result);
			// With either one missing, nothing is written here, not even the empty Failures and
			// ZoneDetails elements.
			if (profile == null || evaluation == null)
			{
				return;
			}

			// Failures is written even when both checks pass, and then stays an empty element.
			xmlWriter.WriteStartElement("Failures");
			if (!evaluation.PassesCoreSaturation)
			{
				xmlWriter.WriteElementString("Failure", FailureTextProvider.GetCoreSaturationFailure(evaluation, profile.Criteria));
			}
			if (!evaluation.PassesEpoxyRingGap)
			{
				xmlWriter.WriteElementString("Failure", FailureTextProvider.GetEpoxyRingGapFailure(evaluation, profile.Criteria));
			}
			xmlWriter.WriteEndElement();

			xmlWriter.WriteStartElement("ZoneDetails");
			// Pairs zones by index up to the shorter list. For example, 4 evaluated zones and 3
			// rule zones give 3 ZoneDetail elements, and the fourth zone gets none.
			for (int i = 0; i < evaluation.Zones.Count && i < profile.Criteria.Zones.Count; i++)
			{
				InspectionZone rules = profile.Criteria.Zones[i];
				ZoneEvaluationResult zone = evaluation.Zones[i];
				xmlWriter.WriteStartElement("ZoneDetail");
				xmlWriter.WriteElementString("Name", zone.Name);
				foreach (string failure in FailureTextProvider.GetScratches(rules, zone))
				{
					xmlWriter.WriteElementString("Scratch", failure);
				}
				foreach (string failure in FailureTextProvider.GetDefects(rules, zone))
				{
					xmlWriter.WriteElementString("Defect", failure);
				}
				xmlWriter.WriteEndElement();
			}
			xmlWriter.WriteEndElement();
		}
	}
}
