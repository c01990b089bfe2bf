using System;

namespace EVTARA.FIT.Devices
{
	/// <summary>
	/// Describes a kind of interface message by the data types its message may carry.
	/// </summary>
	public class MessageType
	{
		public MessageType(params Type[] messageDataTypes)
		{
			MessageDataTypes = messageDataTypes;
		}

		public Type[] MessageDataTypes { get; private set; }
	}
}
