/*
 * Adapts a PowerChekDeviceHost to the OPM device model. It turns the host's freeze, unfreeze,
 * store and delete notifications into its own state and events, maps host modes to display units,
 * and exposes tip, label and calibration operations as commands. Stored tips load lazily: the
 * first read of StoredTips starts a background fetch, and the results are added on the marshalled
 * thread before TipsInitialized turns true and raises a property change, which PowerChekTipSetup
 * waits for. Writing tips through SetStoredTips replaces the whole tip list on the host and then
 * reloads the local collection from it. Frozen state combines the host's freeze flag with whether
 * polling is stopped.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Threading;

using EVTARA.FIT.DotNetCommons;
using EVTARA.FIT.DotNetCommons.Threading;
using EVTARA.FIT.Communication;
using EVTARA.FIT.Applications;
using EVTARA.FIT.Logging;
using EVTARA.FIT.Applications.Commanding;
using EVTARA.FIT.Applications.Events;
using EVTARA.FIT.USBPowerMeter;

namespace EVTARA.FIT.FiberChek.Application.OPM
{
    public class PowerChekDevice : OPMDevice, IPowerChekDevice, IOPMDevice
    {
        /// <summary>
        /// Same object passed to the base constructor, kept with its concrete type for the
        /// PowerChek-only members.
        /// </summary>
        private PowerChekDeviceHost _pckDevice;
        /// <summary>
        /// Two independent sources of frozen readings. AreReadingsFrozen is recomputed as their OR
        /// whenever either changes, so a host that unfreezes while polling is stopped still reports
        /// frozen.
        /// </summary>
        private bool _isPollingStopped;
        private bool _isDeviceFrozen;
        /// <summary>
        /// Backing delegates for the overridden ValueStored and ValueDeleted events; host
        /// notifications are re-raised through them with this object as sender.
        /// </summary>
        private EventHandler<EventArgs<IReadingValues>> _valueStoredDelegate;
        private EventHandler _valueDeletedDelegate;

        IThreadMarshaller _threadMarshaller;

        CATActionCommand<int> _setSelectedTipIndexCmd;
        CATActionCommand<IEnumerable<StoredTip>> _setStoredTipsCmd;
        /// <summary>
        /// Mutable list behind the read-only StoredTips view. BeginInitializeTips fills it and
        /// SetStoredTipsImpl rebuilds it.
        /// </summary>
        ObservableCollection<StoredTip> _storedTips;
        ReadOnlyObservableCollection<StoredTip> _readOnlyStoredTips;
        /// <summary>
        /// _tipInitBegun is set once a load is queued and never cleared, so together with
        /// _tipsInitialized it limits the background load to a single run.
        /// </summary>
        bool _tipsInitialized;
        bool _tipInitBegun;
        CATActionCommand _startScreenCalCmd;

        public PowerChekDevice(PowerChekDeviceHost device, ILoggerFactory loggerFactory, IEventScope eventScope, 
							   INotificationService noteSvc, IThreadMarshaller threadMarshaller)
            : base(device, loggerFactory, eventScope, noteSvc )
        {
            _threadMarshaller = threadMarshaller;
            _pckDevice = device;
            // Host events arrive through these handlers, which update the freeze state or re-raise
            // them under this object's event signatures.
            _pckDevice.ReadingsFrozen += device_ReadingsFrozen;
            _pckDevice.ReadingsUnfrozen += device_ReadingsUnfrozen;
            _pckDevice.ValueStored += device_ValueStored;
            _pckDevice.ValueDeleted += device_ValueDeleted;


            _setSelectedTipIndexCmd = new CATActionCommand<int>(this, "SetSelectedTipIndex", SetSelectedTipIndexImpl, CommandLogger);
            _storedTips = new ObservableCollection<StoredTip>();
            _setStoredTipsCmd = new CATActionCommand<IEnumerable<StoredTip>>(this, "SetStoredTips", SetStoredTipsImpl, CommandLogger);
            _startScreenCalCmd = new CATActionCommand(this, "StartScreenCalibration", StartScreenCalImpl, CommandLogger);

            // The initial unit follows the same priority as device_PropertyChanged. Reference mode
            // gives dB before watts mode is checked, so a host in both modes shows dB; a host in
            // neither shows dBm.
            if (_device.IsInRefMode)
            {
                _units.Value = PowerUnits.dB;
            }
            else if (_pckDevice.IsInWattsMode)
            {
                _units.Value = PowerUnits.mW;
            }
            else
            {
                _units.Value = PowerUnits.dBm;
            }
        }

        private void device_ReadingsFrozen(IReadingValues readings)
        {
            _isDeviceFrozen = true;
            AreReadingsFrozen = _isDeviceFrozen || _isPollingStopped;
        }

        private void device_ReadingsUnfrozen()
        {
            _isDeviceFrozen = false;
            AreReadingsFrozen = _isDeviceFrozen || _isPollingStopped;
        }

        private void device_ValueStored(IReadingValues readings)
        {
            if (_valueStoredDelegate != null)
            {
                // Re-raised with this instance as sender so listeners see the OPM device rather
                // than the host.
                _valueStoredDelegate.Invoke(this, new EventArgs<IReadingValues>(readings));
            }
        }

        private void device_ValueDeleted()
        {
            if (_valueDeletedDelegate != null)
            {
                _valueDeletedDelegate.Invoke(this, EventArgs.Empty);
            }
        }

        protected override void StartReadingsImpl()
        {
            // Start and stop availability is toggled as a pair so only one is executable at a
            // time. Restarting clears only the polling half of the freeze state, so a host-side
            // freeze still keeps AreReadingsFrozen true.
            _readingsTimer.Start();
            _startReadings.CanExecuteStrategy.BaseValue = false;
            _stopReadings.CanExecuteStrategy.BaseValue = true;
            _isPollingStopped = false;
            AreReadingsFrozen = _isDeviceFrozen || _isPollingStopped;
        }

        protected override void StopReadingsImpl()
        {
            _readingsTimer.Stop();
            _startReadings.CanExecuteStrategy.BaseValue = true;
            _stopReadings.CanExecuteStrategy.BaseValue = false;
            _isPollingStopped = true;
            AreReadingsFrozen = _isDeviceFrozen || _isPollingStopped;
        }

        public override string DisplayName
        {
            get
            {
                // The generated name is cached without a change notification, so it is built only
                // while the stored name is empty. For example, product number 42 gives
                // "PowerChek‑0042". A missing ProductInfo caches the "????" form until
                // _displayName is set again.
                if (MiscUtils.IsNullOrEmpty(_displayName.Value))
                {
                    string name = "PowerChek‑";
                    if (_pckDevice.ProductInfo != null)
                    {
                        name += string.Format("{0:d4}", _pckDevice.ProductInfo.ProductNumber);
                    }
                    else
                    {
                        name += "????";
                    }
                    _displayName.SetValueWithoutNotify(name);
                }
                return _displayName.Value;
            }
        }

        #region IPckDevice Members

        public override event EventHandler<EventArgs<IReadingValues>> ValueStored
        {
            add { _valueStoredDelegate += value; }
            remove { _valueStoredDelegate -= value; }
        }

        public override event EventHandler ValueDeleted
        {
            add { _valueDeletedDelegate += value; }
            remove { _valueDeletedDelegate -= value; }
        }

        public int SelectedTipIndex
        {
            get { return _pckDevice.SelectedTipIndex; }
        }

        public ICATCommand<int> SetSelectedTipIndex
        {
            get { return _setSelectedTipIndexCmd; }
        }
        #endregion

        /// <summary>
        /// Returns at once if tips are loaded or a load is pending. The host read runs on a
        /// thread-pool thread, while the adds and the TipsInitialized change are marshalled through
        /// _threadMarshaller so collection and property listeners get them on that thread.
        /// </summary>
        public void BeginInitializeTips()
        {
            if (_tipsInitialized || _tipInitBegun)
            {
                return;
            }

            _tipInitBegun = true;
            IList<StoredTip> tips;
            ThreadPool.QueueUserWorkItem(o =>
            {
                _pckDevice.GetStoredTips(out tips);
                _threadMarshaller.Invoke(new Action(() =>
                {
                    foreach (StoredTip tip in tips)
                    {
                        _storedTips.Add(tip);
                    }
                    TipsInitialized = true;
                }));
            });
        }


        public bool TipsInitialized
        {
            get { return _tipsInitialized; }

            private set
            {
                if (_tipsInitialized != value)
                {
                    _tipsInitialized = value;
                    NotifyPropertyChanged("TipsInitialized");
                }
            }
        }

        #region IPowerChekDevice Members

        /// <summary>
        /// The view is created on first access, and that access also starts the tip load, so the
        /// first caller gets an empty collection that fills in later.
        /// </summary>
        public ReadOnlyObservableCollection<StoredTip> StoredTips
        {
            get
            {
                if (_readOnlyStoredTips == null)
                {
                    _readOnlyStoredTips = new ReadOnlyObservableCollection<StoredTip>(_storedTips);
                    BeginInitializeTips();
                }
                return _readOnlyStoredTips;
            }
        }

        /// <summary>
        /// Setting of this command should be initiated by the tips setup group
        /// </summary>
        public ICATCommand<IEnumerable<StoredTip>> SetStoredTips
        {
            get { return _setStoredTipsCmd; }
        }

        /// <summary>
        /// Fixed limit that PowerChekTipSetup.ValidateInputs checks the edited list against.
        /// </summary>
        public int StoredTipCapacity
        {
            get { return 10; }
        }

        public string Label
        {
            get
            {
                return _pckDevice.Label;
            }
        }

        public DateTime ManufacturingDate
        {
            get
            {
                return _pckDevice.ManufacturingDate;
            }
        }

        public string UniqueID
        {
            get
            {
                return _pckDevice.DeviceType + "_" + _pckDevice.Label;
            }
        }

        public ConnectionType ConnectionMode
        {
            get
            {
                return _pckDevice.ConnectionMode;
            }
        }

        public ICATCommand StartScreenCalibration
        {
            get { return _startScreenCalCmd; }
        }

        public void Reset()
        {
            _pckDevice.Reset();
        }
        #endregion

        private void SetSelectedTipIndexImpl(int tipIndex)
        {
            _pckDevice.SelectedTipIndex = tipIndex;
        }

        /// <summary>
        /// Replaces every tip on the host: it deletes all, adds each in order, then rereads. Delete
        /// and add results are only traced and the loop carries on. The local list is rebuilt only
        /// when the reread succeeds; otherwise _storedTips keeps its old contents.
        /// </summary>
        private void SetStoredTipsImpl(IEnumerable<StoredTip> storedTips)
        {
            //Allow longer time for the entire operation since unknown number of tips may come in
            PseudoWaitHandle.RunAndWait(() =>
            {
                bool success;
                bool retVal = _pckDevice.DeleteTips(out success);
                Logger.Trace("DeleteTips: responded - {0}, success - {1}", retVal, success);
                foreach (StoredTip tip in storedTips)
                {
                    retVal = _pckDevice.AddTip(tip, out success);
                    Logger.Trace("AddTip: responded - {0}, success - {1}", retVal, success);
                }

                IList<StoredTip> tips;
                if (_pckDevice.GetStoredTips(out tips))
                {
                    // Clearing then adding raises one reset followed by one add notification per
                    // tip on the observable collection.
                    _storedTips.Clear();
                    foreach (StoredTip tip in tips)
                    {
                        _storedTips.Add(tip);    
                    }                    
                }
            }, 60000);
        }

        private void StartScreenCalImpl()
        {
            bool success;
            _pckDevice.StartPowerChekScreenCal(out success);
        }

        /// <summary>
        /// Maps units to the host's numeric codes: dB 0, dBm 1, mW 2. Any other value sends nothing
        /// to the host.
        /// </summary>
        protected override void SetUnitsImpl(PowerUnits units)
        {
            switch (units)
            {
                case PowerUnits.dBm:
                    _pckDevice.SetPowerUnits(1);
                    break;
                case PowerUnits.dB:
                    _pckDevice.SetPowerUnits(0);
                    break;
                case PowerUnits.mW:
                    _pckDevice.SetPowerUnits(2);
                    break;
            }
        }

        /// <summary>
        /// Mode changes re-derive the units with the constructor's priority. Tip index and
        /// connection changes are re-raised under the same names so bindings on this object
        /// refresh.
        /// </summary>
        protected override void device_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            switch (e.PropertyName)
            {
                case "IsInRefMode":
                case "IsInWattsMode":
                    if (_device.IsInRefMode)
                    {
                        _units.Value = PowerUnits.dB;
                    }
                    else if (_pckDevice.IsInWattsMode)
                    {
                        _units.Value = PowerUnits.mW;
                    }
                    else
                    {
                        _units.Value = PowerUnits.dBm;
                    }
                    break;
                case "SelectedTipIndex":
                    NotifyPropertyChanged("SelectedTipIndex");
                    break;
                case "ConnectionMode":
                    NotifyPropertyChanged("ConnectionMode");
                    break;              
            }
        }
    }
}
