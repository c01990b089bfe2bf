using System;

namespace EVTARA.FIT.FiberChek.Mobile
{
	/// <summary>
	/// The app's memory use, polled while running; Updated is raised after each poll.
	/// </summary>
	public interface IPerformanceMonitor
	{
		event EventHandler Updated;

		double UsedMemory { get; }

		double MaxMemory { get; }
	}
}
