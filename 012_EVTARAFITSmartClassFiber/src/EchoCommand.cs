namespace EVTARA.FIT.SmartClassFiber
{
	using System.Collections.Generic;
	using System.Threading;
using EVTARA.FIT.DotNetCommons.Collections;
using EVTARA.FIT.DotNetCommons;
using EVTARA.FIT.Devices;

	public class EchoCommand : DeviceCommand<string>, IInputMessageHandler
	{
		/// <summary>
		/// holds the wait handles that _should_ be released when a response comes back
		/// </summary>
		private IDictionary<string, EventWaitHandle> _waitHandles = new Dictionary<string, EventWaitHandle>();

		/// <summary>
		/// lock used for critical code that accesses the set of wait handles
		/// </summary>
		private object _lock = new object();

		/// <summary>
		/// constructor that passes values into base class constructor
		/// </summary>
		public EchoCommand(ISendInterfaceMessage msgSender) : base("Echo", msgSender) { }

		/// <summary>
		/// Constructor that passes values into base class constructor
		/// </summary>
		public EchoCommand(ISendInterfaceMessage msgSender, EventWaitHandle cancelWaitHandle) : base("Echo", msgSender, cancelWaitHandle) { }

		/// <summary>
		/// This execute method is intended to be synchronous
		/// </summary>
		public void Execute(string echo)
		{
			this.Execute(echo, -1);
		}

		/// <summary>
		/// Executes and waits for response, with a timeout (or canceled)
		/// </summary>
		public bool Execute(string echo, int timeoutMS)
		{
			EventWaitHandle waitHndl = null;
			lock (_lock)
			{
				waitHndl = _waitHandles.Get(echo);
				if (waitHndl == null)
				{
					waitHndl = new ManualResetEvent(false);
					_waitHandles[echo] = waitHndl;
				}
			}
			WaitHandle[] handles;
			if (_cancelWaitHandle != null)
			{
				handles = new WaitHandle[] { waitHndl, _cancelWaitHandle };
			}
			else
			{
				handles = new WaitHandle[] { waitHndl };
			}
			base.Execute(echo);
			return (WaitHandle.WaitAny(handles, timeoutMS) == 0);
		}

		protected override void LastChanceHandler(ref InterfaceMessage msg)
		{
			if ((null == msg) || (null == msg.Data) || !(msg.Data is string))
			{
				return;
			}
			string echo = (string)msg.Data;

			EventWaitHandle waitHndl = null;
			lock (_lock)
			{
				waitHndl = _waitHandles.Get(echo);
				_waitHandles.Remove(echo);
			}
			if (waitHndl != null)
			{
				waitHndl.Set();
			}
		}
	}
}
