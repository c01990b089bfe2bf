using System;

namespace EVTARA.FIT.Communication.Adapters
{
	/// <summary>
	/// Common base class for send adapters.
	/// </summary>
	/// <typeparam name="TOuter">The outer send message type.</typeparam>
	/// <typeparam name="TInner">The inner send message type.</typeparam>
	public abstract class SendMessageAdapter<TOuter, TInner> : ISendMessage<TOuter>, IDetachable, IDisposable
	{
		#region Fields

		private ISendMessage<TInner> _innerStream;

		#endregion

		#region Public Methods

		/// <summary>
		/// Sends the specified message.
		/// </summary>
		/// <param name="msg">The message to send.</param>
		public abstract void Send(TOuter msg);

		#endregion

		#region Protected Methods

		/// <summary>
		/// Sets the inner stream, detaching from the previous one.
		/// </summary>
		/// <param name="innerStream">The inner stream.</param>
		protected virtual void AdaptProtected(ISendMessage<TInner> innerStream)
		{
			if (_innerStream != innerStream)
			{
				Detach(false);
				_innerStream = innerStream;
			}
		}

		#endregion

		#region Public Properties

		/// <summary>
		/// Gets the inner stream this object is adapting.
		/// </summary>
		public ISendMessage<TInner> InnerStream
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
