/*
 * Pairs a header with a payload, both read-only to outside callers. The header-only constructor
 * leaves Payload at its default value.
 */
namespace EVTARA.FIT.Communication
{
	public class Message<THeader, TPayload> : IMessage<THeader, TPayload>
	{
		public Message(THeader header, TPayload payload)
		{
			Header = header;
			Payload = payload;
		}

		public Message(THeader header)
		{
			Header = header;
		}

		#region Implementation of IMessage<out THeader,out TPayload>

		public THeader Header { get; protected set; }

		public TPayload Payload { get; protected set; }

		#endregion
	}
}
