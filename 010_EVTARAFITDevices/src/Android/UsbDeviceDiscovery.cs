/*
 * Turns Android's USB device list into arrival and removal events by polling it every 250 ms and
 * comparing it with the devices already known. One static inner discoverer does the polling for
 * every instance. Each public instance subscribes to it and passes on only devices whose vendor
 * and product IDs are in its own set, or every device when no set was given. Nothing is polled
 * until the static Start is called. The inner discoverer raises its events on a dedicated queue
 * thread, not on the timer thread.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using Android.Hardware.Usb;
using Android.Content;
using Android.App;
using EVTARA.FIT.Communication.Discovery;
using EVTARA.FIT.DotNetCommons.Threading;
using System.Threading;
using System.Timers;
using EVTARA.FIT.Logging;
using Timer = System.Timers.Timer;

namespace EVTARA.FIT.Devices.Android
{
    public class UsbDeviceDiscovery : IDiscovery<UsbDevice>
    {
        /// <summary>
        /// Shared poller whose known-device table is keyed by DeviceName, through the selector
        /// passed to the base constructor; the outer class holds its one instance in a static
        /// field.
        /// </summary>
        private class DiscoveryImpl : DiscoveryBase<UsbDevice, string>
        {
            private UsbManager _usbManager;
            private Timer _pollTimer;
            // Devices come and go in order on a thread of their own: a device that restarts is back while its removal
            // still waits on its lost connection, and its arrival must not take the stream that removal then disposes.
            private IThreadMarshaller _events = new ThreadProcQueueThreadMarshaller("UsbDeviceDiscovery");
            /// <summary>
            /// Set by Start; until then PreviewGetAvailableItems skips polling, so nothing is
            /// picked up from the device list before Start.
            /// </summary>
            private bool _started;
            private ILogger Logger = LoggingService.GetLogger(typeof(DiscoveryImpl));

            public DiscoveryImpl() : base(d => d.DeviceName)
            {
                _usbManager = UsbDeviceDiscovery.UsbManager;
                // System.Timers.Timer raises Elapsed on thread-pool threads, so ticks can overlap
                // each other and calls from GetAvailableItems; that is why PollForDevices takes
                // the lock.
                _pollTimer = new Timer(250d);
                _pollTimer.Elapsed += PollForDevices;
            }

            public void Start()
            {
                _pollTimer.Start();
                _started = true;
                
                // Polls once right away, so devices already plugged in are known without waiting
                // for the first 250 ms tick.
                PollForDevices(null, null);
            }

            private void PollForDevices(object sender, ElapsedEventArgs e)
            {
                lock (_lock)
                {
                    var deviceList = _usbManager.DeviceList;
                    // With nothing attached and nothing known there is nothing to compare.
                    if (deviceList.Count == 0 && Items.Count == 0)
                        return;

                    // DeviceList keys are device names, and Items keys come from the DeviceName
                    // selector. Example: DeviceList {A, B} and Items {B, C} give C to remove and A
                    // to add, and B is left alone. ToArray fixes both lists before RemoveItem and
                    // AddItem change Items while they are enumerated.
                    var devicesToAdd = deviceList.Keys.Except(Items.Keys).ToArray();
                    var devicesToRemove = Items.Keys.Except(deviceList.Keys).ToArray();

                    foreach (var portName in devicesToRemove)
                    {
                        var device = Items[portName];
                        
                        Logger.Debug("USB device removed: {0} - VID_{1:X4}&PID_{2:X4}", 
                                     portName, device.VendorId, device.ProductId);
                        
                        RemoveItem(device);
                    }

                    foreach (var portName in devicesToAdd)
                    {
                        var device = deviceList[portName];
                        // A device without permission is not added and stays absent from Items, so
                        // every tick checks it again until permission is granted or it is
                        // unplugged.
                        if (_usbManager.HasPermission(device))
                        {
                            Logger.Debug("USB device arrived: {0} - VID_{1:X4}&PID_{2:X4}", 
                                         portName, device.VendorId, device.ProductId);
                            
                            AddItem(device);
                        }
                    }
                }
            }

            /// <summary>
            /// Runs a synchronous poll so the listed items match the current device list, but only
            /// after Start.
            /// </summary>
            protected override void PreviewGetAvailableItems()
            {
                if (_started)
                    PollForDevices(null, null);
            }

            protected override void OnItemArrived(UsbDevice item)
            {
                // Queues the base notification on the marshaller's thread instead of raising it
                // here on the polling thread inside the lock.
                Action<UsbDevice> doOnItem = d => base.OnItemArrived(d);
                _events.InvokeAsync(doOnItem, item);
            }

            protected override void OnItemRemoved(UsbDevice item)
            {
                Action<UsbDevice> doOnItem = d => base.OnItemRemoved(d);
                _events.InvokeAsync(doOnItem, item);
            }
        }

        #region Fields

        /// <summary>
        /// One poller shared by every instance, created by the first constructor call or by Start,
        /// whichever comes first.
        /// </summary>
        static DiscoveryImpl _DiscoveryImpl;

        /// <summary>
        /// Null when no IDs were given, which lets every device through PassesFilter.
        /// </summary>
        ISet<HardwareID> _validHardwareIDs;

        static UsbManager _UsbManager;
        Func<UsbDevice, bool> _filterFunc;
                
        #endregion

        #region Initialization

        public UsbDeviceDiscovery(IEnumerable<HardwareID> validHardwareIDs = null)
        {
            if (validHardwareIDs != null)
                _validHardwareIDs = new HashSet<HardwareID>(validHardwareIDs);
            
            _filterFunc = PassesFilter;
            
            if (_DiscoveryImpl == null)
                _DiscoveryImpl = new DiscoveryImpl();

            // The static poller holds these handlers, and through them this instance, until
            // Dispose removes them.
            _DiscoveryImpl.ItemArrived += discoveryImpl_ItemArrived;
            _DiscoveryImpl.ItemRemoved += discoveryImpl_ItemRemoved;
        }
        
        /// <summary>
        /// Nothing is discovered until this is called; instances built earlier are already attached
        /// to the same poller and start receiving events from then on.
        /// </summary>
        public static void Start()
        {
            if (_DiscoveryImpl == null)
                _DiscoveryImpl = new DiscoveryImpl();

            _DiscoveryImpl.Start();
        }

        #endregion

        public event EventHandler45<UsbDevice> ItemArrived;
        public event EventHandler45<UsbDevice> ItemRemoved;

        public IEnumerable<UsbDevice> GetAvailableItems()
        {
            // Filters the shared poller's list by this instance's IDs and returns an array
            // snapshot.
            return _DiscoveryImpl.GetAvailableItems().Where(_filterFunc).ToArray();
        }

        void discoveryImpl_ItemArrived(object sender, UsbDevice e)
        {
            // Every instance sees every event of the shared poller, so each one applies its own
            // filter here.
            if (ItemArrived != null && PassesFilter(e))
                ItemArrived(this, e);
        }

        void discoveryImpl_ItemRemoved(object sender, UsbDevice e)
        {
            if (ItemRemoved != null && PassesFilter(e))
                ItemRemoved(this, e);
        }

        bool PassesFilter(UsbDevice device)
        {
            if (_validHardwareIDs == null)
                return true;

            // Matches on vendor and product ID only and relies on HardwareID equality within the
            // set.
            var hid = new HardwareID(device.VendorId, device.ProductId);
            return _validHardwareIDs.Contains(hid);
        }

        /// <summary>
        /// Detaches from the shared poller only; polling goes on for other instances.
        /// </summary>
        public void Dispose()
        {
            _DiscoveryImpl.ItemArrived -= discoveryImpl_ItemArrived;
            _DiscoveryImpl.ItemRemoved -= discoveryImpl_ItemRemoved;
        }

        public static UsbManager UsbManager
        {
            get
            {
                // Fetched once from the application context on first use and reused after that;
                // the poller's constructor reads it.
                if (_UsbManager == null)
                    _UsbManager = (UsbManager)Application.Context.GetSystemService(Context.UsbService);

                return _UsbManager;
            }
        }
    }
}
