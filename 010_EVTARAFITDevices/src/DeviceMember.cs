using System;
using System.Threading;

namespace EVTARA.FIT.Devices
{
	/// <summary>
	/// What the device members (properties, functions, commands, events) share: the message type they
	/// answer to, sending a message of that type (and waiting for the reply of that type), and the handling
	/// of an arriving message: first chance, the member's own handling, release of the waiters, last chance.
	/// </summary>
	public abstract class DeviceMember : IInputMessageHandler
	{
		/// <summary>
		/// When signaled, a wait for a reply gives up.
		/// </summary>
		protected EventWaitHandle _cancelWaitHandle;

		private ISendInterfaceMessage _msgSender;
		private RoundTripMessageHelper _roundTrip;
		private EventWaitHandle _responseWaitHandle = new ManualResetEvent(false);
		private EventWaitHandleRegistry _waitHandles = new EventWaitHandleRegistry();

		protected DeviceMember(object msgType, ISendInterfaceMessage msgSender, EventWaitHandle cancelWaitHandle)
		{
			MessageType = msgType;
			_msgSender = msgSender;
			_cancelWaitHandle = cancelWaitHandle;

			if (msgSender != null)
			{
				_roundTrip = new RoundTripMessageHelper(msgSender, _responseWaitHandle, cancelWaitHandle);
			}
		}

		/// <summary>
		/// Gets the type of the messages this member sends and handles.
		/// </summary>
		public object MessageType { get; private set; }

		/// <summary>
		/// Gets whether a message was sent and its reply is being waited for.
		/// </summary>
		public bool IsExecuting
		{
			get { return _roundTrip != null && _roundTrip.IsExecuting; }
		}

		/// <summary>
		/// Handles a message of this member's type arriving from the device.
		/// </summary>
		public virtual void OnInputMessage(InterfaceMessage msg)
		{
			FirstChanceHandler(ref msg);
			HandleMessage(msg);

			_responseWaitHandle.Set();
			_waitHandles.Set();

			LastChanceHandler(ref msg);
		}

		public void RegisterWaitHandle(EventWaitHandle h)
		{
			_waitHandles.Add(h);
		}

		public void UnregisterWaitHandle(EventWaitHandle h)
		{
			_waitHandles.Remove(h);
		}

		/// <summary>
		/// Lets a derived member look at, or replace, an arriving message before it is handled.
		/// </summary>
		protected virtual void FirstChanceHandler(ref InterfaceMessage msg)
		{
		}

		/// <summary>
		/// The member's own handling of an arriving message (keep the value, raise the event...).
		/// </summary>
		protected virtual void HandleMessage(InterfaceMessage msg)
		{
		}

		/// <summary>
		/// Lets a derived member act on an arriving message once it is handled and the waiters are released.
		/// </summary>
		protected virtual void LastChanceHandler(ref InterfaceMessage msg)
		{
		}

		/// <summary>
		/// Sends a message of this member's type carrying the data (none for a query), without waiting.
		/// </summary>
		protected bool Send(object data)
		{
			return _msgSender.SendInterfaceMessage(new InterfaceMessage(MessageType, data));
		}

		/// <summary>
		/// Sends a message of this member's type carrying the data and waits for the reply of this type.
		/// </summary>
		/// <returns>True if the reply arrived in time (or, with <see cref="WaitTimeOut.Never"/>, if the message was sent).</returns>
		protected bool SendAndWait(WaitTimeOut timeOut, object data)
		{
			return _roundTrip.Send(timeOut, new InterfaceMessage(MessageType, data));
		}

		/// <summary>
		/// Gets the value a message carries; no data is the type's default.
		/// </summary>
		protected static T DataOf<T>(InterfaceMessage msg)
		{
			return msg.Data == null ? default(T) : (T)msg.Data;
		}
	}
}
