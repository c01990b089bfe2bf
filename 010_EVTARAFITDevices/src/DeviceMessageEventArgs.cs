using System;

namespace EVTARA.FIT.Devices
{
	/// <summary>
	/// Carries a <see cref="DeviceMessage"/> ready to be sent to, or received from, a device.
	/// </summary>
	public class DeviceMessageEventArgs : EventArgs
	{
		public DeviceMessageEventArgs(DeviceMessage message)
		{
			Message = message;
		}

		public DeviceMessage Message { get; private set; }
	}
}
