/*
 * Turns message streams from a stream discovery source into Orca handset hosts and the OPM and
 * microscope interfaces inside them, and offers these through three discovery interfaces. Streams
 * present at construction and streams that arrive later both go through AddMsgStream, which builds
 * a handset host, raises the handset arrival event and then creates sub-interfaces chosen by
 * device type. Every object made for one stream is kept in a list keyed by the stream's connection
 * string, and removal and TryFindHandset look objects up through that list. For some handset types
 * an OPM can be plugged in or out later, and property-change notifications from the host add or
 * remove its OPM interface.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO.Ports;
using System.Linq;
using EVTARA.FIT.Communication;
using EVTARA.FIT.Communication.Discovery;
using EVTARA.FIT.DotNetCommons;
using EVTARA.FIT.DotNetCommons.Collections;
using EVTARA.FIT.DotNetCommons.Threading;
using EVTARA.FIT.Devices;
using EVTARA.FIT.Logging;
using EVTARA.FIT.USBPowerMeter;
using EVTARA.FIT.FiberChek.Microscopes;

namespace EVTARA.FIT.SmartClassFiber
{
    public class OrcaDevInterfaceDiscovery : IDiscovery<IOPMDeviceInterface>, IDiscovery<IMicroscopeDevInterface>, IOrcaHandsetDevHostDiscovery, IDiscovery<OrcaHandsetDevHost>
    {
        private static ILogger Logger = LoggingService.GetLogger(typeof(OrcaDevInterfaceDiscovery));

        /// <summary>
        /// Holds the available OPM interfaces and raises their arrival and removal events; items
        /// are identified by ConnectionPathID.
        /// </summary>
        private DiscoveryHelper<IOPMDeviceInterface, Object> _opmHelper;
        private DiscoveryHelper<IMicroscopeDevInterface, Object> _micHelper;
        private IDiscovery<ISCFBinaryMsgStream> _msgStreamDisco;
        /// <summary>
        /// Per connection string, the list of every object created for that stream: the handset
        /// host first, then any OPM or microscope interfaces. AddMsgStream indexes it with a port
        /// name seen for the first time and adds straight to the result.
        /// </summary>
        private AutoAddDictionary<string, List<Object>> _portNameToDeviceMap;
        /// <summary>
        /// One handset host per connection string; source of the handset discovery items and of
        /// TryFindHandset results.
        /// </summary>
        private Dictionary<string, OrcaHandsetDevHost> _orcaDevHostMap;
        private IThreadMarshaller _threadMarshaller;

        /// <summary>
        /// The helpers and maps are created before the existing streams are replayed, because
        /// AddMsgStream writes into them. Event subscription follows the replay.
        /// </summary>
        public OrcaDevInterfaceDiscovery(IDiscovery<ISCFBinaryMsgStream> msgStreamDisco)
        {
            _opmHelper = new DiscoveryHelper<IOPMDeviceInterface, object>((opm) => opm.ConnectionPathID);
            _micHelper = new DiscoveryHelper<IMicroscopeDevInterface, object>((mic) => mic.ConnectionPathID);
            _portNameToDeviceMap = new AutoAddDictionary<string, List<object>>();
            _orcaDevHostMap = new Dictionary<string, OrcaHandsetDevHost>();

            _msgStreamDisco = msgStreamDisco;
            foreach (ISCFBinaryMsgStream bs in msgStreamDisco.GetAvailableItems())
            {
                AddMsgStream(bs);
            }
            msgStreamDisco.ItemArrived += msgStreamDisco_ItemArrived;
            msgStreamDisco.ItemRemoved += msgStreamDisco_ItemRemoved;

            _threadMarshaller = ThreadMarshallerService.GetThreadMarshaller();
        }

        private void msgStreamDisco_ItemArrived(object sender, ISCFBinaryMsgStream e)
        {
            AddMsgStream(e);
        }

        private void msgStreamDisco_ItemRemoved(object sender, ISCFBinaryMsgStream e)
        {
            RemoveMsgStream(e);
        }

        /// <summary>
        /// Wraps a raw byte stream with SCFBinaryMsgStream.Get and sends it down the same path as
        /// any other message stream.
        /// </summary>
        private void AddByteStream(IMessageStream<byte[]> byteStream)
        {
            AddMsgStream(SCFBinaryMsgStream.Get(byteStream));
        }

        private void AddMsgStream(ISCFBinaryMsgStream msgStream)
        {
            // Streams of these three device types are ignored here and get no map entries;
            // RemoveMsgStream uses the same filter.
            if (msgStream.DeviceType == SCFDeviceType.AGM || msgStream.DeviceType == SCFDeviceType.OrcaOpmPcm || msgStream.DeviceType == SCFDeviceType.Pacu)
            {
                return;
            }

            // The connection string is the key in both maps. Later it is matched against the
            // host's ConnectionPathID when an OPM is plugged in.
            string portName = msgStream.ConnectionString;

            Logger.Debug("Adding message stream: " + portName);

            Logger.Trace("Creating Orca physical device host...");

            // while we're at it, create the various sub-devices under this physical device.
            // The physical device would be a mini-stack itself, containing the handset stack (which holds the FW and battery info)
            // in addition to the OPM and Microscope.

            // here we need to determine what kind of device this is and instantiate the appropriate object(s)
            // and add them to our current list of known devices.
            OrcaDevInterface orcaInt = new OrcaDevInterface(msgStream);

            OrcaHandsetDevHost physicalDevice = new OrcaHandsetDevHost(orcaInt);

            Logger.Trace("Orca device type = {0}", physicalDevice.DeviceType);

            // Indexer assignment replaces any host already stored for this port, while the list on
            // the next line grows.
            _orcaDevHostMap[portName] = physicalDevice;

            _portNameToDeviceMap[portName].Add(physicalDevice);

            // Flags chosen by device type, for example OLP_82P gets both an OPM and a PCM
            // interface, HD4i gets only the host, and a type not listed gets nothing beyond the
            // host.
            bool hasOPM = false;
            bool hasCMM = false;
            bool hasBTM = false;

            switch (physicalDevice.DeviceType)
            {
                case OrcaDeviceType.HD4iP:                    
                    hasCMM = true;
                    break;

                case OrcaDeviceType.OLP_82:
                    hasOPM = true;
                    break;

                case OrcaDeviceType.OLP_82P:
                    hasOPM = hasCMM = true;
                    break;

                case OrcaDeviceType.HD4i:                
                    break;

                case OrcaDeviceType.FVAi_2400:
                case OrcaDeviceType.FVAi_2400_L:
                case OrcaDeviceType.FVAi_2200:
                case OrcaDeviceType.FVAi_2080:
                case OrcaDeviceType.FVDi_2400:
                case OrcaDeviceType.FVDi_2400_L:
                case OrcaDeviceType.FVDi_2200:
                case OrcaDeviceType.FVDi_2080:
                case OrcaDeviceType.FiberChek:
                case OrcaDeviceType.Sidewinder:
                    hasBTM = true;
                    // Only this handset family is subscribed to; its OPM is added and removed
                    // later in physicalDevice_PropertyChanged rather than through hasOPM.
                    physicalDevice.PropertyChanged += physicalDevice_PropertyChanged; // Go subscribe to child OPM arrivals/removals                
                    var hasChildOpm = physicalDevice.IsOPMConnected;                                        
                    break;
           }

            Logger.Trace("Notifying arrival of Orca physical device host...");
            // Raised before any sub-interface exists, so handset subscribers see the host before
            // any OPM or microscope arrival events. The field starts as an empty delegate, so the
            // call needs no null check.
            _orcaArrivedEvent(this, physicalDevice);
                        
            // OPM
            if (hasOPM)
            {
                // While the host reports NeedsUpdate, no OPM interface is created, and this method
                // does not create one later.
                if (!physicalDevice.NeedsUpdate)
                {
                    Logger.Trace("Creating Orca OPM device interface...");
                    OrcaOPMDevInterface opmInt = new OrcaOPMDevInterface(msgStream);
                    // Model text is the enum name with underscores turned into hyphens, for
                    // example OLP_82P becomes "OLP-82P".
                    opmInt.SetModelInfo(physicalDevice.DeviceType.ToString().Replace('_', '-'));
                    opmInt.SerialNumber = orcaInt.SerialNumber;
                    _portNameToDeviceMap[portName].Add(opmInt);
                    _opmHelper.AddItem(opmInt);
                }
                else
                {
                    Logger.Trace("Orca has OPM but in the middle of FW update.");
                }
            }

            // Microscope
            if (hasCMM)
            {
                if (!physicalDevice.NeedsUpdate)
                {
                    Logger.Trace("Creating Orca PCM device interface");

                    OrcaPCMDevInterface micInt = new OrcaPCMDevInterface(msgStream);
                    micInt.SetModelInfo(physicalDevice.DeviceType.ToString().Replace('_', '-'));
                    _portNameToDeviceMap[portName].Add(micInt);
                    _micHelper.AddItem(micInt);
                }
                else
                {
                    Logger.Trace("Orca has PCM but in the middle of FW update.");
                }
            }

            // Microscope for FiberChek/SideWinder/FVxi2200 hand sets
            if (hasBTM)
            {
                Logger.Trace("Creating Orca BTM device interface");

                // Unlike the OPM and PCM cases, the BTM interface is created even when the host
                // needs an update, and it also receives the device type.
                OrcaBTMDevInterface btmInt = new OrcaBTMDevInterface(msgStream, physicalDevice.DeviceType);
                btmInt.SetModelInfo(physicalDevice.DeviceType.ToString().Replace('_', '-'));
                _portNameToDeviceMap[portName].Add(btmInt);
                _micHelper.AddItem(btmInt);
            }
        }

        private void RemoveByteStream(IMessageStream<byte[]> byteStream)
        {
            RemoveMsgStream(byteStream.ConnectionString);
        }

        /// <summary>
        /// Applies the same device-type filter as AddMsgStream, so ignored streams are not looked
        /// up.
        /// </summary>
        private void RemoveMsgStream(ISCFBinaryMsgStream msgStream)
        {
            if (msgStream.DeviceType == SCFDeviceType.AGM || msgStream.DeviceType == SCFDeviceType.OrcaOpmPcm || msgStream.DeviceType == SCFDeviceType.Pacu)
            {
                return;
            }

            RemoveMsgStream(msgStream.ConnectionString);
        }

        /// <summary>
        /// Removal order is OPM interface, microscope interface, host removal event, and then
        /// disposal of the host and the dropping of both map entries. SingleOrDefault throws if a
        /// list holds more than one item of a type.
        /// </summary>
        private void RemoveMsgStream(string portName)
        {
            Logger.Debug("Removing byte stream: " + portName);

            if (_portNameToDeviceMap.ContainsKey(portName))
            {
                var opmInt = _portNameToDeviceMap[portName].OfType<IOPMDeviceInterface>().SingleOrDefault();
                if (opmInt != null)
                {
                    Logger.Trace("Removing Orca OPM device interface..");
                    _opmHelper.RemoveItem(opmInt);
                }
                var micInt = _portNameToDeviceMap[portName].OfType<IMicroscopeDevInterface>().SingleOrDefault();
                if (micInt != null)
                {
                    Logger.Trace("Removing microscope device interface...");
                    _micHelper.RemoveItem(micInt);
                }
                var physicalDevice = _portNameToDeviceMap[portName].OfType<OrcaHandsetDevHost>().SingleOrDefault();
                if (physicalDevice != null)
                {
                    // Unsubscribed before the removal event, so no further OPM changes from this
                    // host reach physicalDevice_PropertyChanged.
                    physicalDevice.PropertyChanged -= physicalDevice_PropertyChanged; // Go UN-subscribe to child OPM arrivals/removals
                    Logger.Trace("Removing Orca physical device host...");
                    _orcaRemovedEvent(this, physicalDevice);
                }
                _orcaDevHostMap.Remove(portName);
                physicalDevice.Dispose();
                _portNameToDeviceMap.Remove(portName);
            }
        }

        /// <summary>
        /// UpdateWifi returning true means the device answered; an error code of 0 is success, and
        /// any other code is only logged. In both cases the host is reset. A false return is
        /// treated as a timeout, and the host is disposed.
        /// </summary>
        private void RunWifiUpdate(OrcaHandsetDevHost devHost)
        {
            Logger.Debug("Running Wifi update...");
            Int32 updateError;
            if (devHost.UpdateWifi(out updateError))
            {
                if (updateError == 0)
                {
                    Logger.Debug("Wifi update successful.");
                }
                else
                {
                    Logger.Warn("Wifi update failed with error code {0}", updateError);
                }
                // Reset the device so that the bootloader checks for new firmware
                devHost.Reset();
            }
            else
            {
                Logger.Warn("Wifi update timed out! Disposing device.");
                // Disconnect the physical device
                devHost.Dispose();
            }
        }

        #region opm auto connection stuff
        private void physicalDevice_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Only changes of IsOPMConnected are handled. The host's ConnectionPathID, cast to
            // string, is matched against the stream ConnectionString to find the stream and the
            // object list.
            if(e.PropertyName == "IsOPMConnected")
            {
                OrcaHandsetDevHost dev = (OrcaHandsetDevHost)sender;

                string cxnString = (string)dev.ConnectionPathID;

                // The message stream is not stored per host, so it is looked up again from the
                // stream discovery source.
                ISCFBinaryMsgStream msgStream = _msgStreamDisco.GetAvailableItems().FirstOrDefault(m => m.ConnectionString == cxnString);

                if(dev.IsOPMConnected)
                {
                    Logger.Trace("Creating Orca OPM device interface...");
                    OrcaOPMDevInterface opmInt = new OrcaOPMDevInterface(msgStream);
                    opmInt.SetModelInfo(dev.DeviceType.ToString().Replace('_', '-'));
                    _portNameToDeviceMap[cxnString].Add(opmInt);
                    _opmHelper.AddItem(opmInt);
                }
                else
                {
                    if (_portNameToDeviceMap.ContainsKey(cxnString))
                    {
                        // The OPM is taken out of the port's list as well as the helper, so a
                        // later plug-in adds a fresh interface to the list.
                        var opmInt = _portNameToDeviceMap[cxnString].OfType<IOPMDeviceInterface>().FirstOrDefault();
                        if(opmInt != null)
                        {
                            _portNameToDeviceMap[cxnString].Remove(opmInt);
                        }
                        _opmHelper.RemoveItem(opmInt);
                    }
                }
            }
        }
        #endregion

        #region OrcaPhysicalDeviceDiscovery Members

        /// <summary>
        /// Linear search over every port's list by reference equality. It returns the host of the
        /// first port whose list holds devInt, or null if none does. The host itself is also in its
        /// list, so passing a host finds that host.
        /// </summary>
        public OrcaHandsetDevHost TryFindHandset(IDeviceInterface devInt)
        {
            OrcaHandsetDevHost orcaDev = null;
            foreach (string portName in _portNameToDeviceMap.Keys)
            {
                if (_portNameToDeviceMap[portName].FirstOrDefault(o => o == devInt) != null)
                {
                    _orcaDevHostMap.TryGetValue(portName, out orcaDev);
                    if (orcaDev != null)
                    {
                        break;
                    }
                }
            }
            return orcaDev;
        }
        #endregion

        #region IDiscovery<IOPMDeviceInterface> Members

        /// <summary>
        /// Each OPM discovery member forwards to _opmHelper, which owns the items and events.
        /// </summary>
        IEnumerable<IOPMDeviceInterface> IDiscovery<IOPMDeviceInterface>.GetAvailableItems()
        {
            return _opmHelper.GetAvailableItems();
        }

        event EventHandler45<IOPMDeviceInterface> IDiscovery<IOPMDeviceInterface>.ItemArrived
        {
            add { _opmHelper.ItemArrived += value; }
            remove { _opmHelper.ItemArrived -= value; }
        }

        event EventHandler45<IOPMDeviceInterface> IDiscovery<IOPMDeviceInterface>.ItemRemoved
        {
            add { _opmHelper.ItemRemoved += value;}
            remove { _opmHelper.ItemRemoved -= value;}
        }


        #endregion

        /// <summary>
        /// Disposes every IDisposable in each port list, hosts included, without raising any
        /// removal event, then empties the lists and the map.
        /// </summary>
        public void Dispose()
        {
            foreach(var objList in _portNameToDeviceMap.Values)
            {
                foreach(var disposable in objList.OfType<IDisposable>())
                {
                    disposable.Dispose();
                }
                objList.Clear();
            }
            _portNameToDeviceMap.Clear();
        }

        #region IDiscovery<IMicroscopeDevInterface> Members

        /// <summary>
        /// Microscope discovery forwards to _micHelper, which holds both the PCM and the BTM
        /// interfaces.
        /// </summary>
        IEnumerable<IMicroscopeDevInterface> IDiscovery<IMicroscopeDevInterface>.GetAvailableItems()
        {            
            return _micHelper.GetAvailableItems();
        }        

        event EventHandler45<IMicroscopeDevInterface> IDiscovery<IMicroscopeDevInterface>.ItemArrived
        {
            add { _micHelper.ItemArrived += value; }
            remove { _micHelper.ItemArrived -= value; }
        }        

        event EventHandler45<IMicroscopeDevInterface> IDiscovery<IMicroscopeDevInterface>.ItemRemoved
        {
            add { _micHelper.ItemRemoved += value; }
            remove { _micHelper.ItemRemoved -= value; }
        }
        #endregion
        #region IDiscovery<OrcaHandsetDevHost> Members

        /// <summary>
        /// Returns a copied array, so callers can enumerate it while hosts are added or removed.
        /// </summary>
        IEnumerable<OrcaHandsetDevHost> IDiscovery<OrcaHandsetDevHost>.GetAvailableItems()
        {
            return _orcaDevHostMap.Values.ToArray();
        }

        /// <summary>
        /// Starts as an empty delegate so it can be invoked directly; subscribers are added through
        /// the explicit event below.
        /// </summary>
        private EventHandler45<OrcaHandsetDevHost> _orcaArrivedEvent = (c, d) => { };
        event EventHandler45<OrcaHandsetDevHost> IDiscovery<OrcaHandsetDevHost>.ItemArrived
        {
            add { _orcaArrivedEvent += value; }
            remove { _orcaArrivedEvent -= value; }
        }

        private EventHandler45<OrcaHandsetDevHost> _orcaRemovedEvent = (c, d) => { };
        event EventHandler45<OrcaHandsetDevHost> IDiscovery<OrcaHandsetDevHost>.ItemRemoved
        {
            add { _orcaRemovedEvent += value; }
            remove { _orcaRemovedEvent -= value; }
        }

        #endregion
    }
}
