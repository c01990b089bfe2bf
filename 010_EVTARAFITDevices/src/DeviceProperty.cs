using System;
using System.Threading;

namespace EVTARA.FIT.Devices
{
	/// <summary>
	/// A device value that can also be set: setting sends the value in a message of the property's type,
	/// and the device's echo of it updates <see cref="ReadOnlyDeviceProperty{T}.Value"/>.
	/// </summary>
	public class DeviceProperty<T> : ReadOnlyDeviceProperty<T>, IDeviceProperty<T>
	{
		public DeviceProperty(string name, object msgType, ISendInterfaceMessage msgSender, EventWaitHandle cancelWaitHandle = null)
			: base(name, msgType, msgSender, cancelWaitHandle)
		{
		}

		/// <summary>
		/// Sends the value to the device without waiting for its echo.
		/// </summary>
		public virtual void RequestSetValue(T value)
		{
			Send(value);
		}

		/// <summary>
		/// Sends the value to the device and waits for its echo.
		/// </summary>
		/// <returns>True if the echo arrived in time.</returns>
		public virtual bool SetValue(WaitTimeOut timeOut, T value)
		{
			return SendAndWait(timeOut, value);
		}
	}
}
