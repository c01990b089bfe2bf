/*
 * Declares the non-generic contract for a disposable, openable connection and the flags enum that
 * classifies its transport.
 */
using System;
using System.Collections.Generic;

namespace EVTARA.FIT.Communication {
	public interface IMessageStream : IDisposable
	{
		string ConnectionString { get; }

		bool Open();

		bool IsOpen { get; }

		bool IsDisposed { get; }
		
		event EventHandler Disposed;

		ConnectionType ConnectionType { get; }

		IDictionary<string, object> Properties { get; }
	}

	/// <summary>
	/// Values combine as bit flags, so TCP is 0x4|0x2 = 0x6 and WifiSocket is 0x80|0x10|0x6 = 0x96;
	/// testing for the IP bit matches TCP, UDP and both socket kinds.
	/// </summary>
	[Flags]
	public enum ConnectionType
	{
		None = 0x0,
		
		USB = 0x1,
		
		IP = 0x2,
		
		TCP = 0x4 | IP,
		
		UDP = 0x8 | IP,
		
		Wifi = 0x10,
		
		Bluetooth = 0x20,
		
		Serial = 0x40,
		
		Wireless = 0x80,
		
		WifiSocket = Wireless | Wifi | TCP,
		
		WifiMsgProc = Wireless | Wifi | 0x100,
		
		NecoSocket = 0x200 | TCP,
		
		/// <summary>
		/// SST, Usb and BT are aliases with the same values as None, USB and Bluetooth.
		/// </summary>
		SST = None,
		
		Usb = USB,
		
		BT = Bluetooth,
	}
}
