using System;

namespace EVTARA.FIT.Devices
{
	/// <summary>
	/// Carries an <see cref="InterfaceMessage"/> converted from, or to be converted to, a device message.
	/// </summary>
	public class InterfaceMessageEventArgs : EventArgs
	{
		public InterfaceMessageEventArgs(InterfaceMessage message)
		{
			Message = message;
		}

		public InterfaceMessage Message { get; private set; }
	}
}
