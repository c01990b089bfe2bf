/*
 * Tracks connected microscope device interfaces by watching a stream discovery and wrapping each
 * suitable stream in a DolphinDevInterface. Each constructor first adds a device for every stream
 * already available, then subscribes to arrival and removal events. From then on, new streams go
 * through AddDeviceImpl and departing ones through RemoveDeviceImpl. Items, inherited from
 * DiscoveryBase, is the shared map of devices, and the base is given a key selector that reads
 * ConnectionPathID. Dispose disposes every disposable device and empties that map.
 */
namespace EVTARA.FIT.SmartClassFiber
{
	using System;
	using System.Linq;
	using DotNetCommons;
	using FIT.Communication.Discovery;
	using FIT.FiberChek.Microscopes;
	using Logging;

	public class DolphinDevInterfaceDiscovery : DiscoveryBase<EVTARA.FIT.FiberChek.Microscopes.IMicroscopeDevInterface, string>, IDisposable
	{
		/// <summary>
		/// Set only by the byte-stream constructor, while _streamDisco2 is set only by the
		/// binary-message constructor, so in any instance one of the two stays null.
		/// </summary>
		private IDiscovery<EVTARA.FIT.Communication.IMessageStream<byte[]>> _streamDisco;

		private IDiscovery<ISCFBinaryMsgStream> _streamDisco2;

		/// <summary>
		/// Raised once for each stream whose device is found not responding while it is being
		/// added; no device is created for it.
		/// </summary>
		public event EventHandler UnresponsiveDeviceConnected;

		/// <summary>
		/// Static, so one logger is shared by all instances.
		/// </summary>
		private static ILogger Logger = LoggingService.GetLogger(typeof(DolphinDevInterfaceDiscovery));

		/// <summary>
		/// The streams already available are scanned before the event handlers are attached, so
		/// devices present at construction are added without waiting for an arrival event.
		/// </summary>
		public DolphinDevInterfaceDiscovery(IDiscovery<ISCFBinaryMsgStream> binMsgStreamDisco)
			: base(mdi => MiscUtils.Cast<SCFDeviceInterfaceBase>(mdi).ConnectionPathID)
		{
			this._streamDisco2 = binMsgStreamDisco;
			foreach (var stream in this._streamDisco2.GetAvailableItems())
			{
				AddDeviceImpl(stream);
			}
			this._streamDisco2.ItemArrived += streamDisco2_ItemArrived;
			this._streamDisco2.ItemRemoved += streamDisco2_ItemRemoved;
		}

		public DolphinDevInterfaceDiscovery(IDiscovery<EVTARA.FIT.Communication.IMessageStream<byte[]>> streamDisco, EventHandler unresponsiveDeviceHandler = null)
			: base(mdi => MiscUtils.Cast<SCFDeviceInterfaceBase>(mdi).ConnectionPathID)
		{
			// The handler is attached before the initial scan so that unresponsive devices among
			// the streams already available still reach it.
			if (unresponsiveDeviceHandler != null)
			{
				this.UnresponsiveDeviceConnected += unresponsiveDeviceHandler;
			}
			this._streamDisco = streamDisco;
			foreach (var stream in streamDisco.GetAvailableItems())
			{
				AddDeviceImpl(stream);
			}
			streamDisco.ItemArrived += streamDisco_ItemArrived;
			streamDisco.ItemRemoved += streamDisco_ItemRemoved;
		}

		private void streamDisco_ItemArrived(object sender, EVTARA.FIT.Communication.IMessageStream<byte[]> e)
		{
			AddDeviceImpl(e);
		}

		private void streamDisco_ItemRemoved(object sender, EVTARA.FIT.Communication.IMessageStream<byte[]> e)
		{
			RemoveDeviceImpl(e);
		}

		/// <summary>
		/// Wraps the raw stream in a binary message stream and queries its device info. A device is
		/// created only when that query does not mark the stream as not responding.
		/// </summary>
		private void AddDeviceImpl(EVTARA.FIT.Communication.IMessageStream<byte[]> byteStream)
		{
			// A connection string already in Items is skipped, so a repeated arrival for the same
			// stream adds no second device.
			if (!Items.ContainsKey(byteStream.ConnectionString))
			{
				var msgStream = SCFBinaryMsgStream.Get(byteStream);

				SCFUtils.PopulateDeviceInfo(msgStream);
				if (msgStream.IsNotResponding)
				{
					if (this.UnresponsiveDeviceConnected != null) { this.UnresponsiveDeviceConnected(this, EventArgs.Empty); }
					// The unresponsive stream's message stream is disposed and no item is added.
					msgStream.Dispose();
					return;
				}
				if (NegotiateUSBSpeed(msgStream))
				{
					Logger.Debug("Creating new DolphinDevInterface on \"{0}\"", byteStream.ConnectionString);
					// The device is built from the raw byte stream, not from the wrapped
					// msgStream.
					var device = new DolphinDevInterface(byteStream);
					this.AddItem(device);
				}
				else
				{
					msgStream.Dispose();
				}
			}
		}

		private void streamDisco2_ItemArrived(object sender, ISCFBinaryMsgStream e)
		{
			AddDeviceImpl(e);
		}

		private void streamDisco2_ItemRemoved(object sender, ISCFBinaryMsgStream e)
		{
			RemoveDeviceImpl(e);
		}

		private void AddDeviceImpl(ISCFBinaryMsgStream msgStream)
		{
			// Only the four listed device types are accepted; for any other type the method
			// returns without adding a device or disposing the stream.
			var deviceType = msgStream.DeviceType;
			if ((deviceType != SCFDeviceType.Dolphin) &&
				(deviceType != SCFDeviceType.Bufeo) &&
				(deviceType != SCFDeviceType.Boto) &&
				(deviceType != SCFDeviceType.Chum))
			{
				return;
			}
			if (Items.ContainsKey(msgStream.ConnectionString))
			{
				return;
			}
			if (NegotiateUSBSpeed(msgStream))
			{
				Logger.Debug("Creating new DolphinDevInterface on \"{0}\"", msgStream.ConnectionString);
				var device = new DolphinDevInterface(msgStream);
				this.AddItem(device);
			}
			else
			{
				msgStream.Dispose();
			}
		}

		private bool NegotiateUSBSpeed(ISCFBinaryMsgStream stream)
		{
			return true;
		}

		private bool AutoNegotiateSpeed(DolphinDeviceHost deviceHost)
		{
			System.Version sysVersion;
			var value1 = USBSpeed.FS;
			var value2 = USBSpeed.FS;
			bool bForceFS = 0 == String.Compare(Environment.GetEnvironmentVariable("p5kForceFS"), "true", true);
			if (deviceHost.GetVersion(out sysVersion) && sysVersion.MinorRevision >= DolphinDeviceHost.MinRSUVersion.MinorRevision)
			{
				deviceHost.GetSpeed(out value1);
				if (bForceFS)
					return (value1 != USBSpeed.HS || ForceFullSpeed(deviceHost));
				int resetCount = 0;
				bool highSpeedFail = false;
				if (deviceHost.TryUnlock())
				{
					if (!deviceHost.GetHighSpeedFailure(out highSpeedFail))
					{
						Logger.Error("Unable to get high speed failure count from device");
						return ForceFullSpeed(deviceHost);
					}
					if (!deviceHost.GetResetCount(out resetCount))
					{
						Logger.Error("Unable to get reset count from device");
						return ForceFullSpeed(deviceHost);
					}
					if (resetCount > 0 || highSpeedFail)
					{
						Environment.SetEnvironmentVariable("p5kForceFS", "true");
					}
					value2 = (value1 == USBSpeed.FS && resetCount == 0 && !highSpeedFail) ? USBSpeed.HS : value1;
				}
				else
					return ForceFullSpeed(deviceHost);
				if (value2 != value1)
				{
					Logger.Trace("Resetting device to {0}", value2.ToString());
					deviceHost.ResetUSB(value2.ToString());
					if (value2 == USBSpeed.FS)
					{
						Environment.SetEnvironmentVariable("p5kForceFS", "true");
					}
					return false;
				}
			}
			return true;
		}

		private bool ForceFullSpeed(DolphinDeviceHost deviceHost)
		{
			Environment.SetEnvironmentVariable("p5kForceFS", "true");
			deviceHost.ResetUSB(USBSpeed.FS.ToString());
			return false;
		}


		/// <summary>
		/// Disposes the device before removing it from Items, and does nothing if the connection
		/// string is not a key.
		/// </summary>
		private void RemoveDeviceImpl(EVTARA.FIT.Communication.IMessageStream<byte[]> byteStream)
		{
			if (Items.ContainsKey(byteStream.ConnectionString))
			{
				// The cast relies on Items holding only DolphinDevInterface objects, which holds
				// because this class adds no other type.
				var device = (DolphinDevInterface)Items[byteStream.ConnectionString];
				device.Dispose();
				Logger.Debug("Removing DolphinDevInterface on COM port \"{0}\"", byteStream.ConnectionString);
				this.RemoveItem(device);
			}
		}

		private void RemoveDeviceImpl(ISCFBinaryMsgStream msgStream)
		{
			// Applies the same device-type filter as adding, so removal of a stream of any other
			// type is ignored.
			var deviceType = msgStream.DeviceType;
			if ((deviceType != SCFDeviceType.Dolphin) &&
				(deviceType != SCFDeviceType.Bufeo) &&
				(deviceType != SCFDeviceType.Boto) &&
				(deviceType != SCFDeviceType.Chum))
			{
				return;
			}
			if (!Items.ContainsKey(msgStream.ConnectionString))
			{
				return;
			}
			var device = (DolphinDevInterface)Items[msgStream.ConnectionString];
			device.Dispose();
			Logger.Debug("Removing DolphinDevInterface on \"{0}\"", msgStream.ConnectionString);
			this.RemoveItem(device);
		}

		/// <summary>
		/// Disposes each device in Items that implements IDisposable, then clears Items so no
		/// removed device stays reachable.
		/// </summary>
		public void Dispose()
		{
			foreach (var device in Items.Values.OfType<IDisposable>())
			{
				device.Dispose();
			}
			Items.Clear();
		}
	}
}
