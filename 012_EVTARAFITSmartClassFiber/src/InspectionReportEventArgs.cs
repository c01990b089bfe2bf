/*
 * Event data carrying one report string, set once in the constructor.
 */
namespace EVTARA.FIT.SmartClassFiber
{
	using System;

	public class InspectionReportEventArgs : EventArgs
	{
		public InspectionReportEventArgs(string report)
		{
			this.Report = report;
		}

		public string Report { get; private set; }
	}
}
