/*
 * Wraps each SCF binary message stream reported by an inner discovery in a PacuDeviceHost. It then
 * re-exposes the TCP device streams those hosts find as one flat discovery of byte-array message
 * streams. Streams that already exist are added in the constructor, and after that the inner
 * discovery's events add or dispose hosts. Each host's arrival and removal events are forwarded
 * with this object as sender. When a host goes away, the streams it still lists are reported as
 * removed.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using EVTARA.FIT.Communication.Discovery;
using EVTARA.FIT.USBPowerMeter;
using EVTARA.FIT.Communication;
using EVTARA.FIT.Logging;

namespace EVTARA.FIT.SmartClassFiber
{
	public class PacuDevHostDiscovery : DiscoveryBase<PacuDeviceHost, String>, IDiscovery<IMessageStream<Byte[]>>
	{
		private ILogger Logger = LoggingService.GetLogger(typeof(PacuDevHostDiscovery));

		private IDiscovery<ISCFBinaryMsgStream> _msgStreamDisco;
		private WifiIPAddressWatcher _ipAddressWatcher;

		public PacuDevHostDiscovery(
			IDiscovery<ISCFBinaryMsgStream> msgStreamDisco,
			WifiIPAddressWatcher ipAddressWatcher = null,
			Int32 portsRxBufferSize = 4096,
			bool portsUseDedicatedReadThread = false)
			: base(d => (string)d.ConnectionPathID)
		{
			_msgStreamDisco = msgStreamDisco;
			// Falls back to a newly created WifiIPAddressWatcher when the caller passes none.
			_ipAddressWatcher = ipAddressWatcher ?? new WifiIPAddressWatcher();
			// Both settings are copied into a host only when AddMsgStream creates it, so changing
			// them later affects only hosts added afterwards.
			this.PortsReceiveBufferSize = portsRxBufferSize;
			this.PortsUseDedicatedReadThread = portsUseDedicatedReadThread;

			// Streams already present are wrapped before the arrival and removal handlers are
			// attached.
			foreach (var msgStream in msgStreamDisco.GetAvailableItems())
			{
				AddMsgStream(msgStream);
			}

			msgStreamDisco.ItemArrived += new EventHandler45<ISCFBinaryMsgStream>(msgStreamDisco_ItemArrived);
			msgStreamDisco.ItemRemoved += new EventHandler45<ISCFBinaryMsgStream>(msgStreamDisco_ItemRemoved);
		}

		public Int32 PortsReceiveBufferSize { get; set; }

		public bool PortsUseDedicatedReadThread { get; set; }

		#region Private methods

		private void msgStreamDisco_ItemArrived(object sender, ISCFBinaryMsgStream e)
		{
			AddMsgStream(e);
		}

		private void msgStreamDisco_ItemRemoved(object sender, ISCFBinaryMsgStream e)
		{
			RemoveMsgStream(e);
		}

		private void AddMsgStream(ISCFBinaryMsgStream msgStream)
		{
			//The key of our devHost list is the pathID, so check to make sure

			if (!Items.ContainsKey(msgStream.ConnectionString))
			{
				// GetIPAddress is passed as a delegate, so the host asks for the current address
				// each time a port gets hardware instead of keeping the value from creation time.
				PacuDeviceHost devHost = new PacuDeviceHost(new SCFDeviceInterfaceBase(msgStream), GetIPAddress);

				devHost.PortsReceiveBufferSize = PortsReceiveBufferSize;

				devHost.PortsUseDedicatedReadThread = PortsUseDedicatedReadThread;

				devHost.TryUnlock();

				devHost.ItemArrived += new EventHandler45<TCPDeviceStream>(devHost_ItemArrived);
				devHost.ItemRemoved += new EventHandler45<TCPDeviceStream>(devHost_ItemRemoved);

				AddItem(devHost);

				/// Now that our devHost has been hooked up, go ahead
				/// and tell it to setup its connections. This is after
				/// we've hooked up the events so
				/// we don't miss any event arrivals.
				devHost.InitConnections();
			}
		}

		private void RemoveMsgStream(ISCFBinaryMsgStream msgStream)
		{
			if (Items.ContainsKey(msgStream.ConnectionString))
			{
				var devHost = Items[msgStream.ConnectionString];

				var count = devHost.GetAvailableItems().Count();
				Logger.Debug("Disposing PacuDeviceHost, device count = {0}...", count);
				devHost.Dispose();
				count = devHost.GetAvailableItems().Count();
				Logger.Debug("Disposed PacuDeviceHost, device count = {0}", count);

				devHost.ItemArrived -= new EventHandler45<TCPDeviceStream>(devHost_ItemArrived);
				devHost.ItemRemoved -= new EventHandler45<TCPDeviceStream>(devHost_ItemRemoved);



				// The remaining streams are copied into an array before the host is removed, and
				// each is then reported through ItemRemoved with this object as sender.
				var removalArray = devHost.GetAvailableItems().ToArray();

				// If our devHost is going away, we need to let our subscribers
				// know that any streams that it was exposing will no longer
				// be available
				RemoveItem(devHost);

				foreach (var stream in removalArray)
				{
					devHost_ItemRemoved(this, stream);
				}
			}
		}

		private void devHost_ItemArrived(object sender, TCPDeviceStream e)
		{
			Logger.Debug("devHost_ItemArrived");
			// Raised with this object as sender, so subscribers see one discovery whichever host
			// found the stream.
			if (ItemArrived != null)
			{
				ItemArrived(this, e);
			}
		}

		private void devHost_ItemRemoved(object sender, TCPDeviceStream e)
		{
			Logger.Debug("devHost_ItemRemoved");
			if (ItemRemoved != null)
			{
				ItemRemoved(this, e);
			}
		}

		private string GetIPAddress()
		{
			if (_ipAddressWatcher == null)
			{				
				// Use the legacy address when unable to get  
				return PacuDeviceHost.DefaultIPAddress;
			}
			return _ipAddressWatcher.IPAddress;
		}

		#endregion

		#region IDiscovery implementation

		/// <summary>
		/// Builds a new list on each call from every host's current streams, and returns an empty
		/// sequence when there are no hosts.
		/// </summary>
		public IEnumerable<IMessageStream<byte[]>> GetAvailableItems()
		{
			if (Items.Count == 0)
			{
				return Enumerable.Empty<IMessageStream<byte[]>>();
			}

			List<IMessageStream<byte[]>> availStreams = new List<IMessageStream<byte[]>>();

			foreach (var devHost in Items.Values)
			{
				availStreams.AddRange(devHost.GetAvailableItems());
			}

			return availStreams;
		}

		public event EventHandler45<IMessageStream<byte[]>> ItemArrived;
		public event EventHandler45<IMessageStream<byte[]>> ItemRemoved;

		#endregion
	}
}
