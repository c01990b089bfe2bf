/*
 * Edits the two nullable auto-off times of a Wi-Fi adapter. Load reads them once, on a thread-pool
 * thread, into both the bound properties and a snapshot of what was read. It then clears IsLoading
 * and sets IsLoaded. CommitChanges writes only after that, and only the values that are set and
 * differ from the snapshot. The protected constructor sets up no device, and the virtual Supports,
 * read and write members let a subclass change what is offered and how it is read and written.
 */
namespace EVTARA.FIT.FiberChek.Application.PACU
{
    #region Using Directives
    using System.Threading;

    using Applications;
    using Applications.Events;
    using Applications.Setup;
    using DotNetCommons;
    using Logging;
    using SmartClassFiber;
    #endregion Using Directives

    /// <summary>
    /// The Wi-Fi adapter's device settings page: when it turns itself off, on battery and plugged in.
    /// Read from the device on load (off the caller's thread); what changed is written back on commit.
    /// </summary>
    public class PowerSettingsSetup : SetupGroup
    {
        private IPacuDevice _device;
        private ObservableProperty<AutoOffTime?> _autoOffOnBattery, _autoOffOnPower;
        /// <summary>
        /// The values as read from the device; WriteToDevice compares the edits against them to
        /// skip unchanged ones.
        /// </summary>
        protected AutoOffTime? _loadedAutoOffOnBattery, _loadedAutoOffOnPower;

        public PowerSettingsSetup(IPacuDevice device, IEventScope eventScope, ILoggerFactory loggerFactory)
            : this(eventScope, loggerFactory)
        {
            _device = device;
        }

        protected PowerSettingsSetup(IEventScope eventScope, ILoggerFactory loggerFactory)
            : base((LocalizedString)"Device Settings", eventScope, loggerFactory, MiscUtils.FullName(EventIDs.Window.DeviceSetupPreviewClosed),
                MiscUtils.FullName(EventIDs.Window.DeviceSetupClosed))
        {
            // The names given are those of the public properties, so the change notifications
            // match what views bind to.
            _autoOffOnBattery = new ObservableProperty<AutoOffTime?>(this, "AutoOffOnBattery", NotifyPropertyChanged);
            _autoOffOnPower = new ObservableProperty<AutoOffTime?>(this, "AutoOffOnPower", NotifyPropertyChanged);
        }

        public virtual bool SupportsAutoOff
        {
            get { return true; }
        }

        public virtual bool SupportsDateTime
        {
            get { return false; }
        }

        public virtual bool SupportsScreensaver
        {
            get { return false; }
        }

        public AutoOffTime? AutoOffOnBattery
        {
            get { return _autoOffOnBattery.Value; }
            set { _autoOffOnBattery.Value = value; }
        }

        public AutoOffTime? AutoOffOnPower
        {
            get { return _autoOffOnPower.Value; }
            set { _autoOffOnPower.Value = value; }
        }

        public override void Load()
        {
            // A second call while reading or after reading does nothing, so the device is read
            // only once.
            if (IsLoaded || IsLoading)
            {
                return;
            }
            IsLoading = true;
            // The property setters in ReadFromDevice run on this pool thread, not on the caller's.
            ThreadPool.QueueUserWorkItem(o =>
            {
                ReadFromDevice();
                IsLoading = false;
                IsLoaded = true;
            });
        }

        protected virtual void ReadFromDevice()
        {
            // The chained assignment puts the same device reading into the edited value and the
            // snapshot.
            AutoOffOnBattery = _loadedAutoOffOnBattery = _device.AutoOffOnBattery;
            AutoOffOnPower = _loadedAutoOffOnPower = _device.AutoOffOnPower;
        }

        public override void CommitChanges()
        {
            // A commit before the background read has finished writes nothing.
            if (IsLoaded)
            {
                WriteToDevice();
            }
        }

        protected virtual void WriteToDevice()
        {
            // A null value is never written, and a value changed and then set back to what was
            // read is skipped too.
            if (AutoOffOnBattery.HasValue && AutoOffOnBattery != _loadedAutoOffOnBattery)
            {
                _device.AutoOffOnBattery = AutoOffOnBattery;
            }
            if (AutoOffOnPower.HasValue && AutoOffOnPower != _loadedAutoOffOnPower)
            {
                _device.AutoOffOnPower = AutoOffOnPower;
            }
        }
    }
}
