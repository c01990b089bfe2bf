/*
 * Builds the JSON metadata string for a group inspection report. Common metadata, stamped with the
 * current local time, is written into a PropertyMap, then the overall result and its details are
 * added, and the map is serialized.
 */
using System;
using EVTARA.FIT.FiberChek.AppService.Aggregates;
using EVTARA.FIT.FiberChek.Database;
using EVTARA.FIT.FiberChek.Inspection;
using EVTARA.FIT.FiberChek.Application.StrataSync;
using EVTARA.FIT.SST;

namespace EVTARA.FIT.FiberChek.Application.Workflow
{
	class JobWorkflow
	{
		internal static string CreateGroupJsonString(IUserInfo groupUserInfo,
			OverallResult overallResult,
			StrataSyncDevice device)
		{
			// Location is fixed to three "NA" parts and the application version is left empty for
			// every report.
			var locationInfo = "NA,NA,NA";
			var applicationVersion = "";

			var propertyMap = new PropertyMap();
			AppUtils.WriteCommonMetadata("TESTDATA.Inspection Report", groupUserInfo, DateTime.Now,
				locationInfo, applicationVersion, device, propertyMap);
			propertyMap.SetString("OverallResult", overallResult.Result());
			propertyMap.SetString("ResultDetails", overallResult.DetailedResult());

			return SSTUtils.ToJSONString(propertyMap, false);
		}

	}
}
