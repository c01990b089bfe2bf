using System;

namespace EVTARA.FIT.Communication.Adapters
{
	/// <summary>
	/// Common base class for receive adapters.
	/// </summary>
	/// <typeparam name="TOuter">The outer receive message type.</typeparam>
	/// <typeparam name="TInner">The inner receive message type.</typeparam>
	public abstract class ReceiveMessageAdapter<TOuter, TInner> : IReceiveMessage<TOuter>, IDetachable, IDisposable
	{
		#region Public Events

		/// <summary>
		/// Occurs when a message is received.
		/// </summary>
		public event EventHandler45<TOuter> MessageReceived;

		#endregion
		
		#region Fields

		private IReceiveMessage<TInner> _innerStream;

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
		/// Subscribes to the inner stream's <see cref="IReceiveMessage{TInner}.MessageReceived"/> event.
		/// </summary>
		/// <param name="innerStream">The inner stream.</param>
		protected virtual void AdaptProtected(IReceiveMessage<TInner> innerStream)
		{
			if (_innerStream != innerStream)
			{
				Detach(false);

				_innerStream = innerStream;

				if (_innerStream != null)
				{
					_innerStream.MessageReceived += stream_MessageReceived;
				}
			}
		}

		#endregion

		#region Public Properties

		/// <summary>
		/// Gets the inner stream this object is adapting.
		/// </summary>
		public IReceiveMessage<TInner> InnerStream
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

		#region IDisposable Members

		/// <summary>
		/// Detaches from the inner stream and disposes it if it is disposable.
		/// </summary>
		public void Dispose()
		{
			var disposable = _innerStream as IDisposable;

			Detach(true);

			if (disposable != null)
			{
				disposable.Dispose();
			}

			OnDispose();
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
