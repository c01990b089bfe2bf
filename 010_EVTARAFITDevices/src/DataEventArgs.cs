using System;

namespace EVTARA.FIT.Devices
{
	/// <summary>
	/// Carries the bytes read from a device input stream.
	/// </summary>
	public class DataEventArgs : EventArgs
	{
		public DataEventArgs(byte[] data)
		{
			Data = data;
		}

		public byte[] Data { get; private set; }
	}
}
