/*
 * Declares helpers that send a message and block until a received message passes a match test. The
 * result carries either that message or a timed-out flag.
 */
using System;

namespace EVTARA.FIT.Communication
{
	public interface IMessageSynchronizer<TMessage> : ISendMessage<TMessage>
	{
		IReceivedMessage<TMessage> SendAndReceive(TMessage msg, Func<TMessage, bool> matchFunc, bool exclusiveMatch = false, int timeout = -1);

		IReceivedMessage<TMessage> Receive(Func<TMessage, bool> matchFunc, bool exclusiveMatch = false, int timeout = -1);

		IReceivedMessage<TMessage> ReceiveNext(int timeout = -1);
	}

	/// <summary>
	/// This variant constrains messages to header/payload pairs, so replies can be matched by a
	/// header value or a header predicate instead of the whole message.
	/// </summary>
	public interface IMessageSynchronizer<TMessage, THeader, TPayload> : IMessageSynchronizer<TMessage>, ISendMessage<TMessage>
		where TMessage : IMessage<THeader, TPayload>
	{
		IReceivedMessage<TMessage> SendAndReceive(TMessage msg, Func<THeader, bool> headerMatchFunc, bool exclusiveMatch = false, int timeout = -1);

		IReceivedMessage<TMessage> SendAndReceive(TMessage msg, bool exclusiveMatch = false, int timeout = -1);

		IReceivedMessage<TMessage> Receive(THeader headerToMatch, bool exclusiveMatch = false, int timeout = -1);
	}
}
