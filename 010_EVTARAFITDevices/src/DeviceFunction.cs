using System;
using System.Threading;

namespace EVTARA.FIT.Devices
{
	/// <summary>
	/// A device function without a parameter: executing it sends a message of its type, and the device's
	/// reply of the same type carries the returned value.
	/// </summary>
	public class DeviceFunction<T> : DeviceMember, IDeviceFunction<T>
	{
		public DeviceFunction(object msgType, ISendInterfaceMessage msgSender, EventWaitHandle cancelWaitHandle = null)
			: base(msgType, msgSender, cancelWaitHandle)
		{
		}

		/// <summary>
		/// Gets the value of the last reply.
		/// </summary>
		public T LastReturnedValue { get; private set; }

		public Type ReturnType
		{
			get { return typeof(T); }
		}

		public Type[] ParameterTypes
		{
			get { return Type.EmptyTypes; }
		}

		/// <summary>
		/// Sends the function's message without waiting for the reply.
		/// </summary>
		public void Execute()
		{
			Send(null);
		}

		/// <summary>
		/// Sends the function's message and waits for the reply.
		/// </summary>
		/// <returns>True if the reply arrived in time.</returns>
		public bool ExecuteAndWait(WaitTimeOut timeOut, out T returnValue)
		{
			bool result = SendAndWait(timeOut, null);
			returnValue = LastReturnedValue;
			return result;
		}

		protected override void HandleMessage(InterfaceMessage msg)
		{
			LastReturnedValue = DataOf<T>(msg);
		}
	}
}
