namespace EVTARA.FIT.Communication
{
	/// <summary>
	/// Defines behavior for sending device commands.
	/// </summary>
	public interface ISendMessage<TMessage>
	{
		void Send(TMessage msg);
	}
}
