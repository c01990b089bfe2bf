/*
 * Exposes a BTM-type device's autofocus, focus motor, connector files, connector tests, touch
 * screen, profile and calibration settings, all through one device interface. The constructor
 * binds named device properties, commands, functions and events to that interface, attaches
 * handlers, and then calls RegisterAllMembers. Incoming device events set or clear the busy, test,
 * autofocus and save flags and reset the lost-heartbeat counter. The LostHeartbeat handler reads
 * those flags to decide how many missed heartbeats to cancel. Relative focus moves are capped
 * under a lock, and any extra steps are queued and flushed once the outstanding moves complete.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Text;
using System.Threading;
using EVTARA.FIT.Devices;
using EVTARA.FIT.DotNetCommons;
using EVTARA.FIT.Logging;

namespace EVTARA.FIT.SmartClassFiber
{
    /// <summary>
    /// Host for BTM devices. Most property getters return the cached device value and only ask the
    /// device, with a timeout, while no value has arrived yet.
    /// </summary>
    public class BTMDeviceHost : DolphinDeviceHost, IDisposable
	{
        /// <summary>
        /// Raised when the device reports AutoFocusOnInsertComplete; the status it carries is not
        /// passed on.
        /// </summary>
        public event EventHandler AutoFocusedOnFiberInserted;
        public event EventHandler TestStarted;
        /// <summary>
        /// Raised when an AutoFocus message arrives with no result, which marks the start of an
        /// autofocus run.
        /// </summary>
        public event EventHandler AutoFocusStarted;
        /// <summary>
        /// Raised when an AutoFocus message carries a result code; the busy and autofocus flags are
        /// already cleared when it fires.
        /// </summary>
        public event EventHandler45<AutoFocusResultCode> AutoFocusFinished;
        public event EventHandler SaveButtonPressed;
        /// <summary>
        /// Receives the device's byte payload widened to int.
        /// </summary>
        public event Action<int> TestAutoFocusButtonPressed;
        
        #region private const members

        /// <summary>
        /// Base wait for connector map, get, put and delete calls. GetTimeoutOffset() is added to
        /// it on every use.
        /// </summary>
        private const int DEFAULT_CONNECTOR_TIMEOUT = 5000;
        /// <summary>
        /// Caps how many relative focus moves can be sent without a FocusMotorMoveComplete. Steps
        /// asked for beyond the cap accumulate in _queuedSteps.
        /// </summary>
        private const int MAX_MOVES_IN_PROGRESS = 3;

        #endregion

        #region private members

        /// <summary>
        /// Completed only by AutoFocus messages that carry data (see OnInputMessage). AutoFocus()
        /// blocks on it with no time limit.
        /// </summary>
        private readonly DeviceFunction<AutoFocusResultCode> _AutoFocusCmd;
        /// <summary>
        /// A null payload means autofocus started; a value means it finished with that result code.
        /// </summary>
        DeviceEvent<AutoFocusResultCode?> _autoFocusDeviceEvent;
        private readonly DeviceFunction<FocusMotorCalResult> _FocusMotorCalibrate;
        DeviceCommand _FocusMotorEnable;
        DeviceCommand _FocusMotorDisable;
        /// <summary>
        /// These null initializers are replaced in the constructor before any use.
        /// </summary>
        DeviceProperty<bool> _AutoFocusOnInsert = null;
        DeviceProperty<bool> _TestOnAutoFocus = null;
        DeviceProperty<bool> _NotifyAFOnInsert = null;
        DeviceCommand<int> _FocusMotorMoveRel;
        DeviceEvent<int> _FocusMotorMoveComplete;
        DeviceEvent<int> _AutoFocusOnInsertComplete;
        /// <summary>
        /// Delivers the whole fiber state array of a connector test; each message replaces
        /// _lastConnTestFiberState.
        /// </summary>
        DeviceEvent<ConnTestFiberState[]> _connTestFiberStateReceivedEvent;
        DeviceEvent _testStartedDeviceEvent;
        DeviceEvent _captureStartedEvent;
        DeviceEvent _captureFinishedEvent;
        DeviceProperty<OverlayMode> _testImageOverlays = null;
        DeviceEvent _saveStartedEvent;
        DeviceEvent _saveFinishedEvent;
        DeviceEvent _saveButtonPressed;
        DeviceEvent _powerOffEvent;
        DeviceProperty<string> _selectedProfileHandle = null;
        DeviceProperty<int> _selectedCalIndex = null;
        DeviceProperty<bool?> _showCenteringLimit = null;
        DeviceEvent<byte> _TestAutoFocusButtonPressedEvent;
        DeviceFunction<int> _autoFocusCount;

        /// <summary>
        /// The number of steps the motor has moved.
        /// </summary>
        DeviceFunction<long> _focusMotorStepCount;
        /// <summary>
        /// Sends its argument as a single string; see PhysicalPanX for the format.
        /// </summary>
        DeviceCommand<string> _physicalPanX;
        DeviceCommand<int> _autoPanX;

        /// <summary>
        /// A list of fiber states since the last connector test began. This is for OrcaBTMs.
        /// </summary>
        List<ConnTestFiberState> _lastConnTestFiberState = new List<ConnTestFiberState>();

        #endregion

        #region  public properties

        /// <summary>
        /// The past connector test results. This is for OrcaBTMs.
        /// </summary>
        public ConnTestFiberState[] LastConnectorTestResults
        {
            get
            {
                // Returns a copy, so callers cannot change the list. The list is cleared on
                // TestStarted and replaced on each ConnTestState message.
                return _lastConnTestFiberState.ToArray();
            }
        }

        #endregion

        #region public methods

        /// <summary>
        /// Typed overload that forwards to the IDeviceInterface constructor.
        /// </summary>
        public BTMDeviceHost(SCFDeviceInterfaceBase2 deviceInterface)
            : this((IDeviceInterface)deviceInterface)
        {
        }

        public BTMDeviceHost(SCFDeviceInterfaceBase deviceInterface)
            : this((IDeviceInterface)deviceInterface)
        {
        }

        /// <summary>
        /// Builds every device member against the interface, wires the handlers, and hooks
        /// heartbeat events only when the interface is an SCFDeviceInterfaceBase.
        /// </summary>
        public BTMDeviceHost (IDeviceInterface deviceInterface)
        : base(deviceInterface)
       {
            // The autofocus function shares _abortAllWaitingHandle with the connector members,
            // whereas the motor members below are built without it.
            _AutoFocusCmd = new DeviceFunction<AutoFocusResultCode>("AutoFocus", _deviceInterface, _abortAllWaitingHandle);
            _autoFocusDeviceEvent = new DeviceEvent<AutoFocusResultCode?>("AutoFocus");
            // The event and the function both listen for "AutoFocus"; OnInputMessage decides which
            // of them receives each message.
            _autoFocusDeviceEvent.MessageReceived += autoFocusDeviceEvent_MessageReceived;

            _FocusMotorMoveRel = new DeviceCommand<int>("FocusMotorMoveRel", _deviceInterface);
            _FocusMotorEnable = new DeviceCommand("FocusMotorEnable", _deviceInterface);
            _FocusMotorDisable= new DeviceCommand("FocusMotorDisable", _deviceInterface);
            _FocusMotorCalibrate = new DeviceFunction<FocusMotorCalResult>("FocusMotorCalibrate", _deviceInterface);
    
            _FocusMotorMoveComplete = new DeviceEvent<int>("FocusMotorMoveComplete");
            _AutoFocusOnInsertComplete = new DeviceEvent<int>("AutoFocusOnInsertComplete");
           
            _NotifyAFOnInsert = new DeviceProperty<bool>("NotifyAFOnInsert", "NotifyAFOnInsert", _deviceInterface);

            // Move completions drive the queued-step flush in _OnMoveFinished.
            _FocusMotorMoveComplete.MessageReceived += _OnMoveFinished;
            _AutoFocusOnInsertComplete.MessageReceived += _OnAutoFocusOnInsertFinished;

            // _minCentrationUm is declared further down but must exist before MinCentrationUM is
            // read.
            _minCentrationUm = new DeviceProperty<int>("MinCentrationUM", "MinCentrationUM", _deviceInterface);
            _AutoFocusOnInsert = new DeviceProperty<bool>("AutoFocusOnInsert", "AutoFocusOnInsert", _deviceInterface);
            _TestOnAutoFocus = new DeviceProperty<bool>("TestOnAutoFocus", "TestOnAutoFocus", _deviceInterface);

            _connTestFiberStateReceivedEvent = new DeviceEvent<ConnTestFiberState[]>("ConnTestState");
            _connTestFiberStateReceivedEvent.MessageReceived += _connTestFiberStateReceivedEvent_MessageReceived;

            _testStartedDeviceEvent = new DeviceEvent("TestStarted");
            _testStartedDeviceEvent.MessageReceived += testStartedDeviceEvent_MessageReceived;
            _testImageOverlays = new DeviceProperty<OverlayMode>("TestedImageOverlays", "TestedImageOverlays", _deviceInterface);

            _saveStartedEvent = new DeviceEvent("SaveStarted");
            _saveFinishedEvent = new DeviceEvent("SaveFinished");
            _saveButtonPressed = new DeviceEvent("SaveButtonPressed");
            _captureStartedEvent = new DeviceEvent("CaptureStarted");
            _captureFinishedEvent = new DeviceEvent("CaptureFinished");
            
            _saveStartedEvent.MessageReceived += saveStartedEvent_MessageReceived;
            _saveFinishedEvent.MessageReceived += saveFinishedEvent_MessageReceived;
            _saveButtonPressed.MessageReceived += saveButtonPressed_MessageReceived;
            _captureStartedEvent.MessageReceived += _captureStartedEvent_MessageReceived;
            _captureFinishedEvent.MessageReceived += _captureFinishedEvent_MessageReceived;
            _powerOffEvent = new DeviceEvent("Power");
            _powerOffEvent.MessageReceived += powerOffEvent_MessageReceived;

            // The host-side name differs from the device name "AppliedProfile".
            _selectedProfileHandle = new DeviceProperty<string>("SelectedProfileHandle", "AppliedProfile", _deviceInterface);
            _selectedCalIndex = new DeviceProperty<int>("SelectedCalibrationIndex", "SelectedCalibrationIndex", _deviceInterface);
            // Only the arrival time of a device update is recorded; the SelectedCalibrationIndex
            // setter uses it to decide which value to compare against.
            _selectedCalIndex.PropertyChanged += selectedCalIndex_PropertyChanged;
            _showCenteringLimit = new DeviceProperty<bool?>("ShowCenteringLimit", "ShowCenteringLimit", _deviceInterface);
            _physicalPanX = new DeviceCommand<string>("PhysicalPanX", _deviceInterface);
            _autoPanX = new DeviceCommand<int>("AutoPanX", _deviceInterface);

            // The connector and touch-screen members below are protected fields declared later in
            // the class.
            _connectorCount = new ReadOnlyDeviceProperty<int>("ConnectorCount", "ConnectorCount", _deviceInterface, _abortAllWaitingHandle);
            _connectorMap = new DeviceCommand("ConnectorMap", _deviceInterface, _abortAllWaitingHandle);
            _EchoLoadConnectorMapComplete = new DeviceFunction<System.Collections.Generic.Dictionary<string, string>, string>("EchoLoadConnectorMapComplete", _deviceInterface, _abortAllWaitingHandle);
            _connectorGet = new DeviceFunction<SmartFiberFile, string>("ConnectorGet", _deviceInterface, _abortAllWaitingHandle);
            _connectorHandle = new DeviceProperty<string>("SelectedConnectorHandle", "ConnectorHandle", _deviceInterface, _abortAllWaitingHandle);
            _getConnectorTest = new DeviceFunction<ImportedImagePackage, int>("GetConnectorTest", _deviceInterface, _abortAllWaitingHandle);
            _EchoLoadConnectorTestComplete = new DeviceFunction<ImportedImagePackage, string>("EchoLoadConnectorTestComplete", _deviceInterface, _abortAllWaitingHandle);
            _ConnectorPut = new DeviceFunction<StoreFileStatus, string>("ConnectorPut", _deviceInterface, _abortAllWaitingHandle);
            _ConnectorDelete = new DeviceFunction<SmartFiberFileStatus, string>("ConnectorDelete", _deviceInterface, _abortAllWaitingHandle);

            _touchScreenLCDStreamState = new DeviceProperty<LCDStreamState>("LCDStreamState", "LCDStreamState", _deviceInterface,  _abortAllWaitingHandle);
            _touchScreenCommandExecute = new DeviceCommand("LCDCommandExecute", _deviceInterface, _abortAllWaitingHandle);
            _touchScreenCommandType = new DeviceCommand<string>("LCDCommandType", _deviceInterface, _abortAllWaitingHandle);
            _touchScreenX = new DeviceCommand<int>("LCDScreenX", _deviceInterface, _abortAllWaitingHandle);
            _touchScreenY = new DeviceCommand<int>("LCDScreenY", _deviceInterface, _abortAllWaitingHandle);

            _TestAutoFocusButtonPressedEvent = new DeviceEvent<byte>("TestAutoFocusButtonPress");
            _autoFocusCount = new DeviceFunction<int>("AutoFocusCount", _deviceInterface);
            _focusMotorStepCount = new DeviceFunction<long>("FocusMotorStepCount", _deviceInterface);

            // Runs after every member above has been created. The button-press handler is attached
            // after this call.
            RegisterAllMembers(typeof(BTMDeviceHost));

            // Other interface types get no heartbeat hooks, so the tolerance rules in
            // scfDevInterface_LostHeartbeat apply only to SCF interfaces.
            SCFDeviceInterfaceBase scfDevInterface = deviceInterface as SCFDeviceInterfaceBase;
            if (scfDevInterface != null)
            {
                scfDevInterface.LostHeartbeat += scfDevInterface_LostHeartbeat;
                scfDevInterface.RegainedHeartbeat += scfDevInterface_RegainedHeartbeat;
                // Passes an interface connection-type change on as a PropertyChanged notification
                // for "ConnectionType".
                scfDevInterface.ConnectionTypeChanged += (o, e) => { NotifyPropertyChanged("ConnectionType"); };
            }

            _TestAutoFocusButtonPressedEvent.MessageReceived += _TestAutoFocusButtonPressedEvent_MessageReceived;
        }

        /// <summary>
        /// A device capture finish clears the busy flag the same way a direct EndCapture call does.
        /// </summary>
        private void _captureFinishedEvent_MessageReceived()
        {
            EndCapture();
        }

        private void _captureStartedEvent_MessageReceived()
        {
            StartCapture();
        }

        private void _TestAutoFocusButtonPressedEvent_MessageReceived(byte obj)
        {
            if (TestAutoFocusButtonPressed != null)
            {
                TestAutoFocusButtonPressed((int)obj);
            }
        }

        /// <summary>
        /// Both branches reset the lost-heartbeat count, because any autofocus message proves the
        /// device is alive. A null value starts the busy/autofocus state and a value ends it.
        /// </summary>
        private void autoFocusDeviceEvent_MessageReceived(AutoFocusResultCode? value)
        {
            _lostHeartbeatCount = 0;
            if (!value.HasValue)
            {
                _deviceIsBusy = true;
                _isRunningAutofocus = true;
                if (AutoFocusStarted != null)
                {
                    AutoFocusStarted(this, EventArgs.Empty);
                }
            }
            if (value.HasValue)
            {
                _deviceIsBusy = false;
                _isRunningAutofocus = false;
                if (AutoFocusFinished != null)
                {
                    AutoFocusFinished(this, value.Value);
                }
            }
        }

        /// <summary>
        /// AutoFocus messages with data complete a waiting AutoFocus() call. Every AutoFocus
        /// message, with or without data, also reaches the event, so the start notice (null data)
        /// still sets the busy state. All other message types go to the base host.
        /// </summary>
        protected override void OnInputMessage(InterfaceMessage msg)
        {
            switch (msg.MessageType as string)
            {
                case "AutoFocus":
                    if (msg.Data != null)
                        _AutoFocusCmd.OnInputMessage(msg);
                    _autoFocusDeviceEvent.OnInputMessage(msg);
                    break;
                default:
                    base.OnInputMessage(msg);
                    break;
            }
        }

        /// <summary>
        /// Clearing the fiber states here means LastConnectorTestResults holds only the current
        /// test's states.
        /// </summary>
        private void testStartedDeviceEvent_MessageReceived()
        {
            _lostHeartbeatCount = 0;
            _deviceIsBusy = true;
            _isRunningTest = true;
            _lastConnTestFiberState.Clear();
            if (TestStarted != null)
            {
                TestStarted(this, EventArgs.Empty);
            }
        }

        /// <summary>
        /// The busy and test flags are cleared before the base handler runs.
        /// </summary>
        protected override void testFinishedDeviceEvent_MessageReceived(ImportedImagePackage package)
        {
            _lostHeartbeatCount = 0;
            _deviceIsBusy = false;
            _isRunningTest = false;
            base.testFinishedDeviceEvent_MessageReceived(package);
        }

		public bool NotifyAFOnInsert
		{
			// The first read fetches the value from the device. A failed fetch is ignored, and the
			// getter returns whatever Value holds.
			get
			{
                // Ignore status, property will still have the default value.
                bool ignoreStatus = false;
                if (!_NotifyAFOnInsert.ValueInitialized)                
                    _NotifyAFOnInsert.GetValue(WaitTimeOut.Default, out ignoreStatus);
                return _NotifyAFOnInsert.Value;
			}
			// Uses SetValue with WaitTimeOut.Default, unlike the RequestSetValue used by most
			// other setters in this class.
			set
			{
				_NotifyAFOnInsert.SetValue(WaitTimeOut.Default, value);
			}
		}

        public bool TestOnAutoFocus
        {
            get
            {

                // Ignore status, property will still have the default value.
                bool ignoreStatus = false;
                if (!_TestOnAutoFocus.ValueInitialized)
                    _TestOnAutoFocus.GetValue(WaitTimeOut.Default, out ignoreStatus);
                return _TestOnAutoFocus.Value;
            }
            set
            {
                _TestOnAutoFocus.SetValue(WaitTimeOut.Default, value);
            }
        }

		public bool AutoFocusOnInsert
		{
			get
			{

                // Ignore status, property will still have the default value.
                bool ignoreStatus = false;
                if (!_AutoFocusOnInsert.ValueInitialized)
                    _AutoFocusOnInsert.GetValue(WaitTimeOut.Default, out ignoreStatus);
                return _AutoFocusOnInsert.Value;
			}
			set
			{
				_AutoFocusOnInsert.SetValue(WaitTimeOut.Default, value);
			}
		}

        /// <summary>
        /// The status value is ignored, and a fresh EventArgs is raised.
        /// </summary>
        void _OnAutoFocusOnInsertFinished(int status)
        {
            if (AutoFocusedOnFiberInserted != null)
                AutoFocusedOnFiberInserted(this, new EventArgs());
        }

        /// <summary>
        /// Runs for each FocusMotorMoveComplete. A completion that arrives while no move is counted
        /// is ignored. The queued steps are flushed only when the last outstanding move finishes
        /// and the queued total is positive; otherwise they wait for the next FocusMotorMoveRel
        /// call.
        /// </summary>
        void _OnMoveFinished(int position)
        {
            lock (_movementLock)
            {
                if (_movesInProgress <= 0)
                {
                    return;
                }
                _movesInProgress--;
                if (_movesInProgress != 0 || _queuedSteps <= 0)
                {
                    return;
                }
            }
            // The flush runs on the thread pool, outside the lock. FocusMotorMoveRel(0) sends
            // exactly the queued total.
            ThreadPool.QueueUserWorkItem(e => FocusMotorMoveRel(0));
        }

	    /// <summary>
	    /// Example: calls of 10, 10 and 10 each send a move, so _movesInProgress is 3. A following
	    /// call of 5 queues 5, and a call of -2 leaves 3 queued. A later call made while fewer than
	    /// 3 moves are counted sends its steps plus the queue. If no such call comes, the third
	    /// completion (count back to 0) triggers the flush that sends 3.
	    /// </summary>
	    public void FocusMotorMoveRel(int steps)
        {
            lock (_movementLock)
            {
                if (_movesInProgress < MAX_MOVES_IN_PROGRESS)
                {
                    int totalSteps = steps + _queuedSteps;
                    _movesInProgress++;
                    _queuedSteps = 0;
                    _FocusMotorMoveRel.Execute(totalSteps);
                }
                else
                {
                    _queuedSteps += steps;
                }
            }
			
		}

        /// <summary>
        /// True only for an OrcaBTMDevInterface whose DeviceType passes
        /// OrcaHandsetDevHost.IsSturgeon.
        /// </summary>
        public bool SupportsCentrationLimits
        {
            get
            {
                return _deviceInterface is OrcaBTMDevInterface 
                    && OrcaHandsetDevHost.IsSturgeon(((OrcaBTMDevInterface)_deviceInterface).DeviceType);
            }
        }

		/// <summary>
		/// Blocks with no time limit until the calibration result arrives.
		/// </summary>
		public bool CalibrateFocusMotor(out FocusMotorCalResult result)
		{			
			return _FocusMotorCalibrate.ExecuteAndWait(WaitTimeOut.Forever, out result);
		}

		/// <summary>
		/// When the wait fails, the method returns (AutoFocusResultCode)int.MinValue instead of a
		/// device code. On success it sleeps DEFAULT_TIMEOUT before returning the result.
		/// </summary>
		public AutoFocusResultCode AutoFocus()
		{
			AutoFocusResultCode res = AutoFocusResultCode.Success;
            if (!_AutoFocusCmd.ExecuteAndWait(WaitTimeOut.Forever, out res))
                return (AutoFocusResultCode)int.MinValue;

            Thread.Sleep(DEFAULT_TIMEOUT);
            return res;
		}
		
        public void EnableMotor()
        {
            _FocusMotorEnable.Execute();
        }

        public void DisableMotor()
        {
            _FocusMotorDisable.Execute();
        }

        /// <summary>
        /// A negative device value means no minimum is set. For example, a device value of -1 reads
        /// as null, and setting null sends -1. A failed first fetch is only logged, and the cached
        /// Value is still used.
        /// </summary>
        public int? MinCentrationUM
        {
            get
            {
                int val;
                if (!_minCentrationUm.ValueInitialized && !_minCentrationUm.GetValue(WaitTimeOut.Default, out val))
                {
                    Logger.Warn("Timed out getting min centration um.");
                }
                if (_minCentrationUm.Value < 0)
                {
                    return null;
                }
                return _minCentrationUm.Value;
            }
            set
            {
                _minCentrationUm.RequestSetValue(value.HasValue ? value.Value : -1);
            }
        }

        public OverlayMode? TestedImageOverlays
        {
            // On hardware other than FiberChek the setter returns before the null check, so a null
            // there does not throw.
            set
            {
                if (HardwareType != DolphinHardwareType.FiberChek)
                    return;
                if (!value.HasValue)
                {
                    throw new ArgumentNullException("value");
                }
                _testImageOverlays.RequestSetValue(value.Value);
            }
            // Returns null on other hardware, or when the first fetch times out.
            get
            {
                if (HardwareType != DolphinHardwareType.FiberChek)
                    return null;
                OverlayMode val;
                if (!_testImageOverlays.ValueInitialized && !_testImageOverlays.GetValue(WaitTimeOut.Default, out val))
                {
                    Logger.Warn("Timed out getting overlays property.");
                    return null;
                }
                return _testImageOverlays.Value;
            }
        }

        /// <summary>
        /// StartCapture/EndCapture and StartImport/EndImport only toggle the shared busy flag and
        /// reset the heartbeat count. Busy raises the number of lost heartbeats that are tolerated.
        /// </summary>
        public void StartCapture()
        {
            _deviceIsBusy = true;
            _lostHeartbeatCount = 0;
        }

        public void EndCapture()
        {
            _deviceIsBusy = false;
            _lostHeartbeatCount = 0;
        }

        public void StartImport()
        {
            _deviceIsBusy = true;
            _lostHeartbeatCount = 0;
        }

        public void EndImport()
        {
            _deviceIsBusy = false;
            _lostHeartbeatCount = 0;
        }

        /// <summary>
        /// Sets e.Cancel while the count of consecutive losses is below a threshold. The thresholds
        /// are: Sidewinder 10 while testing, 5 while busy, 2 when idle; other hardware 3 while busy
        /// and 0 when idle. The count is compared before it is incremented. For example, an idle
        /// Sidewinder cancels losses 1 and 2 but not loss 3, while idle non-Sidewinder hardware
        /// cancels none.
        /// </summary>
        private void scfDevInterface_LostHeartbeat(object sender, CancelEventArgs e)
        {
            int heartbeatsTillLost = 0;
            if (HardwareType == DolphinHardwareType.Sidewinder)
            {
                if (_isRunningTest)
                {
                    heartbeatsTillLost = 10;
                }
                else if (_deviceIsBusy)
                {
                    heartbeatsTillLost = 5;
                }
                else
                {
                    heartbeatsTillLost = 2;
                }
            }
            else if (_deviceIsBusy)
            {
                heartbeatsTillLost = 3;
            }
            if (_lostHeartbeatCount < heartbeatsTillLost)
            {
                e.Cancel = true;
            }
            _lostHeartbeatCount++;
        }

        /// <summary>
        /// A regained heartbeat starts the tolerance count over.
        /// </summary>
        private void scfDevInterface_RegainedHeartbeat(object sender, EventArgs e)
        {
            _lostHeartbeatCount = 0;
        }

        /// <summary>
        /// Save start and finish set or clear both the busy and the saving flags.
        /// </summary>
        private void saveStartedEvent_MessageReceived()
        {
            _deviceIsBusy = true;
            _lostHeartbeatCount = 0;
            _isSaving = true;
        }

        private void saveFinishedEvent_MessageReceived()
        {
            _deviceIsBusy = false;
            _lostHeartbeatCount = 0;
            _isSaving = false;
        }

        private void saveButtonPressed_MessageReceived()
        {
            if (SaveButtonPressed != null)
            {
                SaveButtonPressed(this, EventArgs.Empty);
            }
        }

        /// <summary>
        /// A "Power" event from the device disposes this host.
        /// </summary>
        private void powerOffEvent_MessageReceived()
        {
            Dispose();
        }

        public string SelectedProfileHandle
        {
            get
            {
                // Uses DEFAULT_TIMEOUT for the first fetch and returns null if it fails.
                if (_selectedProfileHandle.ValueInitialized || _selectedProfileHandle.GetValue(DEFAULT_TIMEOUT, out string val))
                    return _selectedProfileHandle.Value;
                return null;
            }
            set
            {
                _selectedProfileHandle.RequestSetValue(value);
            }
        }

        /// <summary>
        /// Returns true straight away once a value is cached; otherwise it waits up to the caller's
        /// timeout.
        /// </summary>
        public bool GetSelectedProfileHandle(out string value, int timeout)
        {
            if (_selectedProfileHandle.ValueInitialized)
            {
                value = _selectedProfileHandle.Value;
                return true;
            }
            else
                return _selectedProfileHandle.GetValue(timeout, out value);
        }

        public override void SelectCalibration(int calIndex)
        {
            // Goes through the property setter, so an unchanged index is not sent again.
            SelectedCalibrationIndex = calIndex;
        }

        public int SelectedCalibrationIndex
        {
            get
            {
                // Returns -1 when no value is cached and the fetch fails.
                if (_selectedCalIndex.ValueInitialized || _selectedCalIndex.GetValue(DEFAULT_TIMEOUT, out int val))
                    return _selectedCalIndex.Value;
                return -1;
            }
            // The device value is compared only when a device update arrived after the last send;
            // otherwise the last sent value is used. Example: after sending 2, setting 2 again is
            // skipped even before the device confirms. Once the device reports 4, setting 2 is
            // sent again.
            set
            {
                int currentValue;
                if (_selectedCalIndex.ValueInitialized && (_lastReceivedCalIndexTime > _lastSentCalIndexTime))
                {
                    currentValue = _selectedCalIndex.Value;
                }
                else
                {
                    currentValue = _lastSentCalIndex;
                }
                if (value != currentValue)
                {
                    _lastSentCalIndexTime = DateTime.Now;
                    _lastSentCalIndex = value;
                    _selectedCalIndex.RequestSetValue(value);
                }
            }
        }

        private void selectedCalIndex_PropertyChanged(object sender, Devices.PropertyChangedEventArgs<int> args)
        {
            _lastReceivedCalIndexTime = DateTime.Now;
        }

        public bool GetSelectedCalibrationIndex(out int value, int timeout)
        {
            if (_selectedCalIndex.ValueInitialized)
            {
                value = _selectedCalIndex.Value;
                return true;
            }
            else
                return _selectedCalIndex.GetValue(timeout, out value);
        }

        /// <summary>
        /// Forgets the last sent index, so the next SelectedCalibrationIndex set is compared
        /// against the device value or -1, and is not skipped because of an earlier send.
        /// </summary>
        public override double HighExposure
        {
            set
            {
                _lastSentCalIndexTime = DateTime.MinValue;
                _lastSentCalIndex = -1;
                base.HighExposure = value;
            }
        }

        /// <summary>
        /// Returns null when the device answered the fetch with an error.
        /// </summary>
        public bool? ShowCenteringLimit
        {
            get
            {
                if (!_showCenteringLimit.ValueInitialized)
                {
                    _showCenteringLimit.GetValue(WaitTimeOut.Default, out bool? value);
                }
                if (_showCenteringLimit.ReturnedError)
                {
                    return null;
                }
                return _showCenteringLimit.Value;
            }
        }

        /// <summary>
        /// Cached SSID; it stays null until it can be built.
        /// </summary>
        private string _ssid;

        /// <summary>
        /// Built only for FiberChek or Sidewinder, from a label longer than 9 characters fetched
        /// with a 750 timeout. The result joins the hardware type, the label's first 5 characters
        /// and its last 4 with hyphens. For example, label "ABCDEFGHIJKL" gives
        /// "&lt;type&gt;-ABCDE-IJKL". Until it succeeds, each read tries again.
        /// </summary>
        public string SSID
        {
            get
            {
                if (_ssid == null)
                {
                    if (HardwareType == DolphinHardwareType.FiberChek || HardwareType == DolphinHardwareType.Sidewinder)
                    {
                        if (GetLabel(out string label, 750)
                            && label != null
                            && label.Length > 9)
                        {
                            _ssid = HardwareType.ToInvariantString() + "-" + label.Substring(0, 5) + "-" + label.Substring(label.Length - 4, 4);
                        }
                    }
                }
                return _ssid;
            }
        }

        /// <summary>
        /// Both counters are read by a blocking function call with WaitTimeOut.Default, and the
        /// call's success is returned.
        /// </summary>
        public bool GetAutoFocusCount(out int value)
        {
            return _autoFocusCount.ExecuteAndWait(WaitTimeOut.Default, out value);
        }

        public bool GetFocusMotorStepCount(out long value)
        {
            return _focusMotorStepCount.ExecuteAndWait(WaitTimeOut.Default, out value);
        }

        #region connector related stuff

        #region OrcaBTM-specific

        /// <summary>
        /// Gets or sets the SelectedConnectorHandle. This currently only pertains to Orca BTMs.
        /// </summary>
        public string SelectedConnectorHandle
        {
            get
            {
                string val;
                // Uses DEFAULT_TIMEOUT and returns null on failure.
                if (_connectorHandle.ValueInitialized || _connectorHandle.GetValue(DEFAULT_TIMEOUT, out val))
                    return _connectorHandle.Value;
                return null;
            }
            set
            {
                _connectorHandle.RequestSetValue(value);
            }
        }

        public bool GetSelectedConnectorHandle(out string value, int timeout)
        {
            if (_connectorHandle.ValueInitialized)
            {
                value = _connectorHandle.Value;
                return true;
            }
            else
                return _connectorHandle.GetValue(timeout, out value);
        }

        /// <summary>
        /// A cached count returns true immediately. Otherwise the device is queried and the outcome
        /// is logged.
        /// </summary>
        public bool GetConnectorCount(out int count, int timeout = 500)
        {
            if (_connectorCount.ValueInitialized)
            {
                count = _connectorCount.Value;
                return true;
            }
            else
            {
                bool result = _connectorCount.GetValue(timeout, out count);
                if (result)
                    Logger.Trace("Connector Count {0}", count);
                else
                    Logger.Warn("Failed to get connector count from device");

                return result;
            }
        }

        /// <summary>
        /// Reads the connector count, retrying once with DEFAULT_UNLOCK_TIMEOUT. The map is
        /// requested only for a count above zero; after the ConnectorMap command it waits for the
        /// echo tagged CONNECTOR_MAP_LOAD_COMPLETE. DeviceConnectorMap is updated only on success.
        /// With no connectors, an empty dictionary is returned.
        /// </summary>
        public Dictionary<string, string> LoadConnectorMap()
        {
            Dictionary<string, string> handleLabelMap = new Dictionary<string,string>();

            int count = 0;
            bool result = GetConnectorCount(out count, DEFAULT_TIMEOUT + GetTimeoutOffset());
            if (!result)
            {
                result = GetConnectorCount(out count, DEFAULT_UNLOCK_TIMEOUT + GetTimeoutOffset());
            }
            if (result && count > 0)
            {
                _connectorMap.Execute();
                result = _EchoLoadConnectorMapComplete.ExecuteAndWait(DEFAULT_CONNECTOR_TIMEOUT + GetTimeoutOffset(), out handleLabelMap, "CONNECTOR_MAP_LOAD_COMPLETE");
                if (!result)
                    Logger.Warn("Failed to get connector map from device");
                else
                    DeviceConnectorMap = handleLabelMap;
            }
            return handleLabelMap;
        }

        protected DeviceProperty<string> _connectorHandle;
        protected ReadOnlyDeviceProperty<int> _connectorCount;
        protected DeviceCommand _connectorMap;
        protected DeviceFunction<Dictionary<string, string>, string> _EchoLoadConnectorMapComplete;

        #endregion

        #region OrcaBTM and SCFHandset sidewinder

        /// <summary>
        /// Holds the last map that LoadConnectorMap loaded successfully.
        /// </summary>
        public Dictionary<string, string> DeviceConnectorMap { get; private set; }
            
        protected DeviceFunction<SmartFiberFile, string> _connectorGet;
        protected DeviceFunction<StoreFileStatus, string> _ConnectorPut;
        protected DeviceFunction<SmartFiberFileStatus, string> _ConnectorDelete;

        /// <summary>
        /// Returns null when the get call fails or yields no file.
        /// </summary>
        public SCFConnectorDefinition GetConnector(string handle)
        {
            SmartFiberFile file;
            if (_connectorGet.ExecuteAndWait(DEFAULT_CONNECTOR_TIMEOUT + GetTimeoutOffset(), out file, handle))
            {
                if (file != null)
                    return ParseConnectorFile(file, handle);
            }
            return null;
        }

        /// <summary>
        /// Parses a text file of "key value" lines, split at the first space. Known keys fill
        /// fields, and other keys go to AuxInfo, where a repeated key keeps its last value. On a
        /// failed status, only FileHandle is set and Fibers stays unset.
        /// </summary>
        private SCFConnectorDefinition ParseConnectorFile(SmartFiberFile file, string handle)
        {
            SCFConnectorDefinition returnValue = new SCFConnectorDefinition();
            returnValue.FileHandle = handle;            
            int fiberCount = 0;
            var fibers = new List<bool>();
            var fileStatus = file.Status;
            if (fileStatus == SmartFiberFileStatus.Success)
            {
                // The split is on '\n' only; Trim removes any trailing '\r' from keys and values.
                string[] lines = Encoding.UTF8.GetString(file.Data).Split('\n');
                foreach (string line in lines)
                {
                    string[] split = line.Split(new char[] { ' ' }, 2);
                    if (split.Length < 2)
                        continue;

                    string key = split[0].Trim();
                    string val = split[1].Trim();
                    switch (key)
                    {
                        case "connectorname":
                            returnValue.Name = val.Trim(new char[] { '"' });
                            break;
                        case "connectorkind":
                            returnValue.FiberType = val;
                            break;
                        case "numconnectorfibers":
                            fiberCount = val.TryParseInt(0);
                            break;
                        case "numconnectorrows":
                            returnValue.RowCount = val.TryParseInt(0);
                            break;
                        case "numconnectorcolumns":
                            returnValue.ColumnCount = val.TryParseInt(0);
                            break;
                        case "columnspacingnm":
                            // Example: 250000 nm gives 250 um.
                            returnValue.ColumnSpacingUM = val.TryParseDouble(0) / 1000; // Convert from nm to um
                            break;
                        case "rowspacingnm":
                            returnValue.RowSpacingUM = val.TryParseDouble(0) / 1000; // Convert from nm to um
                            break;
                        // FIBER lines are split again on every space. A line "FIBER 3 x ON" adds
                        // true when fiberCount is above 3. The line must have at least four
                        // fields, and fiberCount must have been parsed earlier in the file or no
                        // fibers are added. Fibers are kept in line order.
                        case "FIBER":
                            string[] fiberSplit = line.Split(' ');
                            // fiberSplit[1] always exists here, because the line passed the
                            // two-part split above.
                            if (fiberSplit[1].TryParseInt(0) < fiberCount && fiberSplit.Length > 3)
                                fibers.Add(fiberSplit[3].Trim() == "ON");
                            break;
                        default:
                            returnValue.AuxInfo[key] = val;
                            break;
                    }
                }
                returnValue.Fibers = new ReadOnlyCollection<bool>(fibers);
            }
            else
            {
                Logger.Error("Unable to retrieve connector file {0}, error = {1}", handle, fileStatus);
            }

            return returnValue;
        }

        /// <summary>
        /// Uploads the unparsed connector data first, then asks the device to store it under the
        /// handle. Returns null if the upload fails.
        /// </summary>
        public StoreFileStatus SaveConnector(SCFConnectorDefinition file, string handle)
        {
            StoreFileStatus result = null;

            SmartFiberFile smartFiberFile = new SmartFiberFile();
            smartFiberFile.Data = SmartFiberFile.UnparseConnectorData(file);

            bool uploadSucceeded = this.UploadPayload(smartFiberFile, 3);
            if (uploadSucceeded)
            {
                this._ConnectorPut.ExecuteAndWait(DEFAULT_CONNECTOR_TIMEOUT + GetTimeoutOffset(), out result, handle);
              }
            else
                Logger.Warn("Upload Connector Failed");

            return result;
        }

        /// <summary>
        /// Returns the status produced by the delete call; InternalError is only its initial value.
        /// </summary>
        public SmartFiberFileStatus DeleteConnector(string handle)
        {
            SmartFiberFileStatus deleteResult = SmartFiberFileStatus.InternalError;
            this._ConnectorDelete.ExecuteAndWait(DEFAULT_CONNECTOR_TIMEOUT + GetTimeoutOffset(), out deleteResult, handle);

            return deleteResult;
        }

        #endregion

        #region OrcaBTM-specific

        /// <summary>
        /// Each message replaces the whole list, not appends to it.
        /// </summary>
        private void _connTestFiberStateReceivedEvent_MessageReceived(ConnTestFiberState[] connTestState)
        {
            _lastConnTestFiberState.Clear();
            _lastConnTestFiberState.AddRange(connTestState);
        }

        /// <summary>
        /// Marks the device busy, which raises the heartbeat tolerance, while it sends the test
        /// index and waits for the echo tagged CONNECTOR_TEST_LOAD_COMPLETE. Busy is cleared again
        /// whether or not the wait succeeds.
        /// </summary>
        public bool GetConnectorFiberTest(int index, out ImportedImagePackage package, int timeout)
        {
            _deviceIsBusy = true;
            _lostHeartbeatCount = 0;
            _getConnectorTest.Execute(index);
            bool result = _EchoLoadConnectorTestComplete.ExecuteAndWait(timeout + GetTimeoutOffset(), out package, "CONNECTOR_TEST_LOAD_COMPLETE");
            if (!result)
            {
                Logger.Warn("Failed to load Connector Test with index \"{0}\" from device", index);
            }
            _deviceIsBusy = false;
            return result;
        }

        protected DeviceFunction<ImportedImagePackage, int> _getConnectorTest;

        protected DeviceFunction<ImportedImagePackage, string> _EchoLoadConnectorTestComplete;

	    #endregion
        /// <summary>
        /// The first read fetches the value from the device; the setter waits with
        /// WaitTimeOut.Default.
        /// </summary>
        public LCDStreamState LCDStreamState
        {
            get
            {
                if (!_touchScreenLCDStreamState.ValueInitialized)
                {
                    _touchScreenLCDStreamState.GetValue(WaitTimeOut.Default, out LCDStreamState value);
                }
                return _touchScreenLCDStreamState.Value;
            }
            set
            {
                _touchScreenLCDStreamState.SetValue(WaitTimeOut.Default, value);
            }
        }

        public void ExecuteLCDCommands()
        {
            _touchScreenCommandExecute.Execute();
        }

        /// <summary>
        /// Sends the enum member's name as text.
        /// </summary>
        public void SendTouchScreenCommandType(LCDCommandType commandType)
        {
            _touchScreenCommandType.Execute(commandType.ToString());
        }

        public void SendTouchXPoint(int x)
        {
            _touchScreenX.Execute(x);
        }

        public void SendTouchYPoint(int y)
        {
            _touchScreenY.Execute(y);
        }

        protected DeviceProperty<LCDStreamState> _touchScreenLCDStreamState = null;
        protected DeviceCommand _touchScreenCommandExecute;
        protected DeviceCommand<string> _touchScreenCommandType;
        protected DeviceCommand<int> _touchScreenX;
        protected DeviceCommand<int> _touchScreenY;
        /// <summary>
        /// _movesInProgress and _queuedSteps are read and written only under _movementLock.
        /// </summary>
        int _movesInProgress;
        int _queuedSteps;
        /// <summary>
        /// Shared by IsDeviceBusy and IsHostBusy and set by every start/finish handler; the
        /// heartbeat tolerance reads it.
        /// </summary>
        bool _deviceIsBusy;
        int _lostHeartbeatCount;
        bool _isRunningAutofocus;
        bool _isRunningTest = false;
        bool _isSaving = false;
        DeviceProperty<int> _minCentrationUm = null;

        /// <summary>
        /// Sends the string "steps*12 400". For example, 5 steps sends "60 400".
        /// </summary>
        public void PhysicalPanX(int steps)
        {
            _physicalPanX.Execute(string.Format("{0} {1}", steps * 12, 400));
        }

        public void AutoPanX(int steps)
        {
            _autoPanX.Execute(steps);
        }

        #endregion

        #region CCmDeviceHost

        /// <summary>
        /// Guards the move counter and the queued steps between FocusMotorMoveRel and the
        /// move-complete handler.
        /// </summary>
        object _movementLock = new object();
	    DateTime _lastSentCalIndexTime = DateTime.MinValue;
	    DateTime _lastReceivedCalIndexTime = DateTime.MinValue;
	    /// <summary>
	    /// -1 means nothing has been sent since construction or the last HighExposure set.
	    /// </summary>
	    int _lastSentCalIndex = -1;
        
        #endregion

        public override bool IsDeviceBusy
        {
            get
            {
                return _deviceIsBusy;
            }
            protected set
            {
                _deviceIsBusy = value;
            }
        }

        public override bool IsRunningAutofocus
        {
            get
            {
                return _isRunningAutofocus;
            }
            protected set
            {
                _isRunningAutofocus = value;
            }
        }        

        public override bool IsRunningTest
        {
            get
            {
                return _isRunningTest;
            }
            protected set
            {
                _isRunningTest = value;
            }
        }

        public override bool IsSaving
        {
            get
            {
                return _isSaving;
            }
            protected set
            {
                _isSaving = value;
            }
        }

        /// <summary>
        /// Same field as IsDeviceBusy, but with a public setter, so outside code can change the
        /// heartbeat tolerance.
        /// </summary>
        public bool IsHostBusy
        {
            get
            {
                return _deviceIsBusy;
            }
            set
            {
                _deviceIsBusy = value;
            }
        }

        #endregion
	}
}
