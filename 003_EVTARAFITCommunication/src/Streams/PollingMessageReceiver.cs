/*
 * Runs a background thread that calls the subclass's PollNext over and over and raises
 * MessageReceived for each result until the receiver is disposed. StartPolling and Dispose share a
 * lock, so a disposed receiver cannot be restarted and disposal happens once. By default any
 * exception from polling or from a handler disposes the receiver, which also ends the loop.
 */
using System;
using System.Threading;

namespace EVTARA.FIT.Communication.Streams
{
	public abstract class PollingMessageReceiver<T> : IReceiveMessage<T>, IDisposable
	{
		protected Thread _pollThread;

		private object _stateLock = new object();

		protected abstract T PollNext();

		private void PollLoop()
		{
			try
			{
				// Dispose clears IsPolling, so the loop stops after the current PollNext returns.
				while (IsPolling)
				{
					try
					{
						var msg = PollNext();
						// Handlers run on the poll thread. An exception thrown by a handler also
						// goes to OnPollException.
						RaiseMessageReceived(msg);
					}
					catch (Exception ex)
					{
						OnPollException(ex);
					}
				}
			}
			catch (ThreadAbortException)
			{ }
		}

		protected virtual void OnPollException(Exception e)
		{
			Dispose();
		}

		protected virtual void RaiseMessageReceived(T msg)
		{
			if (MessageReceived != null)
			{
				MessageReceived(this, msg);
			}
		}

		#region IReceiveMessage<T>

		public bool IsPolling { get; private set; }

		public void StartPolling()
		{
			lock (_stateLock)
			{
				if (IsDisposed)
				{
					throw new ObjectDisposedException(GetType().Name, "Cannot start polling after disposed.");
				}
				if (IsPolling)
				{
					return;
				}

				// Gives subclasses a hook before the thread starts. A second call while already
				// polling returns above and does nothing.
				PrepareForPolling();

				IsPolling = true;
				_pollThread = new Thread(PollLoop);
				// As a background thread, it does not keep the process alive.
				_pollThread.IsBackground = true;
				_pollThread.Start();
			}
		}

		#endregion

		#region IDisposable

		public bool IsDisposed { get; private set; }

		public event EventHandler Disposed;
		
		public void Dispose()
		{
			lock (_stateLock)
			{
				if (IsDisposed)
				{
					return;
				}

				IsPolling = false;
				IsDisposed = true;
				
				DisposeImpl();
			}

			// Raised outside the lock, only on the first Dispose, after DisposeImpl has finished.
			if (Disposed != null)
			{
				Disposed(this, EventArgs.Empty);
			}
		}

		#endregion

		protected virtual void PrepareForPolling()
		{ }

		protected virtual void DisposeImpl()
		{ }

		#region IReceiveMessage<T>

		public event EventHandler45<T> MessageReceived;
		
		#endregion
	}
}
