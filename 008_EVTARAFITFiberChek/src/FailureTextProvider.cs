/*
 * Turns the pass flags of an inspection result into formatted failure messages, one per failed
 * check, filled in with the configured limits. Every method is static and only reads the result
 * and the criteria or zone rules. Each returns an empty string or an empty list when its checks
 * pass. Message keys combine a category prefix, a bracketed marker for the optional minimum-size
 * qualifiers that are set, and a unit letter for area sums, and are then passed through Localize
 * and FormatAux.
 */
using System.Collections.Generic;
using System.Linq;
using EVTARA.FIT.DotNetCommons;
using EVTARA.FIT.DotNetCommons.Collections;
using EVTARA.FIT.FiberChek.Evaluation;
using EVTARA.FIT.FiberChek.Profiles;
using EVTARA.FIT.Logging;

namespace EVTARA.FIT.FiberChek
{
	public static class FailureTextProvider
	{
		/// <summary>
		/// Returns empty when core saturation passes; otherwise the message carries the maximum
		/// percentage at one decimal, e.g. 12 becomes "12.0".
		/// </summary>
		public static string GetCoreSaturationFailure ( EvaluationResult result, InspectionCriteria criteria )
		{
			string failure = string.Empty;
			if ( !result.PassesCoreSaturation ) {
				failure = "FAIL:CoreSat".Localize ().FormatAux ( criteria.MaxCoreSaturationPercent.ToString ( "f1" ) );
			}

			return failure;
		}

		
		
		public static string GetEpoxyRingGapFailure ( EvaluationResult result, InspectionCriteria criteria )
		{
			string failure = string.Empty;
			if ( !(result).PassesEpoxyRingGap ) {
				failure = "FAIL:Epoxy".Localize ().FormatAux ( criteria.MaxEpoxyRingGap.ToString ( "f1" ) );
			}

			return failure;
		}

		
		public static IList<string> GetScratches ( InspectionZone rules, ZoneEvaluationResult result )
		{
			var failedConditions = new List<string> ();

			if ( !result.PassesMaxScratchWidth ) {
				failedConditions.Add ( "S-W".Localize ().FormatAux ( rules.MaximumScratchWidth.ToString ( "f1" ) ) );
			}

			if ( !result.PassesMaxNumScratches ) {
				// A positive minimum scratch width selects the [W] key, which takes that width as
				// a second argument after the allowed count; zero or less selects the key with the
				// count alone.
				if ( rules.MinimumScratchWidth > 0 ) {
					failedConditions.Add ( "S-N[W]".Localize ().FormatAux ( rules.MaximumNumScratches, rules.MinimumScratchWidth.ToString ( "f1" ) ) );
				} else {
					failedConditions.Add ( "S-N".Localize ().FormatAux ( rules.MaximumNumScratches ) );
				}
			}
			
			return failedConditions;
		}

		
		public static IList<string> GetDefects ( InspectionZone rules, ZoneEvaluationResult result )
		{
			IList<string> failedConditions = new List<string> ();

			if ( !result.PassesMaxDefectDiam ) {
				failedConditions.Add ( "D-D".Localize ().FormatAux ( rules.MaximumDefectDiameter ) );
			}

			// "[_]" means no minimum diameter qualifier and becomes "[D]" when one is set; the
			// same marker goes on both the count and area-sum keys, so their argument lists line
			// up with the key.
			var formatString = "[_]";
			var extraParams = new List<string> ();

			if ( rules.MinimumDefectDiameter > 0 ) {
				formatString = "[D]";
				extraParams.Add ( rules.MinimumDefectDiameter.ToString ( "f1" ) );
			}

			// Typing the list as IEnumerable<string> makes the Insert and Add calls below bind to
			// the collection extension methods, whose results can feed ToArray, instead of
			// List<string>'s void-returning members.
			var extraParametersEnum = extraParams as IEnumerable<string>;

			if ( !result.PassesMaxNumDefects ) {
				// The count is inserted at position 0, ahead of any qualifier, e.g. count 5 with
				// minimum 2.0 gives key "D-N[D]" and arguments {"5", "2.0"}.
				failedConditions.Add ( ("D-N" + formatString).Localize ().FormatAux ( extraParametersEnum.Insert ( rules.MaximumNumDefectParticles.ToString (), 0 ).ToArray () ) );
			}

			if ( !result.PassesMaxDefectAreaSum ) {
				string unitType = null;
				double value = 0;

				// Data-unit limits are shown as they are with key suffix A; otherwise the sum
				// becomes a percentage of the zone area with suffix P, e.g. a sum of 50 in a zone
				// of area 1000 gives "5.0".
				if ( rules.MaxDefectAreaSumUnitType == UnitType.Dataunit ) {
					unitType = "A";
					value = rules.MaximumDefectAreaSum;
				} else {
					unitType = "P";
					value = rules.MaximumDefectAreaSum * 100 / rules.GetZoneArea ();
				}

				// Here the qualifier values come first and the area value is added last.
				failedConditions.Add ( ("D-AS" + formatString + unitType).Localize ().FormatAux ( extraParametersEnum.Add ( value.ToString ( "f1" ) ).ToArray () ) );
			}
			
			return failedConditions;
		}

		
		public static IList<string> GetContamination ( InspectionZone rules, ZoneEvaluationResult result )
		{
			IList<string> failedConditions = new List<string> ();

			if ( !result.PassesMaxDirtDiam ) {
				failedConditions.Add ( "C-D".Localize ().FormatAux ( rules.MaximumDirtDiameter.ToString ( "f1" ) ) );
			}

			if ( !result.PassesMaxDirtArea ) {
				failedConditions.Add ( "C-A".Localize ().FormatAux ( rules.MaximumDirtArea.ToString ( "f1" ) ) );
			}
			
			// Slot 1 marks a minimum diameter and slot 2 a minimum area; e.g. only a minimum area
			// of 3.0 gives "[_A]", so the count key is "C-N[_A]" with arguments count then "3.0".
			var builder = new System.Text.StringBuilder ( "[__]" );
			var extraParams = new List<string> ();

			if ( rules.MinimumDirtDiameter > 0 ) {
				builder [1] = 'D';
				extraParams.Add ( rules.MinimumDirtDiameter.ToString ( "f1" ) );
			}

			if ( rules.MinimumDirtArea > 0 ) {
				builder [2] = 'A';
				extraParams.Add ( rules.MinimumDirtArea.ToString ( "f1" ) );
			}

			var formatString = builder.ToString ();
			var extraParametersEnum = extraParams as IEnumerable<string>;
			
			if ( !result.PassesMaxNumDirtParticles ) {
				failedConditions.Add ( ("C-N" + formatString).Localize ().FormatAux ( extraParametersEnum.Insert ( rules.MaximumNumDirtParticles.ToString (), 0 ).ToArray () ) );
			}

			if ( !result.PassesMaxDirtDiamSum ) {
				failedConditions.Add ( ("C-DS" + formatString).Localize ().FormatAux ( extraParametersEnum.Add ( rules.MaximumDirtDiameterSum.ToString ( "f1" ) ).ToArray () ) );
			}

			if ( !result.PassesMaxDirtAreaSum ) {
				string unitType = null;
				double value = 0;

				if ( rules.MaxDirtAreaSumUnitType == UnitType.Dataunit ) {
					unitType = "A";
					value = rules.MaximumDirtAreaSum;
				} else {
					unitType = "P";
					value = rules.MaximumDirtAreaSum * 100 / rules.GetZoneArea ();
				}

				failedConditions.Add ( ("C-AS" + formatString + unitType).Localize ().FormatAux ( extraParametersEnum.Add ( value.ToString ( "f1" ) ).ToArray () ) );
			}
			
			return failedConditions;
		}

		
		
		public static IList<string> GetPitsAndChips ( InspectionZone rules, ZoneEvaluationResult result )
		{
			IList<string> failedConditions = new List<string> ();

			if ( !result.PassesMaxChipDiam ) {
				failedConditions.Add ( "PC-D".Localize ().FormatAux ( rules.MaximumChipDiameter.ToString ( "f1" ) ) );
			}

			if ( !result.PassesMaxChipArea ) {
				failedConditions.Add ( "PC-A".Localize ().FormatAux ( rules.MaximumChipArea.ToString ( "f1" ) ) );
			}

			if ( !result.PassesMaxChipRadExt ) {
				failedConditions.Add ( "PC-R".Localize ().FormatAux ( rules.MaximumChipRadialExtent.ToString ( "f1" ) ) );
			}
			
			// Three slots for minimum diameter, area and radial extent, filled in that order, and
			// the qualifier values are added to the arguments in the same order; e.g. diameter and
			// radial extent set give "[D_R]".
			var builder = new System.Text.StringBuilder ( "[___]" );
			var extraParams = new List<string> ();

			if ( rules.MinimumChipDiameter > 0 ) {
				builder [1] = 'D';
				extraParams.Add ( rules.MinimumChipDiameter.ToString ( "f1" ) );
			}

			if ( rules.MinimumChipArea > 0 ) {
				builder [2] = 'A';
				extraParams.Add ( rules.MinimumChipArea.ToString ( "f1" ) );
			}
			
			if ( rules.MinimumChipRadialExtent > 0 ) {
				builder [3] = 'R';
				extraParams.Add ( rules.MinimumChipRadialExtent.ToString ( "f1" ) );
			}

			var formatString = builder.ToString ();
			var extraParametersEnum = extraParams as IEnumerable<string>;
			
			if ( !result.PassesMaxNumChipParticles ) {
				failedConditions.Add ( ("PC-N" + formatString).Localize ().FormatAux ( extraParametersEnum.Insert ( rules.MaximumNumChipParticles.ToString (), 0 ).ToArray () ) );
			}

			if ( !result.PassesMaxChipDiamSum ) {
				failedConditions.Add ( ("PC-DS" + formatString).Localize ().FormatAux ( extraParametersEnum.Add ( rules.MaximumChipDiameterSum.ToString ( "f1" ) ).ToArray () ) );
			}

			if ( !result.PassesMaxChipAreaSum ) {
				string unitType = null;
				double value = 0;

				if ( rules.MaxChipAreaSumUnitType == UnitType.Dataunit ) {
					unitType = "A";
					value = rules.MaximumChipAreaSum;
				} else {
					unitType = "P";
					value = rules.MaximumChipAreaSum * 100 / rules.GetZoneArea ();
				}

				failedConditions.Add ( ("PC-AS" + formatString + unitType).Localize ().FormatAux ( extraParametersEnum.Add ( value.ToString ( "f1" ) ).ToArray () ) );
			}

			// Radial extent sum follows the same marker and trailing-limit order as the diameter
			// sum.
			if ( !result.PassesMaxChipRadExtSum ) {
				failedConditions.Add ( ("PC-RS" + formatString).Localize ().FormatAux ( extraParametersEnum.Add ( rules.MaximumChipRadialExtentSum.ToString ( "f1" ) ).ToArray () ) );
			}
			
			return failedConditions;
		}
	}
}
