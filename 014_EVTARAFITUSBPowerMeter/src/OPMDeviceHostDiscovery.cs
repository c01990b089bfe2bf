/*
 * Keeps one device host per connection path ID on top of a discovery source of device interfaces,
 * and reports hosts coming and going through its own ItemArrived and ItemRemoved events. The
 * constructor first loads the interfaces already present, then subscribes to the source's arrival
 * and removal events. AddDevice and RemoveDevice share the host dictionary under _lock. PowerChek
 * interfaces get a PowerChekDeviceHost whose LostHeartBeat event also removes and disposes the
 * host.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using EVTARA.FIT.USBPowerMeter;
using EVTARA.FIT.Communication.Discovery;
using EVTARA.FIT.Logging;
using EVTARA.FIT.Devices;

namespace EVTARA.FIT.USBPowerMeter
{
	public class OPMDeviceHostDiscovery : IOPMDevHostDiscovery
	{
        private static ILogger Logger = LoggingService.GetLogger(typeof(OPMDeviceHostDiscovery));
        private IDiscovery<IOPMDeviceInterface> _interfaceDiscovery;
        /// <summary>
        /// Keyed by connection path ID, so each path has at most one host; a second arrival on a
        /// known path is ignored.
        /// </summary>
        private Dictionary<object, OPMDeviceHost> _availableDevHosts = new Dictionary<object, OPMDeviceHost>();
        private object _lock;

        /// <summary>
        /// The hosts for interfaces already present are added before anyone can subscribe to
        /// ItemArrived, so they raise no event; callers must read them through GetAvailableItems.
        /// </summary>
        public OPMDeviceHostDiscovery(IDiscovery<IOPMDeviceInterface> interfaceDiscovery)
        {
            _interfaceDiscovery = interfaceDiscovery;
            _lock = new object();

            foreach (var devInterface in _interfaceDiscovery.GetAvailableItems())
            {
                AddDevice(devInterface);
            }

            // Subscribing only after the initial load keeps the loop above from racing with
            // arrival events for the same interfaces.
            _interfaceDiscovery.ItemArrived += discovery_DeviceArrived;
            _interfaceDiscovery.ItemRemoved += discovery_DeviceRemoved;
        }
               
        private void discovery_DeviceArrived(object sender, IOPMDeviceInterface e)
        {
            AddDevice(e);
        }

        private void discovery_DeviceRemoved(object sender, IOPMDeviceInterface e)
        {
            RemoveDevice(e);
        }

        /// <summary>
        /// Creates and stores the host inside the lock, then does the event wiring and notification
        /// outside it, so subscriber code never runs while the lock is held.
        /// </summary>
        private void AddDevice(IOPMDeviceInterface devInterface)
        {
            OPMDeviceHost devHost = null;
            
            lock (_lock)
            {
                if (!_availableDevHosts.ContainsKey(devInterface.ConnectionPathID))
                {
                    // The PowerChek subclass is chosen by the runtime type of the interface; any
                    // other interface gets a plain OPMDeviceHost.
                    if(devInterface is PowerChekDeviceInterface)
                        devHost = new PowerChekDeviceHost(devInterface);
                    else
                        devHost = new OPMDeviceHost(devInterface);

                    _availableDevHosts.Add(devHost.ConnectionPathID, devHost);
                }
            }

            //Hook up an event handler to detect a heartbeat failure
            PowerChekDeviceHost  pckDevHost = devHost as PowerChekDeviceHost;
                
            // devHost stays null when the path was already known, so a duplicate arrival neither
            // subscribes the heartbeat handler a second time nor raises ItemArrived.
            if(pckDevHost != null)
                pckDevHost.LostHeartBeat += pckDevHost_LostHeartBeat;

            if (ItemArrived != null && devHost != null)
            {
                Logger.Debug("Adding OPM Dev host {0}...", devInterface.ConnectionPathID);

                ItemArrived(this, devHost);

                Logger.Debug("Added OPM Dev host {0}", devInterface.ConnectionPathID);
            }
        }

        /// <summary>
        /// Handles a PowerChek host that reports a lost heartbeat. It drops the host from the
        /// dictionary without waiting for the discovery source to report a removal.
        /// </summary>
        void pckDevHost_LostHeartBeat(object sender, EventArgs e)
        {            
            PowerChekDeviceHost pckDev = sender as PowerChekDeviceHost;
            
            if (pckDev != null)
            {
                //The device lost heartbeat therefore - unsubscribe from the event and Remove
                pckDev.LostHeartBeat -= pckDevHost_LostHeartBeat;
                // Because the entry is gone, a later RemoveDevice for the same interface finds
                // nothing and raises no second ItemRemoved.
                _availableDevHosts.Remove(pckDev.ConnectionPathID);

                Logger.Debug("PowerChek device lost heartbeat. Removing it...");
            
                Logger.Debug("Removing OPM Dev host {0}...", pckDev.ConnectionPathID);
                
                if (ItemRemoved != null)
                    ItemRemoved(this, pckDev); 

                Logger.Debug("Removed OPM Dev host {0}", pckDev.ConnectionPathID);

                // Disposal comes after ItemRemoved, so subscribers still receive a host that has
                // not been disposed yet.
                pckDev.Dispose();                
            }
            
        }

         /// <summary>
         /// Takes the host out of the dictionary under the lock and then notifies subscribers. An
         /// unknown path leaves devHost null, so only the log lines run.
         /// </summary>
         private void RemoveDevice(IOPMDeviceInterface devInterface)
        {
            OPMDeviceHost devHost = null;

            lock (_lock)
            {
                if (_availableDevHosts.ContainsKey(devInterface.ConnectionPathID))
                {
                    devHost = _availableDevHosts[devInterface.ConnectionPathID];
                    _availableDevHosts.Remove(devInterface.ConnectionPathID);
                }
            }

            PowerChekDeviceHost pckHost = devHost as PowerChekDeviceHost;

            if(pckHost != null)
            {
                // Detaching here means a heartbeat loss reported later by this host no longer
                // reaches this class.
                pckHost.LostHeartBeat -= pckDevHost_LostHeartBeat;                
            }

            Logger.Debug("Removing OPM Dev host {0}...", devInterface.ConnectionPathID);

            if (ItemRemoved != null && devHost != null)
            {
                ItemRemoved(this, devHost);
            }

            Logger.Debug("Removed OPM Dev host {0}", devInterface.ConnectionPathID);
        }

        /// <summary>
        /// ToList returns a copy, so later additions and removals do not change a list that a
        /// caller already holds.
        /// </summary>
        public IEnumerable<OPMDeviceHost> GetAvailableItems()
        {
            return _availableDevHosts.Values.ToList();
        }


        public event EventHandler45<OPMDeviceHost> ItemArrived;
        public event EventHandler45<OPMDeviceHost> ItemRemoved;
	
    }
}
