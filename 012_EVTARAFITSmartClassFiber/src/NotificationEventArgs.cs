/*
 * Event data carrying one message string, set only at construction.
 */
namespace EVTARA.FIT.SmartClassFiber
{
	using System;

	public class NotificationEventArgs : EventArgs
	{
		public NotificationEventArgs(string msg)
		{
			this.Msg = msg; 
		}

		public string Msg { get; private set; }
	}
}
