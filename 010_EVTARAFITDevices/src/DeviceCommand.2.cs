using System;
using System.Threading;

namespace EVTARA.FIT.Devices
{
	/// <summary>
	/// A device command with a parameter: executing it sends the parameter in a message of its type; no reply is waited for.
	/// </summary>
	public class DeviceCommand<T> : DeviceMember, IDeviceCommand<T>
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
			get { return new Type[] { typeof(T) }; }
		}

		public void Execute(T param)
		{
			Send(param);
		}
	}
}
