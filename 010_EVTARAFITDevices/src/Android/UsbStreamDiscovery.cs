/*
 * Opens one UsbStream per attached USB device reported by a UsbDeviceDiscovery and announces the
 * streams through two pairs of arrival and removal events: one pair typed as UsbStream and one as
 * IMessageStream<byte[]>. Streams live in a static table keyed by device name and shared by all
 * instances, so two instances watching the same device get the same stream. Each instance tracks
 * separately which device names it has announced. A stream leaves the table when its device is
 * removed or when the stream disposes itself, and either path can raise the removed events.
 */
using System;
using System.Linq;
using System.Linq.Expressions;
using System.Collections.Generic;

using Android.Hardware.Usb;

using EVTARA.FIT.Communication;
using EVTARA.FIT.Communication.Android;
using EVTARA.FIT.Communication.Discovery;
using EVTARA.FIT.Communication.Streams;
using EVTARA.FIT.Logging;

namespace EVTARA.FIT.Devices.Android
{
    public class UsbStreamDiscovery : IDiscovery<UsbStream>, IDiscovery<IMessageStream<byte[]>>
    {
        static readonly ILogger Logger;

        UsbDeviceDiscovery _usbComPortDisco;
        /// <summary>
        /// Device names this instance has announced as arrived, so a device reported twice is
        /// announced only once per instance.
        /// </summary>
        ISet<string> _availableCOMPorts;
        Func<UsbDevice, UsbStream> _streamFactoryFunc;

        /// <summary>
        /// Process-wide map from device name to its stream and hardware ID, guarded by _SLock and
        /// read by GetHardwareID.
        /// </summary>
        static readonly IDictionary<string, Tuple<UsbStream, HardwareID>> _Items;
        static readonly object _SLock;

        /// <summary>
        /// Backing handlers for the explicit IMessageStream&lt;byte[]&gt; events, raised right
        /// after the UsbStream events on each arrival and removal.
        /// </summary>
        EventHandler45<IMessageStream<byte[]>> _itemArrived, _itemRemoved;
        
        static UsbStreamDiscovery()
        {
            Logger = LoggingService.GetLogger(typeof(UsbStreamDiscovery));
            _Items = new Dictionary<string, Tuple<UsbStream, HardwareID>>();
            _SLock = new object();
            UseByteArrayPool = true;
        }

        /// <summary>
        /// Applies only to streams created after it is set; existing streams keep the value they
        /// were given.
        /// </summary>
        public static bool UseByteArrayPool { get; set; }

        /// <summary>
        /// Returns the table's stream for the device name if one exists. Otherwise it builds one
        /// with the factory, records it together with the device's vendor and product IDs, and
        /// returns it. An existing entry wins even when a different factory is passed.
        /// </summary>
        UsbStream GetStream(UsbDevice device, Func<UsbDevice, UsbStream> streamFactoryFunc)
        {
            lock (_SLock)
            {
                var portName = device.DeviceName;
                if (_Items.ContainsKey(portName))
                    return _Items[portName].Item1;

                var newStream = streamFactoryFunc(device);
                newStream.UseByteArrayPool = UseByteArrayPool;
                // Lets a stream that disposes itself remove its own table entry through
                // stream_Disposed.
                newStream.Disposed += stream_Disposed;
                
                _Items.Add(portName, new Tuple<UsbStream, HardwareID>(newStream, new HardwareID(device.VendorId, device.ProductId)));
                return newStream;
            }
        }

        /// <summary>
        /// Runs only when a stream is disposed outside RemoveStream. It drops the entry found by
        /// ConnectionString, which must equal the device-name key for the lookup to succeed, then
        /// raises both removed events.
        /// </summary>
        void stream_Disposed(object sender, EventArgs e)
        {
            var stream = (UsbStream) sender;
            var portName = stream.ConnectionString;
            
            RemoveStream(portName);
            Logger.Debug("UsbDevice disposed: " + portName);

            if (ItemRemoved != null)
                ItemRemoved(this, stream);
            if (_itemRemoved != null)
                _itemRemoved(this, stream);
        }

        void RemoveStream(string portName)
        {
            lock (_SLock)
            {
                if (_Items.ContainsKey(portName))
                {
                    var stream = _Items[portName].Item1;
                
                    // Unsubscribing before Dispose keeps stream_Disposed from running again for a
                    // stream this method is already removing.
                    stream.Disposed -= stream_Disposed;
                    _Items.Remove(portName);

                    if (stream != null && !stream.IsDisposed)
                        stream.Dispose();
                }
            }
        }

        /// <summary>
        /// Returns default(HardwareID) for a name with no stream in the table, including after that
        /// stream was removed.
        /// </summary>
        public static HardwareID GetHardwareID(string portName)
        {
            lock (_SLock)
            {
                if (_Items.ContainsKey(portName))
                    return _Items[portName].Item2;

                return default(HardwareID);
            }
        }

        /// <summary>
        /// Throws ArgumentNullException for a null factory; the hardware ID list goes to the inner
        /// discovery, where null accepts every device.
        /// </summary>
        public UsbStreamDiscovery(IEnumerable<HardwareID> validHardwareIDs, Func<UsbDevice, UsbStream> streamFactoryFunc)
        {
            if (streamFactoryFunc == null)
                throw new ArgumentNullException("streamFactoryFunc");

            _streamFactoryFunc = streamFactoryFunc;

            _availableCOMPorts = new HashSet<string>();

            _usbComPortDisco = new UsbDeviceDiscovery(validHardwareIDs);
            // No listeners can be attached yet, so devices present now are opened but their events
            // reach no one; callers find them through GetAvailableItems. A later arrival event for
            // the same device is ignored by the _availableCOMPorts check.
            foreach (var device in _usbComPortDisco.GetAvailableItems())
                TryAddDevice(device);
            
            _usbComPortDisco.ItemArrived += usbComPortDisco_ItemArrived;
            _usbComPortDisco.ItemRemoved += usbComPortDisco_ItemRemoved;
        }

        void usbComPortDisco_ItemArrived(object sender, UsbDevice d)
        {
            TryAddDevice(d);            
        }

        void usbComPortDisco_ItemRemoved(object sender, UsbDevice d)
        {
            TryRemoveDevice(d);
        }

        void TryAddDevice(UsbDevice device)
        {
            var stream = GetStream(device, _streamFactoryFunc);

            // Only the first arrival for a name opens the stream and raises events; a repeated
            // arrival just fetches the stored stream.
            if (_availableCOMPorts.Add(device.DeviceName))
            {                
                Logger.Debug("UsbDevice arrived: " + device.DeviceName);
                stream.Open();
                
                if (ItemArrived != null)
                    ItemArrived(this, stream);
                if (_itemArrived != null)
                    _itemArrived(this, stream);
            }
        }

        /// <summary>
        /// Raises the removed events only if this instance had announced the device, then disposes
        /// and drops the stream either way.
        /// </summary>
        void TryRemoveDevice(UsbDevice device)
        {
            var portName = device.DeviceName;
            var stream = GetStream(device, _streamFactoryFunc);

            if (stream != null && _availableCOMPorts.Remove(portName))
            {
                Logger.Debug("UsbDevice removed: " + portName);

                if (ItemRemoved != null)
                    ItemRemoved(this, stream);
                if (_itemRemoved != null)
                    _itemRemoved(this, stream);
            }

            RemoveStream(portName);
        }

        public IEnumerable<UsbStream> GetAvailableItems()
        {
            UsbStream[] ret = null;
            // Maps each available device to its stream under _SLock and creates streams for
            // devices that have none yet; those new streams are not opened here.
            lock (_SLock)
                ret = _usbComPortDisco.GetAvailableItems().Select(d => GetStream(d, _streamFactoryFunc)).Where(s => s != null).ToArray();

            return ret;
        }

        // NOTE: The idea here is that the device is making itself available, not that actual communication can begin
        public event EventHandler45<UsbStream> ItemArrived;
        public event EventHandler45<UsbStream> ItemRemoved;

        /// <summary>
        /// Detaches from and disposes the inner discovery; streams in the static table are not
        /// disposed.
        /// </summary>
        public void Dispose()
        {
            _usbComPortDisco.ItemArrived -= usbComPortDisco_ItemArrived;
            _usbComPortDisco.ItemRemoved -= usbComPortDisco_ItemRemoved;
            _usbComPortDisco.Dispose();
        }

        #region IDiscovery<IMessageStream<byte[]>>

        /// <summary>
        /// Returns the same UsbStream array as the public method.
        /// </summary>
        IEnumerable<IMessageStream<byte[]>> IDiscovery<IMessageStream<byte[]>>.GetAvailableItems()
        {
            return GetAvailableItems();
        }

        event EventHandler45<IMessageStream<byte[]>> IDiscovery<IMessageStream<byte[]>>.ItemArrived
        {
            add { _itemArrived += value; }
            remove { _itemArrived -= value; }
        }

        event EventHandler45<IMessageStream<byte[]>> IDiscovery<IMessageStream<byte[]>>.ItemRemoved
        {
            add { _itemRemoved += value; }
            remove { _itemRemoved -= value; }
        }

        #endregion
    }
}
