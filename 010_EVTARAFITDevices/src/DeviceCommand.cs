using System;
using System.Threading;

namespace EVTARA.FIT.Devices
{
	/// <summary>
	/// A device command without a parameter: executing it sends a message of its type; no reply is waited for.
	/// </summary>
	public class DeviceCommand : DeviceMember, IDeviceCommand
	{
		public DeviceCommand(object msgType, ISendInterfaceMessage msgSender, EventWaitHandle cancelWaitHandle = null)
			: base(msgType, msgSender, cancelWaitHandle)
		{
		}

		public Type ReturnType
		{
			get { return typeof(void); }
		}

		public Type[] ParameterTypes
		{
			get { return Type.EmptyTypes; }
		}

		public void Execute()
		{
			Send(null);
		}
	}
}
