namespace EVTARA.FIT.Communication.Adapters
{
	/// <summary>
	/// Adapts a stream of one message type to another by converting each message sent and received.
	/// </summary>
	/// <typeparam name="TOuter">The message type presented by this stream.</typeparam>
	/// <typeparam name="TInner">The message type of the adapted stream.</typeparam>
	public abstract class ConverterAdapter<TOuter, TInner> : StreamAdapter<TOuter, TInner>
	{
		/// <summary>
		/// Initializes a new <see cref="ConverterAdapter{TOuter,TInner}"/>.
		/// </summary>
		/// <param name="inner">The stream to adapt.</param>
		protected ConverterAdapter(IMessageStream<TInner> inner)
		{
			AdaptProtected(inner);
		}

		/// <summary>
		/// Converts the specified message from the outer type to the inner type.
		/// </summary>
		protected abstract TInner ConvertOuterToInner(TOuter msg);

		/// <summary>
		/// Converts the specified message from the inner type to the outer type.
		/// </summary>
		protected abstract TOuter ConvertInnerToOuter(TInner msg);

		/// <summary>
		/// Converts the specified message and sends it on the inner stream.
		/// </summary>
		public override void Send(TOuter msg)
		{
			InnerStream.Send(ConvertOuterToInner(msg));
		}

		/// <summary>
		/// Converts a message received on the inner stream and raises it.
		/// </summary>
		protected override void OnInnerMessageReceived(TInner msg)
		{
			RaiseOuterMessageReceived(ConvertInnerToOuter(msg));
		}
	}
}
