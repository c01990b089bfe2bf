/*
 * Follows the first device in the manager's available-device list and exposes, for binding,
 * whether one is there, whether it is reached over IP or Wi-Fi, and its battery as a percentage
 * and as bars. Each change to the list picks the first device again. The Device setter moves the
 * device-change subscription from the old device to the new one and announces the three bound
 * properties. After that, the device's ConnectionType and BatteryLevel changes are passed on as
 * notifications.
 */
namespace EVTARA.FIT.FiberChek.Application.PACU
{
    #region Using Directives
    using System.Collections.Specialized;
    using System.ComponentModel;
    using System.Linq;

    using Communication;
    #endregion Using Directives

    /// <summary>
    /// The toolbar's Wi-Fi adapter indicator: shown while an adapter is connected, with its Wi-Fi state and battery
    /// (the percentage, -1 when unknown, and as 0 to 5 bars).
    /// </summary>
    public class PacuIndicatorVM : INotifyPropertyChanged
    {
        private IPacuDeviceManager _deviceMgr;
        private IPacuDevice _device;

        public PacuIndicatorVM(IPacuDeviceManager deviceMgr)
        {
            _deviceMgr = deviceMgr;
            ((INotifyCollectionChanged)_deviceMgr.AvailableDevices).CollectionChanged += availableDevices_CollectionChanged;
            Device = _deviceMgr.AvailableDevices.FirstOrDefault();
        }

        private void availableDevices_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            Device = _deviceMgr.AvailableDevices.FirstOrDefault();
        }

        private IPacuDevice Device
        {
            set
            {
                // Picking the same device again does nothing, so its handler is never attached
                // twice.
                if (_device == value)
                {
                    return;
                }
                if (_device != null)
                {
                    // Unhooking the old device stops its later changes from reaching this
                    // indicator.
                    _device.PropertyChanged -= device_PropertyChanged;
                }
                _device = value;
                if (_device != null)
                {
                    _device.PropertyChanged += device_PropertyChanged;
                }
                NotifyPropertyChanged("IsConnected");
                NotifyPropertyChanged("IsWifiConnected");
                NotifyPropertyChanged("BatteryLevel");
            }
        }

        private void device_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            switch (e.PropertyName)
            {
                case "ConnectionType":
                    NotifyPropertyChanged("IsWifiConnected");
                    break;
                case "BatteryLevel":
                    NotifyPropertyChanged("BatteryLevel");
                    break;
            }
        }

        public bool IsConnected
        {
            get { return _device != null; }
        }

        /// <summary>
        /// True when the adapter is reached over the network rather than USB.
        /// </summary>
        public bool IsWifiConnected
        {
            // Either flag is enough; a connection type with neither flag, or no device at all,
            // gives false.
            get { return _device != null && (_device.ConnectionType.HasFlag(ConnectionType.IP) || _device.ConnectionType.HasFlag(ConnectionType.Wifi)); }
        }

        public int BatteryValue
        {
            get { return _device != null ? _device.BatteryLevel : -1; }
        }

        /// <summary>
        /// One bar for each started fifth of the charge.
        /// </summary>
        public BatteryLevel BatteryLevel
        {
            get
            {
                int percent = BatteryValue;
                // This covers both no device (-1) and a flat battery.
                if (percent <= 0)
                {
                    return BatteryLevel._0Bars;
                }
                // Values above 100 are clamped, then rounded up to whole fifths: 1 gives (1+19)/20
                // = 1, 20 gives 39/20 = 1, 21 gives 40/20 = 2, and 100 or 150 gives 119/20 = 5.
                return (BatteryLevel)((System.Math.Min(percent, 100) + 19) / 20);
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;

        private void NotifyPropertyChanged(string propertyName)
        {
            // The handler is copied to a local first, so one removed on another thread between the
            // null test and the call cannot leave a null delegate to invoke.
            var handler = PropertyChanged;
            if (handler != null)
            {
                handler(this, new PropertyChangedEventArgs(propertyName));
            }
        }
    }
}
