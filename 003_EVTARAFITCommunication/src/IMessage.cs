/*
 * Describes a message that is split into a header part and a payload part.
 */
namespace EVTARA.FIT.Communication
{
	public interface IMessage<THeader, TPayload>
	{
		THeader Header { get; }
		
		TPayload Payload { get; }
	}
}
