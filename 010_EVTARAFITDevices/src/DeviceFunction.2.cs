using System;
using System.Threading;

namespace EVTARA.FIT.Devices
{
	/// <summary>
	/// A device function with a parameter: executing it sends the parameter in a message of its type, and the
	/// device's reply of the same type carries the returned value.
	/// </summary>
	public class DeviceFunction<TReturn, TParam> : DeviceMember, IDeviceFunction<TReturn, TParam>
	{
		public DeviceFunction(object msgType, ISendInterfaceMessage msgSender, EventWaitHandle cancelWaitHandle = null)
			: base(msgType, msgSender, cancelWaitHandle)
		{
		}

		/// <summary>
		/// Gets the value of the last reply.
		/// </summary>
		public TReturn LastReturnedValue { get; private set; }

		public Type ReturnType
		{
			get { return typeof(TReturn); }
		}

		public Type[] ParameterTypes
		{
			get { return new Type[] { typeof(TParam) }; }
		}

		/// <summary>
		/// Sends the function's message with the parameter without waiting for the reply.
		/// </summary>
		public void Execute(TParam param)
		{
			Send(param);
		}

		/// <summary>
		/// Sends the function's message with the parameter and waits for the reply.
		/// </summary>
		/// <returns>True if the reply arrived in time.</returns>
		public bool ExecuteAndWait(WaitTimeOut timeOut, out TReturn returnValue, TParam param)
		{
			bool result = SendAndWait(timeOut, param);
			returnValue = LastReturnedValue;
			return result;
		}

		protected override void HandleMessage(InterfaceMessage msg)
		{
			LastReturnedValue = DataOf<TReturn>(msg);
		}
	}
}
