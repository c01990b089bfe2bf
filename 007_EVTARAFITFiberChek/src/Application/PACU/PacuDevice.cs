/*
 * Wraps a Wi-Fi adapter's device host behind IPacuDevice; each member reads from or forwards to
 * the host. The host's change notices are relayed to listeners of this object. Battery level,
 * connection type and the two auto-off times pass through under their own names. A firmware
 * version change is renamed to CurrentFirmwareVersion, the property that reads it, and no other
 * host property is relayed.
 */
namespace EVTARA.FIT.FiberChek.Application.PACU
{
    #region Using Directives
    using System;
    using System.ComponentModel;

    using ORCA;
    using SmartClassFiber;
    using Communication;
    #endregion Using Directives

    /// <summary>
    /// The Wi-Fi adapter over its SCF device host: identity, firmware, battery and power options as the host reports them.
    /// </summary>
    public class PacuDevice : IPacuDevice
    {
        private PacuDeviceHost _host;

        public PacuDevice(PacuDeviceHost host)
        {
            _host = host;
            _host.PropertyChanged += host_PropertyChanged;
        }

        public PacuDeviceHost DeviceHost
        {
            get { return _host; }
        }

        private void host_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Names outside these cases raise nothing here, so BatteryLevelVolts, BatteryStatus
            // and the identity properties get no change notice from this object.
            switch (e.PropertyName)
            {
                case "BatteryLevel":
                case "ConnectionType":
                case "AutoOffOnBattery":
                case "AutoOffOnPower":
                    NotifyPropertyChanged(e.PropertyName);
                    break;
                case "FirmwareVersion":
                    // Renamed because this class exposes the host's FirmwareVersion as
                    // CurrentFirmwareVersion.
                    NotifyPropertyChanged("CurrentFirmwareVersion");
                    break;
            }
        }

        public string DisplayName
        {
            get { return _host.Model; }
        }

        public string SerialNumber
        {
            get { return _host.SerialNumber; }
        }

        public string Label
        {
            get { return _host.Label; }
        }

        public string HardwareVersion
        {
            get { return _host.GetHardwareVersion(); }
        }

        public string HardwareAssembly
        {
            get { return _host.GetHardwareAssembly(); }
        }

        public ConnectionType ConnectionType
        {
            get { return _host.ConnectionType; }
        }

        public Version CurrentFirmwareVersion
        {
            get { return _host.FirmwareVersion; }
        }

        public Version LatestFirmwareVersion
        {
            get { return _host.LatestFirmwareVersion; }
        }

        public FirmwareResult UpdateFirmware()
        {
            // Returns the host's result unchanged; no reset follows from here.
            return _host.UpdateFirmware();
        }

        public void Reset()
        {
            _host.Reset();
        }

        public int BatteryLevel
        {
            get { return _host.BatteryLevel; }
        }

        public double BatteryLevelVolts
        {
            get { return _host.BatteryLevelVolts; }
        }

        public BatteryStatus? BatteryStatus
        {
            // Charge state and health are combined by the same converter the handset uses; the
            // result may be null.
            get { return BatteryStatusConverter.FromDevice(_host.BatteryChargeState, _host.BatteryHealth); }
        }

        public AutoOffTime? AutoOffOnBattery
        {
            get { return _host.AutoOffOnBattery; }
            set { _host.AutoOffOnBattery = value; }
        }

        public AutoOffTime? AutoOffOnPower
        {
            get { return _host.AutoOffOnPower; }
            set { _host.AutoOffOnPower = value; }
        }

        public event PropertyChangedEventHandler PropertyChanged;

        private void NotifyPropertyChanged(string propertyName)
        {
            // Copying the handler to a local keeps the check and the call on the same delegate if
            // a listener unsubscribes in between.
            var handler = PropertyChanged;
            if (handler != null)
            {
                handler(this, new PropertyChangedEventArgs(propertyName));
            }
        }
    }
}
