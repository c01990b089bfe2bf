namespace EVTARA.FIT.FiberChek.Automation.Inspection
{
	/// <summary>
	/// Interface definition for histogram results
	/// </summary>
	public interface IHistogram
	{
		uint[] Bins { get; }
		uint BinMax { get; }
		byte Max { get; }
		float Mean { get; }
		float Median { get; }
		byte Min { get; }
		byte Mode { get; }
		float Stdev { get; }
		uint Sum { get; }
	}
}
