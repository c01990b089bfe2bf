using System;

namespace EVTARA.FIT.Devices
{
	/// <summary>
	/// Raises <see cref="MessageReceived"/> with the data of each message of its type arriving from the device.
	/// </summary>
	public class DeviceEvent<T> : DeviceMember, IDeviceEvent<T>
	{
		public DeviceEvent(object msgType)
			: base(msgType, null, null)
		{
		}

		public event Action<T> MessageReceived;

		protected override void HandleMessage(InterfaceMessage msg)
		{
			var handler = MessageReceived;
			if (handler != null)
			{
				handler(DataOf<T>(msg));
			}
		}
	}
}
