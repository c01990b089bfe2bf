/*
 * Adds header-based matching to the generic message synchronizer. Callers can send a message and
 * wait for a reply whose header equals the sent one, wait for a given header without sending, or
 * pass their own header predicate. A header request reaches the base as the custom object and
 * becomes a WaitEntryEx in NewWaitEntry. IsMatch then compares it with the configured comparer;
 * all other requests use the base entry and matching.
 */
using System;
using System.Collections.Generic;

namespace EVTARA.FIT.Communication
{
	public class MessageSynchronizer<TMessage, THeader, TPayload> : MessageSynchronizer<TMessage>, IMessageSynchronizer<TMessage, THeader, TPayload>
		where TMessage : IMessage<THeader, TPayload>
	{
		/// <summary>
		/// A wait entry that carries a header to compare against; its match function is null.
		/// </summary>
		private class WaitEntryEx : WaitEntry
		{
			public WaitEntryEx(System.Threading.EventWaitHandle waitEvent, Func<TMessage, bool> matchFunc, bool exclusiveMatch)
				: base(waitEvent, matchFunc, exclusiveMatch)
			{ }

			public WaitEntryEx(System.Threading.EventWaitHandle waitEvent, THeader header, bool exclusiveMatch)
				: base(waitEvent, null, exclusiveMatch)
			{
				HeaderToMatch = header;
			}

			public THeader HeaderToMatch { get; private set; }
		}
		
		/// <summary>
		/// The comparer used for header equality. The sender/receiver constructor without one uses
		/// EqualityComparer&lt;THeader&gt;.Default.
		/// </summary>
		private IEqualityComparer<THeader> _headerEqComp;

		public MessageSynchronizer(ISendMessage<TMessage> sender, IReceiveMessage<TMessage> receiver, IEqualityComparer<THeader> headerEqComp)
			: base(sender, receiver)
		{
			_headerEqComp = headerEqComp;
		}

		public MessageSynchronizer(IMessageStream<TMessage> stream, IEqualityComparer<THeader> headerEqComp)
			: base(stream)
		{
			_headerEqComp = headerEqComp;
		}

		public MessageSynchronizer(ISendMessage<TMessage> sender, IReceiveMessage<TMessage> receiver)
			: this(sender, receiver, EqualityComparer<THeader>.Default)
		{ }


		#region IMessageSynchronizer<TMessage,THeader,TPayload> Members

		public IReceivedMessage<TMessage> SendAndReceive(TMessage msg, Func<THeader, bool> headerMatchFunc, bool exclusiveMatch = false, int timeout = -1)
		{
			Func<TMessage, bool> mfunc = null;
			if (headerMatchFunc != null)
			{
				// Wraps the header predicate so the base can apply it to whole messages. A null
				// predicate is passed on as null.
				mfunc = new Func<TMessage, bool>(m => headerMatchFunc(m.Header));
			}
			return DoSendAndWait(msg, mfunc, exclusiveMatch, timeout, send: true, custom: null);
		}

		public IReceivedMessage<TMessage> SendAndReceive(TMessage msg, bool exclusiveMatch = false, int timeout = -1)
		{
			// Passing the sent header as custom makes the wait match replies with an equal header.
			// For example, a request with header 7 is answered by the first received message whose
			// header compares equal to 7.
			return DoSendAndWait(msg, null, exclusiveMatch, timeout, send: true, custom: msg.Header);
		}

		public IReceivedMessage<TMessage> Receive(THeader headerToMatch, bool exclusiveMatch = false, int timeout = -1)
		{
			// With send set to false, nothing is sent; only the wait for headerToMatch is
			// registered.
			return DoSendAndWait(default(TMessage), null, exclusiveMatch, timeout, send: false, custom: headerToMatch);
		}

		#endregion

		protected override bool IsMatch(TMessage msg, WaitEntry entry)
		{
			var entryEx = entry as WaitEntryEx;
			if (entryEx != null)
			{
				return _headerEqComp.Equals(msg.Header, entryEx.HeaderToMatch);
			}
			else
			{
				return base.IsMatch(msg, entry);
			}
		}

		protected override WaitEntry NewWaitEntry(System.Threading.EventWaitHandle waitEvent, Func<TMessage, bool> matchFunc, bool exclusiveMatch, object custom)
		{
			// A null custom, or one that is not a THeader, yields a plain entry that uses
			// matchFunc.
			if (custom != null && custom is THeader)
			{
				return new WaitEntryEx(waitEvent, (THeader)custom, exclusiveMatch);
			}
			else
			{
				return new WaitEntry(waitEvent, matchFunc, exclusiveMatch);
			}
		}
	}
}
