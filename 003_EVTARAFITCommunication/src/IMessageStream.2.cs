namespace EVTARA.FIT.Communication
{
	/// <summary>
	/// A connection to a remote device that sends and receives messages of type <typeparamref name="TMessage"/>.
	/// </summary>
	public interface IMessageStream<TMessage> : IMessageStream, ISendMessage<TMessage>, IReceiveMessage<TMessage>
	{
	}
}
