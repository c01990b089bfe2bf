/*
 * Provides timeout values and wait-handle helpers for sending a message and waiting for its reply.
 * WaitTimeOut wraps an int in which 0, -1 and int.MinValue mean no wait, an infinite wait and the
 * helper's default wait. EventWaitHandleRegistry keeps handles keyed by hash code, so that one Set
 * call signals all of them. RoundTripMessageHelper turns a WaitTimeOut into milliseconds, sends an
 * InterfaceMessage through an ISendInterfaceMessage, and then blocks until the response handle or
 * the cancel handle is signaled or the timeout runs out.
 */
using System;
using System.Linq;
using System.Threading;
using EVTARA.FIT.Logging;

namespace EVTARA.FIT.Devices
{
	/// <summary>
	/// Any value other than the three sentinels is a plain millisecond count, and equality compares
	/// only the value, so new WaitTimeOut(0) equals Never.
	/// </summary>
	public struct WaitTimeOut
	{
		/// <summary>
		/// Do not wait for a response message.
		/// </summary>
		public static readonly WaitTimeOut Never = new WaitTimeOut(0);

		/// <summary>
		/// Wait indefinitely to receive the response message.
		/// </summary>
		public static readonly WaitTimeOut Forever = new WaitTimeOut(-1);
		
		/// <summary>
		/// Wait the interface's default wait time to receive the response message.
		/// </summary>
		public static readonly WaitTimeOut Default = new WaitTimeOut(int.MinValue);

		private int _value;

		/// <summary>
		/// Initializes a new instance of the <see cref="WaitTimeOut"/> struct.
		/// </summary>
		public WaitTimeOut(int value)
		{
			_value = value;
		}

		public int Value
		{
			get { return _value; }
		}

		public static implicit operator int(WaitTimeOut t)
		{
			return t.Value;
		}

		public static implicit operator WaitTimeOut(int i)
		{
			return new WaitTimeOut(i);
		}

		public static bool operator ==(WaitTimeOut t0, WaitTimeOut t1)
		{
			return t0.Value == t1.Value;
		}

		public static bool operator !=(WaitTimeOut t0, WaitTimeOut t1)
		{
			return t0.Value != t1.Value;
		}

		public override int GetHashCode()
		{
			return _value.GetHashCode();
		}

		public override bool Equals(object obj)
		{
			if (obj is WaitTimeOut)
			{
				return ((WaitTimeOut)obj).Value == _value;
			}
			// A boxed int with the same value also compares equal, so Equals((object)200) is true
			// when _value is 200; any other object gives false.
			return _value.Equals(obj);
		}

		public override string ToString()
		{
			return _value.ToString();
		}
	}

	public class EventWaitHandleRegistry
	{
		/// <summary>
		/// Handles are keyed by their GetHashCode, so a handle whose hash code is already present
		/// is not added again, and Remove drops whichever handle holds that key.
		/// </summary>
		private System.Collections.Generic.Dictionary<int, EventWaitHandle> _waitHandles = 
			new System.Collections.Generic.Dictionary<int, EventWaitHandle>();
		private object _lock = new object();
		
		/// <summary>
		/// Because the handles are copied under the lock and set after it is released, Add and
		/// Remove are not held up while the Set calls run.
		/// </summary>
		public void Set()
		{
			System.Collections.Generic.IEnumerable<EventWaitHandle> handleCopies;
			
			// Make a local copy of handles while locked
			lock (_lock)
			{
				handleCopies = _waitHandles.Values.ToList();
			}
			
			// Set handles outside the lock
			foreach (var handle in handleCopies)
			{
				handle.Set();
			}
		}
		
		public void Add(EventWaitHandle h)
		{
			if (h == null)
			{
				throw new ArgumentNullException();
			}

			lock (_lock)
			{
				if (_waitHandles.ContainsKey(h.GetHashCode()) == false)
				{
					_waitHandles.Add(h.GetHashCode(), h);
				}
			}
		}
		
		public void Remove(EventWaitHandle h)
		{
			if (h == null)
			{
				throw new ArgumentNullException();
			}
			
			lock (_lock)
			{
				_waitHandles.Remove(h.GetHashCode());
			}
		}
	}
	
	[Obsolete]
	public class RoundTripMessageHelper
	{
		/// <summary>
		/// Holds 1 while a Send is in progress and 0 otherwise; Interlocked swaps let only one Send
		/// run at a time.
		/// </summary>
		private int _isExecuting;
		/// <summary>
		/// Milliseconds waited when Send is given WaitTimeOut.Default.
		/// </summary>
		private int _defaultWaitTimeOut = 200;
		private ISendInterfaceMessage _msgSender;
		private EventWaitHandle _responseWaitHandle;
		private WaitHandle _cancelWaitHandle;
		private WaitHandle[] _waitHandles;

		public RoundTripMessageHelper(ISendInterfaceMessage msgSender, EventWaitHandle responseWaitHandle, WaitHandle cancelWaitHandle)
		{
			if (msgSender == null)
			{
				throw new ArgumentNullException();
			}
			_msgSender = msgSender;

			if (responseWaitHandle == null)
			{
				throw new ArgumentNullException();
			}
			_responseWaitHandle = responseWaitHandle;

			_cancelWaitHandle = cancelWaitHandle;
			if (_cancelWaitHandle == null)
			{
				// When no cancel handle is given, an unsignaled event is created so that WaitAny
				// always receives two handles.
				_cancelWaitHandle = new ManualResetEvent(false);
			}

			// Order matters: WaitAny returns index 0 for the response and 1 for cancellation.
			_waitHandles = new WaitHandle[] { _responseWaitHandle, _cancelWaitHandle };
		}
		
		/// <summary>
		/// Returns false at once, without sending, when another Send is already running.
		/// </summary>
		public bool Send(WaitTimeOut timeOut, InterfaceMessage msg)
		{
			bool result = false;
			bool acquired = false;
			
			try
			{
				// Lock-free thread-safety attempt here (compare/exchange)
				acquired = (Interlocked.Exchange(ref _isExecuting, 1) == 0);
				if (acquired)
				{
					int timeOutVal = 0;
					bool responseRequired = true;
					
					// For example, Default waits 200 ms with the initial setting, Forever waits
					// without limit (-1), Never skips the wait, and 500 waits 500 ms.
					if (timeOut == WaitTimeOut.Default)
					{
						timeOutVal = _defaultWaitTimeOut;
					}
					else if (timeOut == WaitTimeOut.Forever)
					{
						timeOutVal = -1;
					}
					else if (timeOut == WaitTimeOut.Never)
					{
						responseRequired = false;
					}
					else
					{
						timeOutVal = (int)timeOut;
					}

					// Cleared before sending, so a signal left over from an earlier message is not
					// taken as this reply.
					_responseWaitHandle.Reset();
					bool msgSent = _msgSender.SendInterfaceMessage(msg);

					if (responseRequired && msgSent)
					{
						// True only when the response handle is signaled first; cancellation
						// returns 1 and a timeout returns WaitHandle.WaitTimeout, and both give
						// false.
						result = (WaitHandle.WaitAny(_waitHandles, timeOutVal) == 0);
					}
					else
					{
						result = msgSent;
						// When no wait happens, the response handle is left signaled, which
						// releases anything else waiting on it.
						_responseWaitHandle.Set();
					}
				}
			}
			finally
			{
				if (acquired)
				{
					// Only the call that acquired the flag clears it, so a rejected concurrent
					// call cannot reset the flag of the call that is running.
					Interlocked.Exchange(ref _isExecuting, 0);
				}
			}
			return result;
		}
		
		public bool IsExecuting
		{
			get
			{
				int fetchedIsExecuting = 0;				
				
				// Fetch the latest value of _isExecuting through an interlocked exchange.
				Interlocked.Exchange(ref fetchedIsExecuting, _isExecuting);
				return (fetchedIsExecuting > 0);
			}
		}
		
		public int DefaultWaitTimeOut
		{
			get { return _defaultWaitTimeOut; }
			set { _defaultWaitTimeOut = value; }
		}
	}
}
