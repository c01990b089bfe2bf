using System;
using System.Collections.Generic;

namespace EVTARA.FIT.Communication.Adapters
{
	/// <summary>
	/// Serves as the base class for all stream adapters, which adapt, convert, or wrap another stream.
	/// </summary>
	/// <typeparam name="TOuter">The message type presented by this stream.</typeparam>
	/// <typeparam name="TInner">The message type adapted by this stream.</typeparam>
	public abstract class StreamAdapter<TOuter, TInner> : IMessageStream<TOuter>, IDetachable
	{
		#region Public Events

		/// <summary>
		/// Occurs when a message is received.
		/// </summary>
		public event EventHandler45<TOuter> MessageReceived;
		
		#endregion

		#region Protected Methods

		/// <summary>
		/// Implementors must handle inner messages from this method.
		/// </summary>
		/// <param name="msg">The message received on the inner stream.</param>
		protected abstract void OnInnerMessageReceived(TInner msg);

		private void stream_MessageReceived(object sender, TInner e)
		{
			OnInnerMessageReceived(e);
		}

		/// <summary>
		/// Sends the specified message.
		/// </summary>
		/// <param name="msg">The message to send.</param>
		public abstract void Send(TOuter msg);

		/// <summary>
		/// Raises the <see cref="MessageReceived"/> event.
		/// Derived classes must use this method to fire the event.
		/// </summary>
		/// <param name="msg">The message to send via the event.</param>
		protected void RaiseOuterMessageReceived(TOuter msg)
		{
			var evt = MessageReceived;
			if (evt != null)
			{
				foreach (EventHandler45<TOuter> handler in evt.GetInvocationList())
				{
					handler(this, msg);
				}
			}
		}

		/// <summary>
		/// Subscribes to the inner stream's <see cref="IReceiveMessage{T}.MessageReceived"/> event.
		/// </summary>
		/// <param name="innerStream">The inner stream.</param>
		protected virtual void AdaptProtected(IMessageStream<TInner> innerStream)
		{
			if (_innerStream != innerStream)
			{
				Detach(true);

				_innerStream = innerStream;

				if (_innerStream != null)
				{
					_innerStream.MessageReceived += stream_MessageReceived;
				}
			}
		}

		#endregion

		#region Fields

		private IMessageStream<TInner> _innerStream;
		private object _disposeLock = new object();

		#endregion

		#region Public Properties

		/// <summary>
		/// Gets the inner stream this object is adapting.
		/// </summary>
		public IMessageStream<TInner> InnerStream
		{
			get { return _innerStream; }
		}

		#endregion

		#region Public Methods

		/// <summary>
		/// Disconnects from the inner stream and optionally detaches it as well.
		/// </summary>
		/// <param name="recursive">If true and the inner stream is detachable, its Detach() is called
		/// (i.e. detachment is recursive).</param>
		public virtual void Detach(bool recursive = true)
		{
			if (_innerStream != null)
			{
				var detachable = _innerStream as IDetachable;

				_innerStream.MessageReceived -= stream_MessageReceived;
				_innerStream = null;

				if (detachable != null && recursive)
				{
					detachable.Detach(true);
				}
			}
		}

		#endregion

		#region IMessageStream<TOuter> Members

		/// <summary>
		/// Gets the device connection string.
		/// </summary>
		public virtual string ConnectionString
		{
			get
			{
				return _innerStream != null ? _innerStream.ConnectionString : null;
			}
		}

		/// <summary>
		/// Gets the communication type.
		/// </summary>
		public virtual ConnectionType ConnectionType
		{
			get
			{
				return _innerStream != null ? _innerStream.ConnectionType : ConnectionType.None;
			}
		}

		/// <summary>
		/// Reconnects to the underlying inner stream.
		/// </summary>
		public virtual bool Open()
		{
			return _innerStream != null && _innerStream.Open();
		}

		/// <summary>
		/// Determines whether this instance is open.
		/// </summary>
		/// <returns>True if the instance is open; else false.</returns>
		public virtual bool IsOpen
		{
			get { return _innerStream != null && _innerStream.IsOpen; }
		}

		/// <summary>
		/// Gets whether this instance is disposed.
		/// </summary>
		public bool IsDisposed
		{
			get;
			private set;
		}

		/// <summary>
		/// Occurs when this instance is disposed.
		/// </summary>
		public event EventHandler Disposed;

		/// <summary>
		/// Gets a collection of special properties that are supported by this instance.
		/// Property names are the dictionary keys.
		/// Each property specifies a named value.
		/// </summary>
		public virtual IDictionary<string, object> Properties
		{
			get { return _innerStream.Properties; }
		}

		#endregion

		#region IDisposable Members

		/// <summary>
		/// Dispose of all resources.
		/// </summary>
		public void Dispose()
		{
			lock (_disposeLock) {
				if (IsDisposed)
					return;
				IsDisposed = true;
			}

			IMessageStream<TInner> innerStream = _innerStream;

			Detach(false);

			if (innerStream != null) {
				innerStream.Dispose();
			}

			OnDispose();

			var disposed = Disposed;
			if (disposed != null) { 
				disposed(this, EventArgs.Empty);
			}
		}

		/// <summary>
		/// Override dispose behavior in derived classes.
		/// </summary>
		protected virtual void OnDispose()
		{
		}

		#endregion
	}
}
