/*
 * Pairs outgoing messages with incoming replies: each caller adds a wait entry with a match
 * predicate to a shared queue, optionally sends, then blocks on a ManualResetEvent until a
 * received message matches or the timeout passes. The receiver's MessageReceived event drives
 * OnMessageReceived, which walks the queue in registration order under one lock, hands the message
 * to matching entries, signals them and removes them. Detach unhooks the event and wakes every
 * pending waiter, while Dispose detaches and then disposes the sender and receiver.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using System.Threading;
using EVTARA.FIT.Logging;

namespace EVTARA.FIT.Communication
{
	public class MessageSynchronizer<TMessage> : IMessageSynchronizer<TMessage>, ISendMessage<TMessage>, IDetachable, IDisposable
	{
		private static ILogger Logger = LoggingService.GetLogger(typeof(MessageSynchronizer<TMessage>));

		#region WaitEntry

		/// <summary>
		/// Serves as both the queued waiter record and the result handed back to the caller, so
		/// Message and TimedOut are filled in on the same object the caller receives.
		/// </summary>
		protected class WaitEntry : IReceivedMessage<TMessage>
		{
			public WaitEntry(EventWaitHandle waitEvent, Func<TMessage, bool> matchFunc, bool exclusiveMatch)
			{
				WaitEvent = waitEvent;
				MatchFunc = matchFunc;
				ExclusiveMatch = exclusiveMatch;
			}

			public EventWaitHandle WaitEvent { get; private set; }

			public Func<TMessage, bool> MatchFunc { get; private set; }

			public bool ExclusiveMatch { get; private set; }

			#region Implementation of IReceivedMessage

			public TMessage Message { get; set; }

			public bool TimedOut { get; set; }

			#endregion
		}

		#endregion

		/// <summary>
		/// Guards _queue across caller threads, receive callbacks, thread-pool removals and Detach.
		/// </summary>
		private object _lock;
		private LinkedList<WaitEntry> _queue;
		private ISendMessage<TMessage> _sender;
		private IReceiveMessage<TMessage> _receiver;

		public MessageSynchronizer(ISendMessage<TMessage> sender, IReceiveMessage<TMessage> receiver)
		{
			_lock = new object();
			_queue = new LinkedList<WaitEntry>();
			_sender = sender;
			_receiver = receiver;

			_receiver.MessageReceived += stream_MessageReceived;
		}

		public MessageSynchronizer(IMessageStream<TMessage> stream)
			: this(stream, stream)
		{
		}

		void ISendMessage<TMessage>.Send(TMessage msg)
		{
			_sender.Send(msg);
		}

		#region IMessageSynchronizer<TMessage> Members

		public IReceivedMessage<TMessage> SendAndReceive(TMessage msg, Func<TMessage, bool> matchFunc, bool exclusiveMatch = false, int timeout = -1)
		{
			return DoSendAndWait(msg, matchFunc, exclusiveMatch, timeout, send: true, custom: null);
		}

		public IReceivedMessage<TMessage> SendAndReceive(TMessage msg, Func<TMessage, bool> matchFunc, int timeout)
		{
			return DoSendAndWait(msg, matchFunc, false, timeout, send: true, custom: null);
		}

		public IReceivedMessage<TMessage> Receive(Func<TMessage, bool> matchFunc, bool exclusiveMatch = false, int timeout = -1)
		{
			return DoSendAndWait(default(TMessage), matchFunc, exclusiveMatch, timeout, send: false, custom: null);
		}

		public IReceivedMessage<TMessage> Receive(Func<TMessage, bool> matchFunc, int timeout)
		{
			return DoSendAndWait(default(TMessage), matchFunc, false, timeout, send: false, custom: null);
		}

		public IReceivedMessage<TMessage> ReceiveNext(int timeout = -1)
		{
			return DoSendAndWait(default(TMessage), null, false, timeout, false, null);
		}

		#endregion

		protected IReceivedMessage<TMessage> DoSendAndWait(TMessage msg, Func<TMessage, bool> matchFunc, bool exclusiveMatch, int timeout, bool send, object custom)
		{
			// Only -1 is accepted as a negative value, matching the infinite wait of
			// WaitHandle.WaitOne.
			if (timeout < 0 && timeout != -1)
			{
				throw new ArgumentOutOfRangeException("timeout", "Timeout must either be greater than or equal to 0, or exactly -1 (to specify infinite time out).");
			}

			var waitEv = new ManualResetEvent(false);
			var waitEntry = NewWaitEntry(waitEv, matchFunc, exclusiveMatch, custom);
			// The entry is queued before sending, so a reply that arrives while Send is still
			// running finds a waiter.
			var queueNode = Enqueue(waitEntry);

			if (send)
			{
				_sender.Send(msg);
			}

			var ret = waitEv.WaitOne(timeout);
			if (!ret)
			{
				// Removal runs later on the thread pool, so a message can still match this entry
				// in between; the entry then has Message set while TimedOut stays true.
				Remove(queueNode);
			}

			// Waiters woken by Detach get TimedOut false and Message left at its default.
			waitEntry.TimedOut = !ret;

			return waitEntry;
		}

		private LinkedListNode<WaitEntry> Enqueue(WaitEntry entry)
		{
			lock (_lock)
			{
				return _queue.AddLast(entry);
			}
		}

		private void Remove(LinkedListNode<WaitEntry> node)
		{
			ThreadPool.QueueUserWorkItem(o =>
			{
				lock (_lock)
				{
					try
					{
						// LinkedList.Remove throws if the node was already taken out by a match or
						// by Detach; the catch absorbs that.
						_queue.Remove(node);
					}
					catch { }
				}
			});
		}

		private void stream_MessageReceived(object sender, TMessage e)
		{
			OnMessageReceived(e);
		}

		private void OnMessageReceived(TMessage msg)
		{
			lock (_lock)
			{
				var n = _queue.First;
				var exclusiveMatch = false;
				// One message can satisfy several waiters, but at most one exclusive waiter. With
				// the queue [A exclusive, B plain, C exclusive] all matching, A and B receive it
				// and C stays queued.
				while (n != null)
				{
					var next = n.Next; //Reference to the next node. Note that items may be removed from the queue in the loop

					var entry = n.Value;

					if (!(entry.ExclusiveMatch && exclusiveMatch))
					{
						if (IsMatch(msg, entry))
						{
							if (entry.ExclusiveMatch)
							{
								exclusiveMatch = true;
							}

							entry.Message = msg;
							entry.WaitEvent.Set();
							_queue.Remove(n);
						}
					}
					n = next;
				}
			}
		}

		protected virtual bool IsMatch(TMessage msg, WaitEntry entry)
		{
			// A null predicate matches any message, which is how ReceiveNext takes the next
			// arrival.
			if (entry.MatchFunc == null)
				return true;
			return entry.MatchFunc(msg);
		}
		
		/// <summary>
		/// The custom argument is ignored here and is passed only so that overrides can build
		/// derived entries.
		/// </summary>
		protected virtual WaitEntry NewWaitEntry(EventWaitHandle waitEvent, Func<TMessage, bool> matchFunc, bool exclusiveMatch, object custom)
		{
			return new WaitEntry(waitEvent, matchFunc, exclusiveMatch);
		}

		#region IDetachable

		public void Detach(bool recursive = true)
		{
			if (_receiver != null)
			{
				_receiver.MessageReceived -= stream_MessageReceived;
			}

			if (recursive)
			{
				var d = _sender as IDetachable;
				if (d != null)
				{
					d.Detach();
				}

				// Prevents a second Detach of the same object when both roles came from one
				// stream.
				if (_sender != _receiver)
				{
					d = _receiver as IDetachable;
					if (d != null)
					{
						d.Detach();
					}
				}
			}

			_receiver = null;
			_sender = null;

			lock (_lock)
			{
				foreach (var entry in _queue)
				{
					entry.WaitEvent.Set();
				}
				_queue.Clear();
			}
		}

		#endregion

		#region IDisposable

		public void Dispose()
		{
			// The references are captured before Detach sets both fields to null.
			var disposableSender = _sender as IDisposable;
			IDisposable disposableReceiver = null;
			if (_sender != _receiver)
			{
				disposableReceiver = _receiver as IDisposable;
			}

			Detach();

			if (disposableSender != null)
			{
				disposableSender.Dispose();
			}

			if (disposableReceiver != null)
			{
				disposableReceiver.Dispose();
			}
		}

		#endregion
	}
}
