using System.Collections.Generic;

namespace EVTARA.FIT.FiberChek.Inspection
{
	/// <summary>
	/// Overall and per zone pass/fail of an inspection.
	/// </summary>
	public class InspectionResultSummary
	{
		public InspectionResultSummary()
		{
			OveralPassFail = TestResult.Undefined;
			InternalZones = new List<Zone>();
		}

		public TestResult OveralPassFail { get; set; }

		public IList<Zone> InternalZones { get; private set; }

		/// <summary>
		/// Pass/fail of one zone.
		/// </summary>
		public class Zone
		{
			public string Name { get; set; }

			public TestResult PassFail { get; set; }
		}
	}
}
