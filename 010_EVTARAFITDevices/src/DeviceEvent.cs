using System;

namespace EVTARA.FIT.Devices
{
	/// <summary>
	/// Raises <see cref="MessageReceived"/> when a message of its type arrives from the device.
	/// </summary>
	public class DeviceEvent : DeviceMember, IDeviceEvent
	{
		public DeviceEvent(object msgType)
			: base(msgType, null, null)
		{
		}

		public event Action MessageReceived;

		protected override void HandleMessage(InterfaceMessage msg)
		{
			var handler = MessageReceived;
			if (handler != null)
			{
				handler();
			}
		}
	}
}
