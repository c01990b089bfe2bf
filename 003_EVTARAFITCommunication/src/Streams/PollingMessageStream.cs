/*
 * Adds an open-and-send life cycle on top of the polling receiver. Open calls the subclass's
 * OpenImpl and, only if it succeeds, marks the stream open and starts the poll thread. Disposal
 * clears IsOpen. Properties gives callers a lazily created bag of named values.
 */
using System;
using System.Collections.Generic;

namespace EVTARA.FIT.Communication.Streams
{
	public abstract class PollingMessageStream<T> : PollingMessageReceiver<T>, IMessageStream<T>
	{
		private object _stateLock = new object();
		private IDictionary<string, object> _properties;

		public string ConnectionString { get; protected set; }

		public ConnectionType ConnectionType { get; protected set; }

		#region IMessageStream

		public bool Open()
		{
			lock (_stateLock)
			{
				// Open throws on a disposed stream, and returns true without reopening when the
				// stream is already open. A failed OpenImpl leaves IsOpen false, so Open can be
				// tried again.
				if (IsDisposed)
				{
					throw new ObjectDisposedException(GetType().Name, "Cannot open after disposed.");
				}
				if (IsOpen)
				{
					return true;
				}

				if (OpenImpl())
				{
					IsOpen = true;
					StartPolling();
					return true;
				}
				else
				{
					return false;
				}
			}
		}

		public bool IsOpen { get; private set; }

		#endregion

		#region Disposable

		protected override void DisposeImpl()
		{
			// UsbStream calls this first, so IsOpen is already false when its USB connection
			// closes.
			IsOpen = false;
		}

		#endregion

		#region ISendMessage<T>

		public abstract void Send(T msg);

		#endregion

		#region IMessageStream<T>

		public IDictionary<string, object> Properties
		{
			get
			{
				if (_properties == null)
				{
					_properties = new Dictionary<string, object>();
				}
				return _properties;
			}
		}

		#endregion

		#region IMessageStreamImpl

		protected abstract bool OpenImpl();

		#endregion
	}
}
