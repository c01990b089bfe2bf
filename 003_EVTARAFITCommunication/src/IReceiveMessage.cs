using System;

namespace EVTARA.FIT.Communication
{
	/// <summary>
	/// Defines behavior for reading messages from a remote device.
	/// </summary>
	public interface IReceiveMessage<TMessage>
	{
		event EventHandler45<TMessage> MessageReceived;
	}

	public interface IReceivedMessage<TMessage>
	{
		TMessage Message { get; }
		
		bool TimedOut { get; }
	}
}
