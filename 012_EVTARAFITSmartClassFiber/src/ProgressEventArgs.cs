namespace EVTARA.FIT.SmartClassFiber
{
	using System;

	/// <summary>
	/// Progress of a transfer from the device: the count received so far out of the target count.
	/// </summary>
	public class ProgressEventArgs : EventArgs
	{
		public ProgressEventArgs(int current, int target)
		{
			Current = current;
			Target = target;
		}

		public int Current { get; private set; }

		public int Target { get; private set; }
	}
}
