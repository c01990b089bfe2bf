using System;
using EVTARA.FIT.DotNetCommons;
using EVTARA.FIT.DotNetCommons.Threading;

namespace EVTARA.FIT.Communication.Adapters
{
	/// <summary>
	/// Same as <see cref="StreamAdapter{TOuter,TInner}"/>, except optionally queues sent and received messages.
	/// </summary>
	public class QueuedStreamAdapter<TMessage> : StreamAdapter<TMessage, TMessage>
	{
		#region Fields

		private ThreadProcQueue<TMessage> _sendQueue;
		private ThreadProcQueue<TMessage> _receivedQueue;

		#endregion

		#region Public Events

		/// <summary>
		/// Occurs when an exception is thrown on the queue processing thread.
		/// </summary>
		public event EventHandler<ExceptionEventArgs> SendQueueException
		{
			add { _sendQueue.ExceptionThrown += value; }
			remove { _sendQueue.ExceptionThrown -= value; }
		}
		
		/// <summary>
		/// Occurs when an exception is thrown on the queue processing thread.
		/// </summary>
		public event EventHandler<ExceptionEventArgs> ReceiveQueueException
		{
			add { _receivedQueue.ExceptionThrown += value; }
			remove { _receivedQueue.ExceptionThrown -= value; }
		}

		#endregion

		/// <summary>
		/// Initializes a new <see cref="QueuedStreamAdapter{TMessage}"/>.
		/// </summary>
		/// <param name="innerStream">The stream to adapt.</param>
		public QueuedStreamAdapter(IMessageStream<TMessage> innerStream)
			: this()
		{
			AdaptProtected(innerStream);
		}

		/// <summary>
		/// Initializes a new <see cref="QueuedStreamAdapter{TMessage}"/>.
		/// </summary>
		public QueuedStreamAdapter()
		{
			_sendQueue = new ThreadProcQueue<TMessage>(SendProc);
			_receivedQueue = new ThreadProcQueue<TMessage>(ReceiveProc);

			QueueSentMessages = true;
			QueueReceivedMessages = true;
		}

		private void SendProc(TMessage msg)
		{
			if (InnerStream != null)
				InnerStream.Send(msg);
		}

		private void ReceiveProc(TMessage msg)
		{
			RaiseOuterMessageReceived(msg);
		}

		/// <summary>
		/// Handles <see cref="StreamAdapter{TOuter,TInner}.InnerStream"/>.<see cref="StreamAdapter{TOuter,TInner}.MessageReceived"/>.
		/// </summary>
		protected override void OnInnerMessageReceived(TMessage msg)
		{
			if (QueueReceivedMessages)
			{
				if (!_receivedQueue.Started)
					_receivedQueue.Start();
				_receivedQueue.Enqueue(msg);
			}
			else
			{
				RaiseOuterMessageReceived(msg);
			}
		}

		/// <summary>
		/// Sends the specified message.
		/// </summary>
		/// <param name="msg">The message to send.</param>
		/// <exception cref="System.InvalidOperationException">There is no inner stream to send to.</exception>
		public override void Send(TMessage msg)
		{
			if (InnerStream == null)
				throw new InvalidOperationException("Cannot send message because InnerStream is null");

			if (QueueSentMessages)
			{
				if (!_sendQueue.Started)
					_sendQueue.Start();
				_sendQueue.Enqueue(msg);
			}
			else
			{
				InnerStream.Send(msg);
			}
		}

		/// <summary>
		/// Gets or sets the flag indicating whether sent messages are queued.
		/// </summary>
		public bool QueueSentMessages { get; set; }

		/// <summary>
		/// Gets or sets the flag indicating whether received messages are queued.
		/// </summary>
		public bool QueueReceivedMessages { get; set; }

		/// <summary>
		/// Blocks until the send queue is empty.
		/// </summary>
		/// <param name="timeout">Timeout value in milliseconds, or -1 to wait indefinitely.</param>
		/// <returns>True if the queue is empty, false if the wait timed out.</returns>
		public bool WaitForSendQueueEmpty(int timeout)
		{
			return _sendQueue.WaitForQueueEmpty(timeout);
		}

		/// <summary>
		/// Blocks until the receive queue is empty.
		/// </summary>
		/// <param name="timeout">Timeout value in milliseconds, or -1 to wait indefinitely.</param>
		/// <returns>True if the queue is empty, false if the wait timed out.</returns>
		public bool WaitForReceiveQueueEmpty(int timeout)
		{
			return _receivedQueue.WaitForQueueEmpty(timeout);
		}

		/// <summary>
		/// Releases all resources and terminates the send and receive queues.
		/// </summary>
		protected override void OnDispose()
		{
			base.OnDispose();

			_sendQueue.Terminate();
			_receivedQueue.Terminate();
		}
	}
}
