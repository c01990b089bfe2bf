using System;
using System.Threading;

namespace EVTARA.FIT.Devices
{
	[Obsolete("Use IMessage<object, byte[]> in EVTARA.FIT.Communication.")]
	public class DeviceMessage
	{
		/// <summary>
		/// Gets the device output message type code.
		/// </summary>
		public object TypeCode { get; protected set; }

		/// <summary>
		/// Gets the device output message data bytes.
		/// </summary>
		public byte[] Data { get; protected set; }

		/// <summary>
		/// If non-null, this object will be signaled by the concrete implementation
		/// when the message has been handled.
		/// </summary>
		public EventWaitHandle WaitHandle { get; set; }

		/// <summary>
		/// Initializes a new instance of the <see cref="EVTARA.FIT.Devices.DeviceMessage"/> class.
		/// </summary>
		public DeviceMessage()
		{
			TypeCode = 0x00;
			Data = new byte[0];
		}
		
		/// <summary>
		/// Initializes a new instance of the <see cref="EVTARA.FIT.Devices.DeviceMessage"/> class.
		/// </summary>
		public DeviceMessage(byte outputTypeCode)
			: this(outputTypeCode, new byte[] { outputTypeCode })
		{
		}
		
		/// <summary>
		/// Initializes a new instance of the <see cref="EVTARA.FIT.Devices.DeviceMessage"/> class.
		/// </summary>
		public DeviceMessage(object typeCode, byte[] data)
		{
			TypeCode = typeCode;
			Data = data;
		}
	}
}
