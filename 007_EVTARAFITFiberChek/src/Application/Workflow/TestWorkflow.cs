/*
 * Adds fiber inspection on top of the capture workflow: it starts a test on the selected
 * microscope, receives the inspection callbacks, turns the result into a document model, and saves
 * it as a report, either on request or automatically. A test starts from the TestFiber command, a
 * hardware button or a finished autofocus. The test may be run by the core engine with this object
 * as its callback target, or by the microscope itself through device events. Both paths meet in
 * InspectionCompleted, which routes the result to OnInspectionSuccess or OnInspectionFailure. From
 * there AutoArchive or the SaveReport command reaches DoArchive, and the report engine's
 * write-completion handler marks the result archived. The flags IsFrozen, IsInspected, IsArchived
 * and IsOpenedFileState are shared state that every command evaluator reads. The class also opens
 * saved reports and images, links logged power-meter readings to the unsaved result, and sends
 * usage telemetry.
 */
using System;
using System.Linq;
using System.ComponentModel;
using System.Diagnostics;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Reflection;
using System.Collections;
using System.Text;
using System.Text.RegularExpressions;
using EVTARA.FIT.Analytics;
using EVTARA.FIT.DotNetCommons;
using EVTARA.FIT.DotNetCommons.Threading;
using EVTARA.FIT.Logging;
using EVTARA.FIT.SmartClassFiber;
using EVTARA.FIT.SST;
using EVTARA.FIT.USBPowerMeter;
using EVTARA.FIT.Applications;
using EVTARA.FIT.Applications.Commanding;
using EVTARA.FIT.Applications.Events;
using EVTARA.FIT.FiberChek.Application.Inspection;
using EVTARA.FIT.FiberChek.Application.LocationService;
using EVTARA.FIT.FiberChek.Application.StrataSync;
using EVTARA.FIT.FiberChek.BT;
using EVTARA.FIT.FiberChek.Database;
using EVTARA.FIT.FiberChek.Diagnostics;
using EVTARA.FIT.FiberChek.Evaluation;
using EVTARA.FIT.FiberChek.Graphix;
using EVTARA.FIT.FiberChek.Inspection;
using EVTARA.FIT.FiberChek.Inspection.Reports;
using EVTARA.FIT.FiberChek.Microscopes;
using EVTARA.FIT.FiberChek.Profiles;
using EVTARA.FIT.FiberChek.NEW.Settings;
using EVTARA.FIT.FiberChek.Application.OPM;
using Unity;

namespace EVTARA.FIT.FiberChek.Application.Workflow
{
    /// <summary>
    /// Also implements IInspectionCallbacks. TestFiberImpl passes this instance to the core test
    /// routine, so progress and results come back through the explicit interface members further
    /// down.
    /// </summary>
    public class TestWorkflow : CaptureWorkflow, ITestWorkflow, IInspectionCallbacks
    {
        #region Fields

        /// <summary>
        /// Backing stores for the public state flags. Each setter notifies under the given property
        /// name, and the command evaluators built in the constructor listen for those names.
        /// </summary>
        protected ObservableProperty<bool> _isFrozenProp;
        protected ObservableProperty<bool> _isInspectedProp;
        protected ObservableProperty<bool> _isArchivedProp;
        protected ObservableProperty<bool> _isOpenedFileStateProp;
        /// <summary>
        /// Setting this also rebuilds InspectionDocumentModel, through the NotifyPropertyChanged
        /// override.
        /// </summary>
        protected ObservableProperty<CombinedInspectionResult> _lastInspResultProp;
        protected ObservableProperty<IInspectionDocumentModel> _inspDocModelProp;

        protected CATActionCommand _testFiberCmd;
        protected ParameterizedCATActionCommand<string, string> _archiveCmd;
        protected CATActionCommand _viewReportDetailsCmd;
        protected CATActionCommand _viewReportCmd;
        /// <summary>
        /// This strategy is added to the selector's SelectNextAvailableMicroscope command. Its
        /// BaseValue is driven by !IsOpenedFileState, so switching microscopes is blocked while an
        /// opened file is on screen.
        /// </summary>
        protected CanExecuteStrategy _canSelectNextMicStgy;

        /// <summary>
        /// These events are registered in the window's event scope under the IInspectionWorkflow
        /// type, so subscribers look them up by that interface and event ID.
        /// </summary>
        protected IRaisableEvent _inspectionStartedEvent;
        protected IRaisableEvent _inspectionImageCaptureCompleteEvent;
        protected IRaisableEvent<CombinedInspectionResult> _inspectionPreviewCompletedEvent;
        protected IRaisableEvent<CombinedInspectionResult> _inspectionCompletedEvent;
        protected IRaisableEvent _reportArchiveStartedEvent;
        protected IRaisableEvent<string> _reportArchivedEvent;

        /// <summary>
        /// A single report engine is reused for every save. DoArchive overwrites its layout, user
        /// info, result, microscope and password each time, and its WriteToDiskCompleted event is
        /// what sets IsArchived.
        /// </summary>
        protected InspectionReport _reportingEngine;

        /// <summary>
        /// DateTime.MinValue means "not started". InspectionCompleted reports a duration of -1 when
        /// a start time is still MinValue, then resets both start times to MinValue.
        /// </summary>
        protected DateTime _testFiberStartTime = DateTime.MinValue;
        protected DateTime _analysisStartTime = DateTime.MinValue;
        /// <summary>
        /// Set by OpenFile from TryGetReportPath, cleared by GoLiveImpl, and read by
        /// ViewReportImpl.
        /// </summary>
        protected string _openedFileReportPath;
        /// <summary>
        /// Cache for GetPDFPassword, so the hash is computed once per instance while protection
        /// stays on.
        /// </summary>
        protected string _pdfPassword;
        protected int _testFiberTotalDurMS;
        protected int _analysisDurMS;
        protected ErrorCode _lastInspectionCode;

        /// <summary>
        /// True only while TestFiberImpl is inside its try block. While it is set, device
        /// TestFinshed events are not forwarded to InspectionCompleted, and TrackTestFiber reports
        /// it for two hardware types.
        /// </summary>
        private bool _hostInitiatedTest;
        /// <summary>
        /// Set by InspectionStarted and cleared by InspectionCompleted. It keeps a second start
        /// notification for the same test from posting another busy item or restarting the timer.
        /// </summary>
        private bool _testRunning;
        /// <summary>
        /// Cleared at inspection start and set once the first still image has fully downloaded.
        /// From then on, progress is reported as the second half of the image stage.
        /// </summary>
        private bool _firstImageReceived;

        private IWorkflow _opmWorkflow;

        /// <summary>
        /// The first item is posted when an inspection starts. The second is created lazily by the
        /// progress handlers. Both are dismissed in the finally block of InspectionCompleted and
        /// when the selected microscope changes.
        /// </summary>
        protected BusyItem _inspRunningBusyItem;
        protected BusyItem _inspRunningProgressItem;

        /// <summary>
        /// Static, so all instances share one factory and one set of loggers, created by whichever
        /// instance is constructed first.
        /// </summary>
        protected static ILoggerFactory LoggerFactory;
        private static ILogger Logger;
        private static ILogger PropertyLogger;
        private static ILogger CommandLogger;

        #endregion Fields


        #region Construction

        /// <summary>
        /// Builds the state properties, the command availability rules, the events and the event
        /// subscriptions. Commands evaluate their rules against the properties, so the properties
        /// must exist before the evaluators are configured.
        /// </summary>
        public TestWorkflow(
            IUnityContainer container,
            IMPCSelector mpcSelector,
            IUserInfoStore userInfoStore,
            INotificationService noteSvc,
            IMessageBoxService msgBoxSvc)
            : base(container, mpcSelector, noteSvc, msgBoxSvc, userInfoStore)
        {
            // Only the first construction resolves the logger factory; later instances find Logger
            // already set and reuse the static loggers.
            if (Logger == null)
            {
                LoggerFactory = _container.Resolve<ILoggerFactory>();
                Logger = LoggerFactory.CreateLogger("TestWorkflow");
                PropertyLogger = LoggerFactory.CreateLogger("TestWorkflow.ObservableProperty");
                CommandLogger = LoggerFactory.CreateLogger("TestWorkflow.Command");
            }

            // Initialize Properties
            _isFrozenProp = new ObservableProperty<bool>(this, "IsFrozen", NotifyPropertyChanged, PropertyLogger);
            // Each property is created with NotifyPropertyChanged as its change callback, so the
            // override below sees every change to these values.
            _isInspectedProp = new ObservableProperty<bool>(this, "IsInspected", NotifyPropertyChanged, PropertyLogger);
            _isArchivedProp = new ObservableProperty<bool>(this, "IsArchived", NotifyPropertyChanged, PropertyLogger);
            _isOpenedFileStateProp = new ObservableProperty<bool>(this, "IsOpenedFileState", NotifyPropertyChanged, PropertyLogger);
            _lastInspResultProp = new ObservableProperty<CombinedInspectionResult>(this, "LastInspectionResult", NotifyPropertyChanged, PropertyLogger);
            _inspDocModelProp = new ObservableProperty<IInspectionDocumentModel>(this, "InspectionDocumentModel", NotifyPropertyChanged, PropertyLogger);

            // Initialize Commands
            _testFiberCmd = new CATActionCommand(this, "TestFiber", TestFiberImpl, CommandLogger);
            // Test Fiber can run only while the workflow is active and live. It also needs a
            // selected microscope that supports inspection and is responding, plus a selected
            // calibration and profile. An SCFMicroscope must additionally have USB video and
            // pass/fail enabled.
            PropertyEvaluator<bool> canExec = new PropertyEvaluator<bool>();
            canExec.EvaluateFunction = () =>
                {
                    if (!IsActive || !IsLive)
                    {
                        return false;
                    }
                    else
                    {
                        MicroscopeBase mic = _mpcSelector.SelectedMicroscope;
                        SCFMicroscope scfMic = mic as SCFMicroscope;
                        if (mic != null
                          && mic.SupportsInspection
                          && mic.IsNotResponding == false
                          && ((scfMic == null) || (scfMic.IsUSBVideoEnabled && scfMic.IsPassFailEnabled))
                          && MPCSelector.SelectedCalibration != null
                          && MPCSelector.SelectedProfile != null)
                        {
                            return true;
                        }
                    }
                    return false;
                };
            // Each trigger names a source object and property; a change there makes the evaluator
            // run EvaluateFunction again and push the result into the command's can-execute
            // strategy.
            canExec.AddPropertyTrigger(this, "IsActive");
            canExec.AddPropertyTrigger(this, "IsLive");
            canExec.AddPropertyTrigger(_mpcSelector, "SelectedMicroscope");
            canExec.AddPropertyTrigger(_mpcSelector, "SelectedCalibration");
            canExec.AddPropertyTrigger(_mpcSelector, "SelectedProfile");
            _testFiberCmd.ConfigureCanExecuteStrategy(canExec);

            // Saving a report needs an active workflow, an inspected result that is not yet
            // archived, and no opened file on screen. After a save, the write-completion handler
            // sets IsArchived, which disables the command until GoLiveImpl clears it.
            _archiveCmd = new ParameterizedCATActionCommand<string, string>(this, "SaveReport", ArchiveImpl, CommandLogger);
            canExec = new PropertyEvaluator<bool>();
            canExec.EvaluateFunction = () =>
                {
                    return IsActive && IsInspected && !IsArchived && !IsOpenedFileState && LastInspectionResult != null;
                };
            canExec.AddPropertyTrigger(this, "IsActive");
            canExec.AddPropertyTrigger(this, "IsInspected");
            canExec.AddPropertyTrigger(this, "IsArchived");
            canExec.AddPropertyTrigger(this, "IsOpenedFileState");
            canExec.AddPropertyTrigger(this, "LastInspectionResult");
            _archiveCmd.ConfigureCanExecuteStrategy(canExec);

            // Report details need only an inspected result, so they stay available after the
            // report has been archived.
            _viewReportDetailsCmd = new CATActionCommand(this, "ViewReportDetails", ViewReportDetailsImpl, CommandLogger);
            canExec = new PropertyEvaluator<bool>();
            canExec.EvaluateFunction = () =>
                {
                    return IsActive && IsInspected && LastInspectionResult != null;
                };
            canExec.AddPropertyTrigger(this, "IsActive");
            canExec.AddPropertyTrigger(this, "IsInspected");
            canExec.AddPropertyTrigger(this, "LastInspectionResult");
            _viewReportDetailsCmd.ConfigureCanExecuteStrategy(canExec);

            // This rule goes through ConfigureIsSupportedStrategy rather than can-execute, so View
            // Report exists only in opened-file state. OpenFile sets the command's
            // CanExecuteStrategy.BaseValue separately, to whether the matching report file exists.
            _viewReportCmd = new CATActionCommand(this, "ViewReport", ViewReportImpl, CommandLogger);
            canExec = new PropertyEvaluator<bool>();
            canExec.EvaluateFunction = () =>
                {
                    return IsOpenedFileState;
                };
            canExec.AddPropertyTrigger(this, "IsOpenedFileState");
            _viewReportCmd.ConfigureIsSupportedStrategy(canExec);

            // Save Image availability depends on the current mode, checked in this order: frozen,
            // then live, then inspected. When frozen, a captured image must exist. When live, the
            // microscope must be responding, and an SCFMicroscope also needs USB video. When
            // inspected, the document model's selected image must carry pixel data.
            canExec = new PropertyEvaluator<bool>();
            canExec.EvaluateFunction = () =>
                {
                    if (!IsActive)
                    {
                        return false;
                    }
                    else if (this.IsFrozen)
                    {
                        return this.LastCapturedImage != null;
                    }
                    else if (this.IsLive)
                    {
                        var mic = this.MPCSelector.SelectedMicroscope;
                        var scfMic = mic as SCFMicroscope;
                        if (mic != null
                          && mic.IsNotResponding == false)
                        {
                            if (scfMic == null)
                            {
                                return true;
                            }
                            else
                            {
                                return scfMic.IsUSBVideoEnabled;
                            }
                        }
                    }
                    else if (this.IsInspected)
                    {
                        return this.InspectionDocumentModel != null && this.InspectionDocumentModel.SelectedImage != null && this.InspectionDocumentModel.SelectedImage.Image != null;
                    }

                    return false;
                };
            canExec.AddPropertyTrigger(_mpcSelector, "SelectedMicroscope");
            canExec.AddPropertyTrigger(this, "IsActive");
            canExec.AddPropertyTrigger(this, "IsLive");
            canExec.AddPropertyTrigger(this, "IsFrozen");
            canExec.AddPropertyTrigger(this, "IsInspected");
            // The dotted path is used because the saved image comes from a nested object;
            // replacing the model or its selected image changes what GetImageToSave would return.
            canExec.AddPropertyTrigger(this, "InspectionDocumentModel.SelectedImage.Image");
            // _saveCmd belongs to the base capture workflow. Only its availability rule is
            // replaced here, and GetImageToSave supplies the image.
            _saveCmd.ConfigureCanExecuteStrategy(canExec);

            // Initialize Events
            IEventScope eventScope = _container.Resolve<IEventScope>();
            // All six events are registered against the IInspectionWorkflow type in the resolved
            // scope, so other components can find them by interface and event ID.
            _inspectionStartedEvent = eventScope.Register(typeof(IInspectionWorkflow), EventIDs.Window.InspectionStarted);
            _inspectionImageCaptureCompleteEvent = eventScope.Register(typeof(IInspectionWorkflow), EventIDs.Window.InspectionImageCaptureComplete);
            _inspectionPreviewCompletedEvent = eventScope.Register<CombinedInspectionResult>(typeof(IInspectionWorkflow), EventIDs.Window.InspectionPreviewCompleted);
            _inspectionCompletedEvent = eventScope.Register<CombinedInspectionResult>(typeof(IInspectionWorkflow), EventIDs.Window.InspectionCompleted);
            _reportArchivedEvent = eventScope.Register<string>(typeof(IInspectionWorkflow), EventIDs.Window.ReportArchived);
            _reportArchiveStartedEvent = eventScope.Register(typeof(IInspectionWorkflow), EventIDs.Window.ReportArchiveStarted);

            // Power-meter readings are observed on the root scope, so readings logged anywhere in
            // the application reach OnOPMReadingLogged. Autofocus events come from this window's
            // scope only.
            eventScope.Root.GetEvent<ReadingsLoggedEventArgs>(EventIDs.Application.OPMReadingsLogged).AddHandler(this.OnOPMReadingLogged);
            var event_ = eventScope.GetEvent<AutoFocusEventArgs>(EventIDs.Window.AutoFocusEvent);
            event_.AddHandler(this.OnAutoFocusEvent);

            // Initialize interface event handlers
            _reportingEngine = new InspectionReport();
            // Write completion is the only place that sets IsArchived to true. Saving a report
            // therefore counts as done only after this event fires.
            _reportingEngine.WriteToDiskCompleted += new EventHandler<WriteToDiskCompletedEventArgs>(reportingEngine_WriteToDiskCompleted);
            // The base value of this strategy is fed by the evaluator set up below.
            // MyChainingFunction is passed in as its chaining function.
            _canSelectNextMicStgy = new CanExecuteStrategy(MyChainingFunction);
            canExec = new PropertyEvaluator<bool>();
            canExec.EvaluateFunction = () =>
                {
                    return !IsOpenedFileState;
                };
            canExec.AddPropertyTrigger(this, "IsOpenedFileState");
            // With PropertyName and Target set, each evaluation writes its result into the
            // strategy's BaseValue rather than into a command.
            canExec.PropertyName = "BaseValue";
            canExec.Target = _canSelectNextMicStgy;
            // Evaluates once immediately, so the strategy starts with the right value before any
            // trigger property changes.
            canExec.Evaluate();
            _mpcSelector.SelectNextAvailableMicroscope.AddCanExecuteStrategy(_canSelectNextMicStgy);
            // Adds the evaluator to _keepAliveRefs, so this workflow keeps a strong reference to
            // it for as long as the workflow lives.
            _keepAliveRefs.Add(canExec);
        }

        #endregion Construction


        #region Properties

        public ICATCommand TestFiber
        {
            get { return _testFiberCmd; }
        }

        /// <summary>
        /// True while a captured still image is shown and not yet inspected. CaptureImpl sets it;
        /// GoLiveImpl, OnInspectionSuccess and OpenFile clear it.
        /// </summary>
        public virtual bool IsFrozen
        {
            get { return _isFrozenProp.Value; }
            protected set { _isFrozenProp.Value = value; }
        }

        public bool IsInspected
        {
            get { return _isInspectedProp.Value; }
            protected set { _isInspectedProp.Value = value; }
        }

        /// <summary>
        /// Set only by the report write-completion handler; GoLiveImpl clears it.
        /// </summary>
        public virtual bool IsArchived
        {
            get { return _isArchivedProp.Value; }
            protected set { _isArchivedProp.Value = value; }
        }

        /// <summary>
        /// True while a report or image loaded from disk is shown. It hides View Report otherwise,
        /// blocks saving and blocks selecting the next microscope.
        /// </summary>
        public virtual bool IsOpenedFileState
        {
            get { return _isOpenedFileStateProp.Value; }
            protected set { _isOpenedFileStateProp.Value = value; }
        }

        /// <summary>
        /// Assigning here rebuilds InspectionDocumentModel before the setter returns.
        /// </summary>
        public CombinedInspectionResult LastInspectionResult
        {
            get { return _lastInspResultProp.Value; }
            protected set { _lastInspResultProp.Value = value; }
        }

        public IInspectionDocumentModel InspectionDocumentModel
        {
            get { return _inspDocModelProp.Value; }
            protected set { _inspDocModelProp.Value = value; }
        }

        #endregion Properties


        #region Event Handlers Overrides

        /// <summary>
        /// Calls the base first so normal listeners are notified, then keeps the document model in
        /// step with the result. A null result produces a NullInspectionDocumentModel rather than a
        /// null model. OnInspectionFailure relies on this order, because it clears the model only
        /// after the setter has rebuilt it.
        /// </summary>
        protected override void NotifyPropertyChanged(string propertyName)
        {
            base.NotifyPropertyChanged(propertyName);
            if (propertyName == "LastInspectionResult")
            {
                if (LastInspectionResult != null)
                {
                    InspectionDocumentModel = new InspectionDocumentModel(LastInspectionResult, LoggerFactory, _selectionSettings);
                }
                else
                {
                    InspectionDocumentModel = new NullInspectionDocumentModel();
                }
            }
        }

        /// <summary>
        /// The frozen state is entered only when the base capture actually produced an image; a
        /// failed capture leaves the flags unchanged.
        /// </summary>
        protected override void CaptureImpl()
        {
            base.CaptureImpl();
            if (LastCapturedImage != null)
            {
                IsFrozen = true;
                IsInspected = false;
            }
        }

        /// <summary>
        /// Clears every display flag and the opened report path before calling the base, so
        /// evaluators re-run against the live state. Quick still capture is then reapplied to the
        /// current SCFMicroscope.
        /// </summary>
        protected override void GoLiveImpl()
        {
            IsFrozen = false;
            IsInspected = false;
            IsArchived = false;
            IsOpenedFileState = false;
            _openedFileReportPath = null;
            base.GoLiveImpl();

            if (_curSCFMic != null)
            {
                _curSCFMic.DolphinDevHost.StillImageCapture = StillImageCaptureType.Quick;
            }
        }

        /// <summary>
        /// Picks the image for the base Save Image command. A frozen capture is used first, then
        /// the inspected document's selected image; in any other state the result is null.
        /// </summary>
        protected override FCProImageBase GetImageToSave()
        {
            if (IsFrozen)
            {
                return LastCapturedImage;
            }
            else if (IsInspected && InspectionDocumentModel != null)
            {
                return InspectionDocumentModel.SelectedImage;
            }
            return null;
        }

        #endregion Event Handlers Overrides


        #region Event/Command Handlers that Replace Actions on Base

        public IEvent InspectionStartedEvent
        {
            get { return _inspectionStartedEvent; }
        }

        public IEvent InspectionImageCaptureCompletedEvent
        {
            get { return _inspectionImageCaptureCompleteEvent; }
        }

        public IEvent<CombinedInspectionResult> InspectionCompletedEvent
        {
            get { return _inspectionCompletedEvent; }
        }

        /// <summary>
        /// Collects the microscope, profile and inspection options, then hands the test to the core
        /// application with this instance as the callback target.
        /// </summary>
        private void TestFiberImpl()
        {
            var microscope = _mpcSelector.SelectedMicroscope;
            var profile = _mpcSelector.SelectedProfile;
            var callbacks = this as IInspectionCallbacks;
            var scratchView = _reportingSettings.EnableScratchView;
            bool findDefects = false;
            // For the four listed microscope types, the outside-zone defect search comes from the
            // microscope object itself, which is cast to SCFMicroscope. Every other type reads the
            // P5000i settings value.
            switch (microscope.MicroscopeType)
            {
                case MicroscopeType.DaisyNT:
                case MicroscopeType.Probender:
                case MicroscopeType.SNAPNT:
                case MicroscopeType.FiberView:
                    findDefects = ((SCFMicroscope)microscope).InspectOutsideZones;
                    break;
                default:
                    findDefects = _microscopeSettings.P5000i.FindDefectsOutsizeZones;
                    break;
            }
            var doCentration = _microscopeSettings.Centration.EnableTest;
            var horizontalCentrationLimit = _microscopeSettings.Centration.HorizontalLimit;
            var verticalCentrationLimit = _microscopeSettings.Centration.VerticalLimit;
            // The radial centration limit is passed only when the microscope's device host is a
            // BTMDeviceHost; otherwise the core receives null.
            int? radialCentrationLimitUM = default(int?);
            if (microscope is SCFMicroscope)
            {
                var hostBTM = (((SCFMicroscope)microscope).DolphinDevHost) as BTMDeviceHost;
                if (hostBTM != null)
                {
                    radialCentrationLimitUM = hostBTM.MinCentrationUM;
                }
            }

            // The finally block always resets _hostInitiatedTest and dismisses the busy item, even
            // if the core TestFiber call throws.
            try
            {
                _hostInitiatedTest = true;
                var runOnUIThread = false;
                runOnUIThread = true;
                // Tests on an SCFMicroscope go through PseudoWaitHandle.RunAndWait; every other
                // microscope calls the core routine directly on the current thread.
                if (microscope is SCFMicroscope && runOnUIThread)
                {
                    PseudoWaitHandle.RunAndWait(() =>
                    {
                        FCProCore.App.TestFiber(microscope, profile, callbacks, scratchView, findDefects, doCentration, horizontalCentrationLimit, verticalCentrationLimit, radialCentrationLimitUM);
                    });
                }
                else
                {
                    FCProCore.App.TestFiber(microscope, profile, callbacks, scratchView, findDefects, doCentration, horizontalCentrationLimit, verticalCentrationLimit, radialCentrationLimitUM);
                }
            }
            finally
            {
                _hostInitiatedTest = false;
                // Dismisses the busy item that InspectionStarted posted, in case no completion
                // callback has already done so.
                _noteSvc.TryDismissItem(ref _inspRunningBusyItem);
            }
        }

        public IParameterizedCATCommand<string, string> SaveReport
        {
            get { return _archiveCmd; }
        }

        /// <summary>
        /// An empty filePath means "ask the user". A relative path is resolved against the report
        /// folder, and the save itself is done by DoArchive.
        /// </summary>
        protected virtual void ArchiveImpl(string filePath, string comments)
        {
            UserInfo userInfo = null;
            // Empty unless the selected microscope is an SCFMicroscope. Path.Combine skips an
            // empty segment, so without a serial the reports go directly under the report folder.
            string kvdSerialNumber = "";
            if (this._mpcSelector.SelectedMicroscope is SCFMicroscope)
            {
                kvdSerialNumber = ((SCFMicroscope)this._mpcSelector.SelectedMicroscope).UniqueID;
            }
            string saveDir = GetSaveDirectory(kvdSerialNumber);
            if (MiscUtils.IsNullOrEmpty(filePath))
            {
                FileDialogParams fileDialogParams = new FileDialogParams();
                fileDialogParams.Filter = "Html Files (*.html)|*.html|PDF Files (*.pdf)|*.pdf";
                // Filter index 1 selects the HTML entry and 2 the PDF entry, following the order
                // in the filter string. The dialog therefore opens on the format chosen in the
                // settings.
                fileDialogParams.FilterIndex = (_reportingSettings.Format == ReportFormat.HTML) ? 1 : 2;
                if (saveDir != null)
                {
                    // Creates the default folder before the dialog opens, so InitialDirectory
                    // points at a folder that exists.
                    if(!Directory.Exists(saveDir))
                    {
                        Directory.CreateDirectory(saveDir);
                    }
                    fileDialogParams.InitialDirectory = saveDir;
                }
                filePath = _container.Resolve<IFileDialogService>().GetSaveFilePath(fileDialogParams);
                // The user cancelled the dialog, so nothing is saved and no event is raised.
                if (MiscUtils.IsNullOrEmpty(filePath))
                {
                    return;
                }
                // OnDeviceSaved is called only on the dialog path, not for a path passed in as the
                // command parameter.
                OnDeviceSaved(kvdSerialNumber);
            }
            // Example: with the report folder set to C:\Reports, a microscope serial of S1 and the
            // name fiber.pdf, the file resolves to C:\Reports\S1\fiber.pdf. Under the XML layout
            // with the matching edition flag, the name goes under the sync agent's XML folder
            // instead.
            if (!Path.IsPathRooted(filePath))
            {
                if (FCProEnvironment.IsBTEdition && _reportingSettings.Layout == ReportLayout.OpenReachXML)
                {
                    filePath = Path.Combine(SyncAgentPaths.OpenReachXmlDir, filePath);
                }
                else
                {
                    filePath = Path.Combine(_reportingSettings.Folder, kvdSerialNumber, filePath);
                }
            }
            // userInfo is passed as null here, so DoArchive loads the stored user info itself.
            DoArchive(filePath, comments, userInfo, _reportingSettings.AutoIncrementFiberID);

            // if auto increment is off, the user has manually selected either Save or Save As...
            // we want to make the Save As...'s custom info settings default.
            if (!_reportingSettings.AutoIncrementFiberID && userInfo != null)
            {
                _userInfoStore.PutUserInfo(userInfo);
            }
        }

        /// <summary>
        /// Central save routine used by ArchiveImpl and AutoArchive. LastInspectionResult must be
        /// non-null: the archive command's rule requires it, and AutoArchive runs right after
        /// OnInspectionSuccess has set it.
        /// </summary>
        private void DoArchive(string filePath, string comments, UserInfo userInfo, bool incrementFiberID)
        {
            var e = new CATEventArgs(this);
            // A handler can set Handled to cancel the whole save. No report is written, no fiber
            // ID is incremented and no telemetry is sent.
            _reportArchiveStartedEvent.RaiseEvent(e);
            if (e.Handled)
            {
                return;
            }

            if (userInfo == null)
            {
                userInfo = _userInfoStore.GetUserInfo();
            }

            // The count of linked power-meter readings is taken before saving and is reported to
            // telemetry at the end.
            int reportOpmReadingCount = LastInspectionResult.LinkedOPMReadings.Count;
            ReportLayout reportLayout = ReportLayout.FiberChek;
            if (FCProEnvironment.IsBTEdition && _reportingSettings.Layout == ReportLayout.OpenReachXML)
            {
                reportLayout = ReportLayout.OpenReachXML;
            }
            _reportingEngine.ReportLayout = reportLayout;
            _reportingEngine.UserInfo = userInfo;
            _reportingEngine.CombinedInspectionResult = LastInspectionResult;
            // The comments are written into the shared result object itself, so they stay on
            // LastInspectionResult. AutoArchive passes null, which clears any earlier comment.
            _reportingEngine.CombinedInspectionResult.Comments = comments;
            _reportingEngine.SelectedMicroscope = _mpcSelector.SelectedMicroscope;
            _reportingEngine.PDFPassword = GetPDFPassword();

            // The file extension wins over the format setting. Example: with HTML in the settings,
            // "fiber.pdf" is saved as PDF, while "fiber.txt" is renamed to "fiber.html" and saved
            // as HTML.
            ReportFormat reportFormat = _reportingSettings.Format; // the format specified by user settings
            string ext = Path.GetExtension(filePath).ToLowerInvariant(); // the extension from the file path
            if (ext == ".pdf")
            {
                reportFormat = ReportFormat.PDF;
            }
            else if (ext == ".html")
            {
                reportFormat = ReportFormat.HTML;
            }
            else
            {
                // we don't support this extension -- fall back to user settings
                if (_reportingSettings.Format == ReportFormat.HTML)
                {
                    ext = ".html";
                }
                else
                {
                    ext = ".pdf";
                }
                filePath = Path.ChangeExtension(filePath, ext);
            }

            // SCF microscopes also get a per-serial folder, a DeviceInfo.json file and JSON
            // metadata attached to the result. Other microscopes skip all of this.
            string kvdSerialNumber = "";
            if (this._mpcSelector.SelectedMicroscope is SCFMicroscope)
            {
                var selectedMicroscope = this._mpcSelector.SelectedMicroscope as SCFMicroscope;
                kvdSerialNumber = selectedMicroscope.UniqueID;
                string kvdDir = Path.Combine(_reportingSettings.Folder, kvdSerialNumber);
                if (!Directory.Exists(kvdDir))
                {
                    Directory.CreateDirectory(kvdDir);
                }

                var device = new StrataSyncDevice(selectedMicroscope);
                // An existing device-info file is read first, so the values it holds are kept.
                // Current user info is then filled in, and the file is written back.
                string deviceInfoPath = Path.Combine(kvdDir, "StrataSync", "DeviceInfo.json");
                if (File.Exists(deviceInfoPath))
                {
                    device.readFromFile(deviceInfoPath);
                }
                UserInfo syncUserInfo = _userInfoStore.GetUserInfo();
                device.fillInUserInfo(syncUserInfo);

                // Records where the report is being written (the report's parent folder) and the
                // per-microscope base folder in the device file.
                DirectoryInfo parent = Directory.GetParent(filePath);
                device.ImportDirPath = parent.FullName;
                device.BaseDirPath = kvdDir;
                device.writeToFile();

                string gpsCoodinate;
                // GPSData is attached by OnInspectionSuccess when a location was known. Without
                // it, the placeholder "NA,NA,NA" is used.
                if (LastInspectionResult.AuxInfoPersistent.HasProperty("GPSData"))
                {
                    gpsCoodinate = LastInspectionResult.AuxInfoPersistent.GetString("GPSData");
                }
                else
                {
                    gpsCoodinate = "NA,NA,NA";
                }

                string connectorId = "";
                // A second device object is built fresh for the metadata; it is not read from
                // DeviceInfo.json.
                var deviceInfo = new StrataSyncDevice((SCFMicroscope)this._mpcSelector.SelectedMicroscope);
                var metaDataMap = new PropertyMap();
                AppUtils.WriteCommonMetadata(
                  "TESTDATA.Inspection Report",
                  userInfo,
                  LastInspectionResult.InspectionTimeStamp,
                  gpsCoodinate,
                  connectorId,
                  deviceInfo,
                  metaDataMap);
                // Each report holds one fiber, so the detail text is either "1 passed" or "1
                // failed".
                metaDataMap.SetString("OverallResult", (LastInspectionResult.CombinedEvaluation.PassesAll) ? "pass" : "fail");
                metaDataMap.SetString("ResultDetails", (LastInspectionResult.CombinedEvaluation.PassesAll) ? "1 passed" : "1 failed");
                metaDataMap.SetString("ProfileName", this.MPCSelector.SelectedProfile.Name);
                // The metadata is stored on the result before SaveInspectionReport is called.
                LastInspectionResult.AuxInfoPersistent.Set("JSONData", SSTUtils.ToJSONString(metaDataMap, false));
            }

            bool withSupportFiles = _reportingSettings.SaveSupportFiles;
            // The report culture is taken from the main thread.
            _reportingEngine.ReportCulture = MainThread.CurrentCulture;
            FCProCore.App.SaveInspectionReport(_reportingEngine, filePath, reportFormat, withSupportFiles);

            // The fiber ID advances only after the save call, and the new value is stored at once.
            // AutoArchive always passes true; a manual save passes the auto-increment setting.
            if (incrementFiberID)
            {
                userInfo.FiberID.DoIncrement();
                _userInfoStore.PutUserInfo(userInfo);
            }
            TrackSaveReport(1, reportOpmReadingCount, LastInspectionResult);
        }

        /// <summary>
        /// Builds a map of short keys to string values describing the microscope, the result, the
        /// report settings and which user-info fields are filled, and sends it as a "Save Report"
        /// event. Any exception is logged as a warning and swallowed, so telemetry problems never
        /// fail a save.
        /// </summary>
        protected void TrackSaveReport(int fiberCount, int opmReadingCount, CombinedInspectionResult cir, IDictionary<string, string> auxProps = null)
        {
            try
            {
                const int isWorkflow = 1;
                // Dictionary.Add throws if a key is added twice; that exception ends up in the
                // catch below and no event is sent.
                Dictionary<string, string> props = new Dictionary<string, string>();
                var mic = _mpcSelector.SelectedMicroscope;
                if (mic != null)
                {
                    props.Add("mic", mic.FullName);
                    if (mic.MicroscopeType != MicroscopeType.FIP400)
                    {
                        props.Add("af", mic.SupportsAutoFocus ? "1" : "0");
                    }
                    if (mic is SCFMicroscope)
                    {
                        props.Add("lbl", ((SCFMicroscope)mic).Label);
                        props.Add("hwt", ((SCFMicroscope)mic).DolphinDevHost.HardwareType.ToString());
                        if (mic.CurrentFirmware != null)
                        {
                            props.Add("fw", mic.CurrentFirmware.ToString());
                        }
                        props.Add("cxnType", SCFUtils.FormatConnectionType(mic.ConnectionType));
                        var bt = ((SCFMicroscope)mic).DolphinDevHost as BTMDeviceHost;
                        if (bt != null)
                        {
                            int afCnt;
                            // The autofocus and motor step counts are added only when the device
                            // query succeeds and returns a non-negative value.
                            if (bt.GetAutoFocusCount(out afCnt) && afCnt >= 0)
                            {
                                props.Add("afCnt", afCnt.ToInvariantString());
                            }
                            long stepCnt;
                            if (bt.GetFocusMotorStepCount(out stepCnt) && stepCnt >= 0)
                            {
                                props.Add("stepCnt", stepCnt.ToString(CultureInfo.InvariantCulture));
                            }
                        }
                    }
                }
                if (cir != null)
                {
                    // The profile comes from the low-magnification result when there is one,
                    // otherwise from the high-magnification result.
                    InspectionProfile profile = null;
                    if (cir.LowMagResult != null)
                    {
                        profile = cir.LowMagResult.Profile;
                    }
                    if (profile == null && cir.HighMagResult != null)
                    {
                        profile = cir.HighMagResult.Profile;
                    }
                    if (profile != null)
                    {
                        props.Add("prof", profile.Name);
                    }
                    if (cir.AuxInfoPersistent.HasProperty("OpticalSetting"))
                    {
                        props.Add("cal", cir.AuxInfoPersistent.GetString("OpticalSetting"));
                    }
                    if (profile != null)
                    {
                        props.Add("ft", profile.FiberType.ToString());
                    }
                    if (cir.CombinedEvaluation != null)
                    {
                        props.Add("pass", cir.CombinedEvaluation.PassesAll ? "1" : "0");
                        if (!cir.CombinedEvaluation.PassesAll && cir.CombinedEvaluation.Zones != null)
                        {
                            // One digit per zone, in zone order. Example: three zones where only
                            // the second fails gives "1,0,1".
                            props.Add("zones", string.Join(",", cir.CombinedEvaluation.Zones.Select(z => z.PassesAll ? "1" : "0")));
                        }
                    }
                    if (cir.LowMagResult != null
                        && cir.LowMagResult.Image != null
                        && cir.LowMagResult.Image.Metadata != null)
                    {
                        // The focus quality is scaled by 100 and rounded, then paired with the
                        // focus region as an integer. Example: a quality of 0.876 in region 2
                        // gives "88,2".
                        int q = (int)Math.Round(cir.LowMagResult.Image.Metadata.FocusQuality * 100);
                        props.Add("lofo", string.Format("{0},{1}", q, (int)cir.LowMagResult.Image.Metadata.FocusRegion));
                    }
                    if (cir.HighMagResult != null
                        && cir.HighMagResult.Image != null
                        && cir.HighMagResult.Image.Metadata != null)
                    {
                        int q = (int)Math.Round(cir.HighMagResult.Image.Metadata.FocusQuality * 100);
                        props.Add("hifo", string.Format("{0},{1}", q, (int)cir.HighMagResult.Image.Metadata.FocusRegion));
                    }
                    props.Add("tcne", string.IsNullOrWhiteSpace(cir.Comments) ? "0" : "1"); // test comment exists
                    // This uid was stored on the result by TrackTestFiber, so the save event can
                    // be matched to the test event for the same inspection.
                    if (cir.AuxInfoPersistent.HasProperty("uid"))
                    {
                        props.Add("uid", cir.AuxInfoPersistent.GetString("uid"));
                    }
                }
                var format = _reportingSettings.Format;
                if (isWorkflow == 0)
                {
                    if (mic != null && mic.MicroscopeType != MicroscopeType.P5000i)
                    {
                        props.Add("sve", _reportingSettings.EnableScratchView ? "1" : "0");
                    }
                    props.Add("ssf", _reportingSettings.SaveSupportFiles ? "1" : "0");
                    if (format == ReportFormat.PDF)
                    {
                        props.Add("ppPDF", _reportingSettings.PasswordProtectPDF ? "1" : "0");
                    }
                    props.Add("rm", _reportingSettings.Method.ToString());
                }
                props.Add("rd", _reportingSettings.DisplayAfterArchive.ToString());
                if (_reportingSettings.LinkOPMWithReport)
                {
                    props.Add("orc", opmReadingCount.ToInvariantString());
                }
                if (isWorkflow == 0)
                {
                    var layout = _reportingSettings.Layout;
                    props.Add("layout", layout.ToString());
                    if (layout == ReportLayout.SingleFileForMultipleFibers)
                    {
                        props.Add("count", fiberCount.ToInvariantString());
                    }
                }
                props.Add("format", format.ToString());

                var ui = _userInfoStore.GetUserInfo();
                var userinfo = new PropertyMap();
                IPropertyList fields = userinfo.SetNewPropertyList("f");
                if (isWorkflow == 0)
                {
                    userinfo.SetInt("cfc", ui.GetCustomFieldNames().Count());
                }

                // Keyed by field name; duplicate names would make ToDictionary throw, which the
                // catch absorbs.
                var d = ui.Fields.ToDictionary(fi => fi.Name);
                // Only the standard field names are reported, each as a small map saying whether
                // it has a value. For fields valid in file names, the sort index and active state
                // are included too.
                foreach (var s in UserInfo.StandardFieldNames)
                {
                    if (d.ContainsKey(s))
                    {
                        var fi = d[s];
                        var fp = fields.AddNewPropertyMap();
                        fp.SetBool("ne", !MiscUtils.IsNullOrWhiteSpace(fi.Value)); // field value not empty
                        if (fi.IsValidFileNameField)
                        {
                            fp.SetInt("si", fi.SortIndex);
                            fp.SetBool("ia", fi.IsActive);
                        }
                    }
                }
                StringBuilder sb = new StringBuilder();
                // The field maps are serialized to a JSON string and sent as one property value.
                SSTUtils.WriteJSON(userinfo, sb);
                props.Add("userinfo", sb.ToString());

                if (auxProps != null)
                {
                    // Values in auxProps replace built-in entries that have the same key, through
                    // the indexer, instead of throwing as Add would.
                    foreach (var kv in auxProps)
                    {
                        props[kv.Key] = kv.Value;
                    }
                }
                ActivityMonitor.Instance.TrackEvent("Inspection", "Save Report", props);
            }
            catch (Exception e)
            {
                Logger.Warn("ActivityMonitor exception", e);
            }
        }

        /// <summary>
        /// Returns null and clears the cache when password protection is off and neither edition
        /// flag is set. Otherwise it builds the password once: MD5 of the machine name's UTF-16
        /// bytes gives the 16 bytes the Guid constructor needs, formatted as an upper-case
        /// hyphenated GUID string. The cached value is then reused until protection is switched
        /// off.
        /// </summary>
        protected string GetPDFPassword()
        {
            if (!_reportingSettings.PasswordProtectPDF && !FCProEnvironment.IsATTEdition && !FCProEnvironment.IsBTEdition)
            {
                _pdfPassword = null;
            }
            else if (_pdfPassword == null)
            {
                using (var md5 = System.Security.Cryptography.MD5.Create())
                {
                    byte[] ha = md5.ComputeHash(Encoding.Unicode.GetBytes(Environment.MachineName));
                    _pdfPassword = (new Guid(ha)).ToString("D").ToUpper();
                }
            }
            return _pdfPassword;
        }

        /// <summary>
        /// Can be raised off the UI thread, so it re-invokes itself through the thread marshaller
        /// and does its work only on the marshalled call. It sets IsArchived (which disables
        /// saving), raises ReportArchived with the written path, and under the XML layout posts a
        /// toast naming the file.
        /// </summary>
        protected virtual void reportingEngine_WriteToDiskCompleted(object sender, WriteToDiskCompletedEventArgs e)
        {
            if (_threadMarshaller.IsInvokeRequired())
            {
                _threadMarshaller.Invoke(new Action<object, WriteToDiskCompletedEventArgs>(reportingEngine_WriteToDiskCompleted), new object[] { sender, e });
                return;
            }

            IsArchived = true;

            var winArgs = new CATEventArgs<string>(this, e.FilePath);
            _reportArchivedEvent.RaiseEvent(winArgs);

            if (FCProEnvironment.IsBTEdition && _reportingSettings.Layout == ReportLayout.OpenReachXML)
            {
                LocalizedString message = new LocalizedString("OpenReachXmlSaved", Path.GetFileName(e.FilePath));
                _noteSvc.PostToast(new ToastNotification(message.Key, message.Value));
            }
        }

        public IEvent ReportArchiveStartedEvent
        {
            get { return _reportArchiveStartedEvent; }
        }

        public IEvent<string> ReportArchivedEvent
        {
            get { return _reportArchivedEvent; }
        }

        public ICATCommand ViewReportDetails
        {
            get { return _viewReportDetailsCmd; }
        }

        /// <summary>
        /// Uses a separate report engine, so the shared engine's settings are left alone. The
        /// details HTML is built from a template under the install directory. When no report viewer
        /// is registered, only a warning is logged.
        /// </summary>
        private void ViewReportDetailsImpl()
        {
            if (LastInspectionResult != null)
            {
                InspectionReport reportEngine = new InspectionReport();
                reportEngine.CombinedInspectionResult = LastInspectionResult;

                string path = Path.Combine(FCProEnvironment.InstallDirectory, Properties.Settings.Default.Reporting_DetailViewTemplate);
                string detailsHtml = reportEngine.CreateInspectionDetails(path);

                IReportViewer view = _container.TryResolve<IReportViewer>();
                if (view != null)
                {
                    view.ShowHTML(detailsHtml);
                }
                else
                {
                    Logger.Warn("No implementation of {0}", typeof(IReportViewer));
                }
            }
        }

        /// <summary>
        /// Routes a file by extension. Reports go to the viewer, images and .fcir results are
        /// loaded as an inspected, opened-file view, and .opm files only raise FileOpened. A
        /// missing file is logged and ignored, and unknown extensions are ignored without any
        /// message.
        /// </summary>
        public virtual void OpenFile(string filePath)
        {
            if (File.Exists(filePath) == false)
            {
                Logger.Warn("Tried to open file \"{0}\" but it does not exist.", filePath);
                return;
            }

            string ext = Path.GetExtension(filePath).ToLowerInvariant();
            switch (ext)
            {
                case ".html":
                case ".pdf":
                    IReportViewer viewer = _container.TryResolve<IReportViewer>();
                    if (viewer != null)
                    {
                        viewer.Show(filePath);
                    }
                    else
                    {
                        Logger.Warn("No implementation of {0}", typeof(IReportViewer));
                    }
                    _fileOpenedEvent.RaiseEvent(new CATEventArgs<string>(this, filePath));
                    break;

                case ".bmp":
                case ".png":
                case ".gif":
                case ".jpg":
                case ".jpeg":
                case ".fcir":
                    // When a microscope is selected, or a file is already open here, the file is
                    // passed to the application model's OpenFile command instead of being loaded
                    // into this workflow.
                    if (this._mpcSelector.SelectedMicroscope != null || this.IsOpenedFileState)
                    {
                        _container.Resolve<IApplicationModel>().OpenFile.Execute(filePath);
                    }
                    else
                    {
                        CombinedInspectionResult cir = null;
                        IInspectionDocumentModel idm = null;
                        if (ext == ".fcir")
                        {
                            // A .fcir file is deserialized into a result. Other image files build
                            // the document model from the path, and the result is taken from the
                            // model, which may be null.
                            CombinedInspectionResult.Deserialize(filePath, out cir);
                            if (cir != null)
                            {
                                idm = new InspectionDocumentModel(cir, _container.Resolve<ILoggerFactory>());
                            }
                        }
                        else
                        {
                            idm = new InspectionDocumentModel(filePath);
                            cir = idm.SourceInspectionResult;
                        }
                        if (cir != null || idm != null)
                        {
                            // Setting a non-null result already rebuilds the document model from
                            // it, so idm is used only when cir is null. In that case the null
                            // result has just installed a NullInspectionDocumentModel, which idm
                            // then replaces.
                            LastInspectionResult = cir;
                            if ((this.InspectionDocumentModel == null || cir == null) && idm != null)
                            {
                                this.InspectionDocumentModel = idm;
                            }
                            _openedFileReportPath = TryGetReportPath(filePath);
                            // File.Exists returns false for a null path, so View Report stays
                            // disabled when no report path could be built.
                            _viewReportCmd.CanExecuteStrategy.BaseValue = File.Exists(_openedFileReportPath);

                            this.IsFrozen = false;
                            this.IsLive = false;
                            this.IsInspected = true;
                            this.IsInHomeState = false;
                            // IsOpenedFileState is set last, after the other flags. It shows View
                            // Report, disables saving and blocks the next-microscope command.
                            this.IsOpenedFileState = true;
                            _fileOpenedEvent.RaiseEvent(new CATEventArgs<string>(this, filePath));
                        }
                    }
                    break;
                case ".opm":
                    this._fileOpenedEvent.RaiseEvent(new CATEventArgs<string>(this, filePath));
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// Derives the report name from an image name. The magnification tags are removed, then
        /// .html is tried, and .pdf is used otherwise even if no such file exists. Example:
        /// "C:\r\fiber1[lowmag].png" gives "C:\r\fiber1.html" when that file exists, else
        /// "C:\r\fiber1.pdf". Any exception is swallowed and whatever was computed so far, possibly
        /// null, is returned.
        /// </summary>
        private string TryGetReportPath(string imageFilePath)
        {
            // May return NULL
            string reportFilePath = null;
            try
            {
                reportFilePath = Regex.Replace(imageFilePath, @"\[lowmag\]|\[highmag\]|\[highmag-scratchview\]", "");
                reportFilePath = Path.ChangeExtension(reportFilePath, "html");
                if (!File.Exists(reportFilePath))
                {
                    reportFilePath = Path.ChangeExtension(reportFilePath, "pdf");
                }
            }
            catch
            {
            }
            return reportFilePath;
        }

        public ICATCommand ViewReport
        {
            get { return _viewReportCmd; }
        }

        /// <summary>
        /// Reopens the stored report path through OpenFile, which sends .html and .pdf files to the
        /// report viewer.
        /// </summary>
        private void ViewReportImpl()
        {
            OpenFile(_openedFileReportPath);
        }

        #endregion Event/Command Handlers that Replace Actions on Base


        #region Public methods to expose protected functionality.

        /// <summary>
        /// This is only used during testing.  See also 'IInspectionCallbacks.InspectionCompleted'.
        /// </summary>
        /// <param name="inspectionResult"></param>
        public void InjectInspectionResult(CombinedInspectionResult inspectionResult)
        {
            ((IInspectionCallbacks)this).InspectionCompleted(null, inspectionResult);
        }

        #endregion Public methods to expose protected functionality.


        #region IInspectionCallbacks

        /// <summary>
        /// Can be reached from the core callbacks and from the device TestStarted event. The
        /// _testRunning guard means only the first call for a test clears the error, posts the busy
        /// item, raises InspectionStarted and starts the timer.
        /// </summary>
        void IInspectionCallbacks.InspectionStarted()
        {
            if (_testRunning)
            {
                return;
            }

            _testRunning = true;
            _firstImageReceived = false;
            Logger.Debug("Running Inspection...");

            _noteSvc.TryDismissItem(ref _curErrorItem);
            _inspRunningBusyItem = _noteSvc.PostBusyItem("Running Inspection...");
            var e = new CATEventArgs(this);
            _inspectionStartedEvent.RaiseEvent(e);
            _testFiberStartTime = DateTime.Now;
        }

        /// <summary>
        /// Marks the end of image capture. The busy message is updated, and the analysis timer that
        /// InspectionCompleted measures against is started.
        /// </summary>
        void IInspectionCallbacks.InspectionCaptureCompleted()
        {
            Logger.Debug("Image Capture Finished. Running Analysis...");
            if (_inspRunningBusyItem != null)
            {
                _inspRunningBusyItem.Message = ("Image Capture Finished. Running Analysis...").Localize();
            }
            var e = new CATEventArgs(this);
            _inspectionImageCaptureCompleteEvent.RaiseEvent(e);
            _analysisStartTime = DateTime.Now;
        }

        /// <summary>
        /// Example: if the test started 2500 ms before this call, _testFiberTotalDurMS becomes
        /// 2500; a start time still at MinValue gives -1. Both start times are reset here, so a
        /// later completion without a new start also reports -1.
        /// </summary>
        void IInspectionCallbacks.InspectionCompleted(FCProDocumentVisuals document, CombinedInspectionResult result)
        {
            _testRunning = false;
            Logger.Debug("Inspection Completed");
            _testFiberTotalDurMS = -1;
            if (_testFiberStartTime != DateTime.MinValue)
            {
                _testFiberTotalDurMS = (int)(DateTime.Now - _testFiberStartTime).TotalMilliseconds;
            }
            _testFiberStartTime = DateTime.MinValue;
            _analysisDurMS = -1;
            if (_analysisStartTime != DateTime.MinValue)
            {
                _analysisDurMS = (int)(DateTime.Now - _analysisStartTime).TotalMilliseconds;
            }
            _analysisStartTime = DateTime.MinValue;

            // If a preview handler sets Handled, the method returns before the result is applied,
            // but the finally block still dismisses both busy items. Reading result.InspectionCode
            // means result must not be null.
            try
            {
                var e = new CATEventArgs<CombinedInspectionResult>(this, result);
                _inspectionPreviewCompletedEvent.RaiseEvent(e);
                if (e.Handled)
                {
                    return;
                }

                TrackTestFiber(result, _testFiberTotalDurMS, _analysisDurMS);
                _lastInspectionCode = result.InspectionCode;
                // The pass code takes the success path and each listed failure code takes the
                // failure path; both then raise InspectionCompleted. Any other code changes no
                // state and raises no completion event.
                switch (result.InspectionCode)
                {
                    case ErrorCode.Inspection_Pass:
                        OnInspectionSuccess(result);
                        e = new CATEventArgs<CombinedInspectionResult>(this, result);
                        _inspectionCompletedEvent.RaiseEvent(e);
                        break;

                    case ErrorCode.Inspection_Fail_Inner_Zone_IFD:
                    case ErrorCode.Inspection_Fail_Core_Zone_Timeout:
                    case ErrorCode.Inspection_Fail_Cladding_Zone_Timeout:
                    case ErrorCode.Inspection_Fail_Other_Zone_Timeout:
                    case ErrorCode.Inspection_Fail_Overall_IFD:
                    case ErrorCode.Inspection_Fail_Contact_Zone_Timeout:
                    case ErrorCode.HighMagFocus_FarTooDim:
                    case ErrorCode.LowMagFocus_FarTooDim:
                    case ErrorCode.Inspection_Fail_Unacceptable_Scratch:
                    case ErrorCode.Inspection_NoPassFailLicense:
                    case ErrorCode.Inspection_ROItoCenter_TooFar:
                    case ErrorCode.Inspection_ROI_Bad:
                    case ErrorCode.Inspection_USB_Stalled:
                        OnInspectionFailure(result);
                        e = new CATEventArgs<CombinedInspectionResult>(this, result);
                        _inspectionCompletedEvent.RaiseEvent(e);
                        break;
                }
            }
            finally
            {
                _noteSvc.TryDismissItem(ref _inspRunningProgressItem);
                _noteSvc.TryDismissItem(ref _inspRunningBusyItem);
            }
        }

        /// <summary>
        /// Sends a "Test Fiber" event only when the activity monitor is enabled. It also writes a
        /// fresh 16-hex-digit uid into the result's persistent info, which TrackSaveReport reports
        /// later. With telemetry disabled, the result gets no uid.
        /// </summary>
        private void TrackTestFiber(CombinedInspectionResult cir, int testFiberTime, int analysisTime)
        {
            if (!ActivityMonitor.Instance.IsEnabled)
            {
                return;
            }

            try
            {
                Dictionary<string, string> props = new Dictionary<string, string>();

                props.Add("code", cir.InspectionCode.ToString().Replace("Inspection_", ""));
                var mic = _mpcSelector.SelectedMicroscope;
                if (mic != null)
                {
                    props.Add("mic", mic.FullName);
                    if (mic.MicroscopeType != MicroscopeType.FIP400 && mic.MicroscopeType != MicroscopeType.P5000i)
                    {
                        props.Add("af", mic.SupportsAutoFocus ? "1" : "0");
                    }
                    if (mic is SCFMicroscope)
                    {
                        props.Add("lbl", ((SCFMicroscope)mic).Label);
                        var hwt = ((SCFMicroscope)mic).DolphinDevHost.HardwareType;
                        props.Add("hwt", hwt.ToString());
                        if (mic.CurrentFirmware != null)
                        {
                            props.Add("fw", mic.CurrentFirmware.ToString());
                        }
                        if (hwt == DolphinHardwareType.Vortex2 || hwt == DolphinHardwareType.VortexRm)
                        {
                            // Whether the test was started by the host is reported only for two
                            // hardware types.
                            props.Add("hostInit", _hostInitiatedTest.ToString());
                        }
                        props.Add("cxnType", SCFUtils.FormatConnectionType(mic.ConnectionType));
                    }
                }
                InspectionProfile profile = null;
                if (cir.LowMagResult != null)
                {
                    profile = cir.LowMagResult.Profile;
                }
                if (profile == null && cir.HighMagResult != null)
                {
                    profile = cir.HighMagResult.Profile;
                }
                if (profile != null)
                {
                    props.Add("prof", profile.Name);
                }
                if (cir.AuxInfoPersistent.HasProperty("OpticalSetting"))
                {
                    props.Add("cal", cir.AuxInfoPersistent.GetString("OpticalSetting"));
                }
                if (profile != null)
                {
                    props.Add("ft", profile.FiberType.ToString());
                }
                if (cir.CombinedEvaluation != null)
                {
                    props.Add("pass", cir.CombinedEvaluation.PassesAll ? "1" : "0");
                    if (!cir.CombinedEvaluation.PassesAll && cir.CombinedEvaluation.Zones != null)
                    {
                        props.Add("zones", string.Join(",", cir.CombinedEvaluation.Zones.Select(z => z.PassesAll ? "1" : "0")));
                    }
                }
                if (cir.LowMagResult != null
                    && cir.LowMagResult.Image != null
                    && cir.LowMagResult.Image.Metadata != null)
                {
                    int q = (int)Math.Round(cir.LowMagResult.Image.Metadata.FocusQuality * 100);
                    props.Add("lofo", string.Format("{0},{1}", q, (int)cir.LowMagResult.Image.Metadata.FocusRegion));
                }
                if (cir.HighMagResult != null
                    && cir.HighMagResult.Image != null
                    && cir.HighMagResult.Image.Metadata != null)
                {
                    int q = (int)Math.Round(cir.HighMagResult.Image.Metadata.FocusQuality * 100);
                    props.Add("hifo", string.Format("{0},{1}", q, (int)cir.HighMagResult.Image.Metadata.FocusRegion));
                }
                // Durations are reported only when positive, so the -1 "not measured" value and
                // zero are left out.
                if (testFiberTime > 0)
                {
                    props.Add("totalDur", testFiberTime.ToInvariantString());
                }
                if (analysisTime > 0)
                {
                    props.Add("anlysDur", analysisTime.ToInvariantString());
                }

                ulong uid = Guid.NewGuid().ToULong();
                props.Add("uid", uid.ToString("X16"));
                cir.AuxInfoPersistent.Set("uid", uid.ToString("X16"));

                ActivityMonitor.Instance.TrackEvent("Inspection", "Test Fiber", props);
            }
            catch (Exception e)
            {
                Logger.Warn("ActivityMonitor exception", e);
            }
        }

        /// <summary>
        /// Builds a label from the result's microscope, profile and fiber type, with "unknown" as
        /// the default, plus OS and hardware details. It sends timing entries only for durations
        /// other than -1.
        /// </summary>
        private static void TrackTiming(CombinedInspectionResult result, int testFiberTime, int analysisTime)
        {
            Dictionary<string, string> props = new Dictionary<string, string>();

            if (result != null)
            {
                string ms = "unknown";
                string pf = "unknown";
                string ft = "unknown";
                if (result.LowMagResult != null && result.LowMagResult.Image != null)
                {
                    ms = result.LowMagResult.Image.Metadata.MicroscopeFullName;
                }
                else if (result.HighMagResult != null && result.HighMagResult.Image != null)
                {
                    ms = result.HighMagResult.Image.Metadata.MicroscopeFullName;
                }
                if (result.LowMagResult != null && result.LowMagResult.Profile != null)
                {
                    pf = result.LowMagResult.Profile.Name;
                }
                else if (result.HighMagResult != null && result.HighMagResult.Profile != null)
                {
                    pf = result.HighMagResult.Profile.Name;
                }
                if (result.LowMagResult != null && result.LowMagResult.Profile != null)
                {
                    ft = FiberTypeUtils.GetName(result.LowMagResult.Profile.FiberType);
                }
                else if (result.HighMagResult != null && result.HighMagResult.Profile != null)
                {
                    ft = FiberTypeUtils.GetName(result.HighMagResult.Profile.FiberType);
                }
                props.Add("mic", ms);
                props.Add("prof", pf);
                props.Add("ft", ft);
                props.Add("os", ComputerInfo.OS);
                props.Add("hw", ComputerInfo.Processor + " " + ComputerInfo.TotalRAMGB.ToString("f1") + " GB RAM");

                byte[] rand = Guid.NewGuid().ToByteArray();
                // The random id is the two 64-bit halves of a new GUID XORed together, formatted
                // as hexadecimal with at least 8 digits.
                var id = System.BitConverter.ToUInt64(rand, 0) ^ System.BitConverter.ToUInt64(rand, 8);
                props.Add("id", id.ToString("X8"));
            }

            if (testFiberTime != -1)
            {
                ActivityMonitor.Instance.TrackTiming("Inspection/Test Fiber", ActivityMonitor.GetKVPLabelString(props), testFiberTime);
            }
            if (analysisTime != -1)
            {
                ActivityMonitor.Instance.TrackTiming("Inspection/Test Fiber/Analysis", ActivityMonitor.GetKVPLabelString(props), analysisTime);
            }
        }

        protected void BuildScratchView(CombinedInspectionResult result)
        {
        }

        /// <summary>
        /// Shows the inspected result and clears the frozen and live flags. It warns about core
        /// saturation, attaches GPS data, and then either saves automatically or prepares a
        /// quick-save file name.
        /// </summary>
        protected virtual void OnInspectionSuccess(CombinedInspectionResult result)
        {
            Logger.Debug("");
            LastInspectionResult = result;
            IsFrozen = false;
            IsLive = false;
            IsInspected = true;
            IsInHomeState = false;
            // The high-magnification saturation check runs first, so when both magnifications
            // saturate only the high-magnification warning is posted. The existing error
            // notification is dismissed only in the final branch.
            if (LastInspectionResult.HighMagResult != null && LastInspectionResult.HighMagResult.Evaluation.PassesCoreSaturation == false)
            {
                // core saturated for high mag, notify user that analysis may not be accurate
                PostErrorNotification(new LocalizedString(ErrorCode.Inspection_HighMag_CoreSaturated.FullName()));
            }
            else if (LastInspectionResult.LowMagResult != null && LastInspectionResult.LowMagResult.Evaluation.PassesCoreSaturation == false)
            {
                // core saturated for low mag, notify user that analysis may not be accurate
                PostErrorNotification(new LocalizedString(ErrorCode.Inspection_LowMag_CoreSaturated.FullName()));
            }
            else if (FCProEnvironment.IsScratchArtifactEdition)
            {
                string scratchArtifactMessage = LastInspectionResult.AuxInfo.GetString("ScratchArtifactMessage");
                if (scratchArtifactMessage != null)
                {
                    _noteSvc.PostToast(new ToastNotification("ScratchArtifactMessage", scratchArtifactMessage));
                }
            }
            else
            {
                DismissErrorNotification();
            }

            ILocationService locSvc = _container.Resolve<ILocationService>();
            if (locSvc.LastKnownLocation != null)
            {
                // Written as "latitude,longitude" with invariant formatting, for example
                // "45.5,-73.6". DoArchive later reads it for the report metadata.
                result.AuxInfoPersistent.Set("GPSData", string.Format(CultureInfo.InvariantCulture, "{0},{1}", locSvc.LastKnownLocation.Latitude, locSvc.LastKnownLocation.Longitude));
            }

            bool autoSave = false;
            // The single-file multi-fiber layout never saves automatically. Auto always saves,
            // AutoIfPass saves only a passing result, and any other method leaves the save to the
            // user.
            if (_reportingSettings.Layout == ReportLayout.SingleFileForMultipleFibers)
            {
                autoSave = false;
            }
            else if (_reportingSettings.Method == ReportingMethod.Auto)
            {
                autoSave = true;
            }
            else if (_reportingSettings.Method == ReportingMethod.AutoIfPass)
            {
                autoSave = LastInspectionResult.CombinedEvaluation.PassesAll;
            }
            if (autoSave)
            {
                // don't pause here... continue on...
                AutoArchive();
            }
            else
            {
                // autoArchive builds the suggested filename.  if we don't do autoArchive, we still want
                // a suggested filename if the reporting method is 'quick save'.
                if (_reportingSettings.Method == ReportingMethod.QuickSave)
                {
                    // Prefills the SaveReport parameter only when it is blank, with a name built
                    // from the user fields and no extension; DoArchive adds the extension later.
                    if (String.IsNullOrWhiteSpace(SaveReport.Param1))
                    {
                        var ui = _userInfoStore.GetUserInfo();
                        SaveReport.Param1 = BuildAutoArchiveFileName(ui, null);
                    }
                }
            }
        }

        /// <summary>
        /// Returns to live first, then stores the failed result, which rebuilds the model. The
        /// model is then cleared directly through the backing property, so no failed inspection is
        /// shown. The notification depends on the failure code.
        /// </summary>
        protected virtual void OnInspectionFailure(CombinedInspectionResult result)
        {
            GoLiveImpl();
            LastInspectionResult = result;
            _inspDocModelProp.Value = null;

            Logger.Error("Inspection error = " + LastInspectionResult.InspectionCode);
            if (result.InspectionCode == ErrorCode.Inspection_NoPassFailLicense)
            {
                MicroscopeBase mic = _mpcSelector.SelectedMicroscope;
                if (mic != null)
                {
                    // The missing-license message names the microscope and the localized Setup and
                    // Licensing menu path; nothing is posted when no microscope is selected.
                    LocalizedString lstr = new LocalizedString("NotifyNoPassFail",
                      mic.DisplayName,
                      "Main Window/Setup".Localize(),
                      "Licensing".Localize());

                    PostErrorNotification(lstr);
                }
            }
            else if(result.InspectionCode == ErrorCode.Inspection_USB_Stalled)
            {
                string message = result.InspectionCode.Localize(FCProAppInfo.AppName);
                // A USB stall is shown in a modal message box, posted asynchronously through the
                // thread marshaller. The failure handler returns without waiting for the user.
                _threadMarshaller.InvokeAsync(() =>
                {
                    _msgBoxService.Show(message, MessageBoxResponse.OK, MessageBoxType.Error);
                });
            }
            else
            {
                PostErrorNotification(new LocalizedString(result.InspectionCode.FullName()));
            }
        }

        /// <summary>
        /// Chooses the folder and extension, builds a file name from the stored user info, makes it
        /// valid for that folder, and saves with no comments and with the fiber ID incremented.
        /// </summary>
        protected void AutoArchive()
        {
            Logger.Debug("");
            string filePathNoFilename = null;   // this is the directory
            string reportExtension = null;
            if (FCProEnvironment.IsBTEdition && _reportingSettings.Layout == ReportLayout.OpenReachXML)
            {
                filePathNoFilename = SyncAgentPaths.OpenReachXmlDir;
                reportExtension = "xml";
            }
            else
            {
                string kvdSerialNumber = "";
                if (this._mpcSelector.SelectedMicroscope is SCFMicroscope)
                {
                    kvdSerialNumber = ((SCFMicroscope)this._mpcSelector.SelectedMicroscope).UniqueID;
                }
                filePathNoFilename = Path.Combine(_reportingSettings.Folder, kvdSerialNumber);
                // The extension is the format enum name in lower case, for example PDF becomes
                // "pdf".
                reportExtension = _reportingSettings.Format.ToString().ToLowerInvariant();
            }
            var ui = _userInfoStore.GetUserInfo();
            string reportFileName = BuildAutoArchiveFileName(ui, reportExtension);
            reportFileName = MiscUtils.MakeValidFileNameWithPath(filePathNoFilename, reportFileName, "_");

            DoArchive(Path.Combine(filePathNoFilename, reportFileName), null, ui, true);
        }

        /// <summary>
        /// Joins the values of active user fields, in SortIndex order, with the user's separator.
        /// The Fiber ID field uses the running counter. Other values longer than 30 characters are
        /// cut to 30, and empty values are skipped. Example: Job "A12" before Fiber ID 7 with
        /// separator "_" and extension "pdf" gives "A12_7.pdf".
        /// </summary>
        protected string BuildAutoArchiveFileName(UserInfo userInfo, string extension)
        {
            var Values = (from f in userInfo.Fields
                          where f.IsActive
                          orderby f.SortIndex
                          select f).ToList();

            List<string> fields = new List<string>();
            foreach (InfoField field in Values)
            {
                if (field.Name == "Fiber ID")
                {
                    fields.Add(userInfo.FiberID.ToString());
                }
                else if (!string.IsNullOrEmpty(field.Value))
                {
                    string fName = field.Value;
                    if (fName.Length > 30)
                    {
                        fName = fName.Substring(0, 30);
                    }
                    fields.Add(fName);
                }
            }
            string filename = String.Join(userInfo.FieldSeparatorField.Value, fields.ToArray());
            // Characters that cannot appear in a file name are replaced with "_" before the
            // extension is added.
            filename = MiscUtils.MakeValidFileName(filename, "_");

            if (!string.IsNullOrEmpty(extension))
            {
                filename = filename + "." + extension;
            }

            return filename;
        }

        /// <summary>
        /// Links a logged power-meter reading to the current result only when linking is enabled
        /// and this or the OPM workflow is active. The result must also be inspected and not yet
        /// archived, so readings are not added to a report after it has been saved.
        /// </summary>
        protected virtual void OnOPMReadingLogged(ReadingsLoggedEventArgs args)
        {
            if (_reportingSettings.LinkOPMWithReport)
            {
                if (IsActive || this.OPMWorkflowIsActive)
                {
                    if (IsInspected && !IsArchived && LastInspectionResult != null)
                    {
                        LastInspectionResult.LinkedOPMReadings.Add(args.ReadingValues);
                    }
                }
            }
        }

        protected bool OPMWorkflowIsActive
        {
            get
            {
                if (_opmWorkflow == null)
                {
                    return false;
                }
                return _opmWorkflow.IsActive;
            }
        }

        /// <summary>
        /// Changing the calibration while a frozen or inspected image is shown returns to live, so
        /// the next test uses the new calibration.
        /// </summary>
        protected override void OnSelectedCalChanged()
        {
            if (!IsLive)
            {
                _goLiveCmd.Execute();
            }
        }

        protected override void OnSelectedProfileChanged()
        {
            if (!IsLive)
            {
                _goLiveCmd.Execute();
            }
        }

        /// <summary>
        /// Hardware buttons act only while this workflow is active, and the event is then marked
        /// handled. What each button does depends on the current mode: live, frozen or inspected.
        /// </summary>
        protected override void OnMicroscopeButtonPressed(CATEventArgs<ButtonEventArgs> args)
        {
            if (!IsActive)
            {
                return;
            }

            args.Handled = true;
            bool capture = args.Arg.CaptureButtonPressed;
            bool focus = args.Arg.FocusButtonPressed;
            bool mag = args.Arg.MagnificationButtonPressed;

            if (IsLive)
            {
                if (capture && !focus)
                {
                    TestFiber.Execute();
                }
                else if (focus && !capture)
                {
                    _liveMicControls.RunAutoFocus.Execute();
                }
                else if (capture && focus)
                {
                    // With test-on-autofocus off, autofocus runs now and the test follows. With it
                    // on, only autofocus starts, and OnAutoFocusEvent begins the test after a
                    // successful finish.
                    if (_microscopeSettings.AutoFocus.TestOnAutoFocus == false)
                    {
                        _liveMicControls.RunAutoFocus.ExecuteNow();
                        TestFiber.Execute();
                    }
                    else
                    {
                        _liveMicControls.RunAutoFocus.Execute();
                    }
                }
            }
            else if (IsFrozen)
            {
                if (capture && !focus)
                {
                    SaveImage.Execute(null);
                }
                else if (focus && !capture)
                {
                    GoLive.Execute();
                }
                else if (capture && focus)
                {
                    GoLive.Execute();
                }
            }
            else if (IsInspected)
            {
                // In inspected mode, the capture button saves the report on an autofocus-capable
                // microscope of the FV family; on any other microscope it returns to live.
                if (capture && !focus)
                {
                    MicroscopeBase baseMic = _mpcSelector.SelectedMicroscope;
                    if (baseMic != null
                      && MicroscopeUtils.IsFVFamily(baseMic.MicroscopeType)
                      && baseMic.SupportsAutoFocus == true)
                    {
                        SaveReport.Execute();
                    }
                    else
                    {
                        GoLive.Execute();
                    }
                }
                else if (focus && !capture)
                {
                    GoLive.Execute();
                }
                else if (capture && focus)
                {
                    GoLive.Execute();
                }
                else if (mag && !capture && !focus)
                {
                    // The magnification button alone switches the displayed magnification of the
                    // inspected document.
                    InspectionDocumentModel.ToggleMagnification.Execute();
                }
            }
        }

        /// <summary>
        /// Starts a test only after a successful autofocus finish while the workflow is live and
        /// active. Whether to test depends on the hardware type. For one type, either the device
        /// flag or the app setting is enough. For two types, the device flag must be off and the
        /// app setting on. For other types, only the app setting counts.
        /// </summary>
        protected virtual void OnAutoFocusEvent(CATEventArgs<AutoFocusEventArgs> e)
        {
            AutoFocusEventArgs args = e.Arg;
            if (args.ErrorCode == ErrorCode.Success
              && args.EventType == AutoFocusEventType.AutoFocusFinished
              && IsLive
              && IsActive)
            {
                var testOnAF = _microscopeSettings.AutoFocus.TestOnAutoFocus;
                if (_curSCFMic != null)
                {
                    switch (_curSCFMic.DolphinDevHost.HardwareType)
                    {
                        case DolphinHardwareType.VTM2:
                            testOnAF = _curSCFMic.TestOnAutoFocus || _microscopeSettings.AutoFocus.TestOnAutoFocus;
                            break;
                        case DolphinHardwareType.Vortex2:
                        case DolphinHardwareType.VortexRm:
                            testOnAF = !_curSCFMic.TestOnAutoFocus && _microscopeSettings.AutoFocus.TestOnAutoFocus;
                            break;
                    }
                }
                if (testOnAF)
                {
                    TestFiber.Execute();
                    ActivityMonitor.Instance.TrackEvent("Inspection", "AutoFocus", "TestOnAutoFocus");
                }
            }
        }

        /// <summary>
        /// Moves the device event subscriptions from the previous SCFMicroscope to the newly
        /// selected one. A new microscope is tracked only while this workflow is selected. Removing
        /// a handler with a new delegate works because delegates with the same target and method
        /// compare equal.
        /// </summary>
        protected override void OnSelectedMicChanged()
        {
            base.OnSelectedMicChanged();
            if (_curSCFMic != null)
            {
                this._curSCFMic.TestStarted -= new EventHandler(curSCFMic_TestStarted);
                this._curSCFMic.TestFinshed -= new EventHandler45<CombinedInspectionResult>(curSCFMic_TestFinshed);
                this._curSCFMic.StillImageProgress -= new EventHandler<ProgressEventArgs>(curSCFMic_StillImageProgress);
                this._curSCFMic.FeatureMapProgress -= new EventHandler<ProgressEventArgs>(curSCFMic_FeatureMapProgress);
                this._curSCFMic.InspectionXmlProgress -= new EventHandler<ProgressEventArgs>(curSCFMic_InspectionXmlProgress);
            }
            if (_curBTMDevHost != null)
            {
                _curBTMDevHost.SaveButtonPressed -= new EventHandler(curBTMDevHost_SaveButtonPressed);
            }
            _curSCFMic = IsSelected ? _mpcSelector.SelectedMicroscope as SCFMicroscope : null;
            if (_curSCFMic != null)
            {
                this._curSCFMic.TestStarted += new EventHandler(curSCFMic_TestStarted);
                this._curSCFMic.TestFinshed += new EventHandler45<CombinedInspectionResult>(curSCFMic_TestFinshed);
                this._curSCFMic.StillImageProgress += new EventHandler<ProgressEventArgs>(curSCFMic_StillImageProgress);
                this._curSCFMic.FeatureMapProgress += new EventHandler<ProgressEventArgs>(curSCFMic_FeatureMapProgress);
                this._curSCFMic.InspectionXmlProgress += new EventHandler<ProgressEventArgs>(curSCFMic_InspectionXmlProgress);

                // For two hardware types, the capture button is switched to save mode, both
                // through the microscope API and by a direct device command, and auto-centering
                // follows the settings.
                if (_curSCFMic.DolphinDevHost.HardwareType == DolphinHardwareType.Vortex2
                    || _curSCFMic.DolphinDevHost.HardwareType == DolphinHardwareType.VortexRm)
                {
                    _curSCFMic.SetCaptureButtonMode(CaptureButtonMode.SaveButton);
                    _curSCFMic.IsAutoCenterOn = _microscopeSettings.IsAutoCenterOn;
                    _curSCFMic.DolphinDevHost.SendCommand("SAVEBUTTONMODE SAVE");
                }
                _curSCFMic.DolphinDevHost.StillImageCapture = StillImageCaptureType.Quick;

                _curBTMDevHost = (_curSCFMic.DolphinDevHost as BTMDeviceHost);
                if (_curBTMDevHost != null)
                {
                    _curBTMDevHost.SaveButtonPressed += new EventHandler(curBTMDevHost_SaveButtonPressed);
                }
            }
            else
            {
                _curBTMDevHost = null;
            }
            // Clears busy and error items left from the previous microscope once this workflow is
            // selected.
            if (IsSelected)
            {
                _noteSvc.TryDismissItem(ref _inspRunningBusyItem);
                _noteSvc.TryDismissItem(ref _inspRunningProgressItem);
                DismissErrorNotification();
            }
        }

        protected virtual void curSCFMic_TestStarted(object sender, EventArgs e)
        {
            if (IsSelected)
            {
                ((IInspectionCallbacks)this).InspectionStarted();
            }
        }

        /// <summary>
        /// Device-side completions are handled only when the host did not start the test, because
        /// host-started tests report back through the core callbacks. The completion is forwarded
        /// with no document visuals.
        /// </summary>
        protected virtual void curSCFMic_TestFinshed(object sender, CombinedInspectionResult inspectionResult)
        {
            if (_hostInitiatedTest == false && IsSelected)
            {
                if (_reportingSettings.EnableScratchView)
                {
                    BuildScratchView(inspectionResult);
                }
                ((IInspectionCallbacks)this).InspectionCompleted(null, inspectionResult);
            }
        }

        /// <summary>
        /// The two still images together make up 75% of the progress bar. Example: halfway through
        /// the second image gives 50 × 0.375 = 18.75, plus 37.5, shown as "56%" at stage 2.
        /// </summary>
        protected override void curSCFMic_StillImageProgress(object sender, ProgressEventArgs e)
        {
            if (IsSelected)
            {
                double pctDownload = 100.0 * (double)e.Current / (double)e.Target;

                // account for first image coming down
                if (e.Current >= e.Target)
                {
                    _firstImageReceived = true;
                }

                // each image is 37.5% of the whole workload
                pctDownload *= 0.375;
                if (_firstImageReceived)
                {
                    pctDownload += 37.5;
                }

                string message = "Running inspection... {#}%".Localize(pctDownload.ToString("f0"), _firstImageReceived ? 2 : 1);
                // The progress item is created on the first update and reused after that.
                // InspectionCompleted dismisses it.
                if (_inspRunningProgressItem == null)
                {
                    _inspRunningProgressItem = _noteSvc.PostBusyItem("TestWorkflow.InspectionProgress", message);
                }
                else
                {
                    _inspRunningProgressItem.Message = message;
                }
            }
        }

        private void curSCFMic_FeatureMapProgress(object sender, ProgressEventArgs e)
        {
            if (IsSelected)
            {
                // scf feature map download is 12.5% of the whole workload...
                double pctDownload = 100.0 * (double)e.Current / (double)e.Target;

                // both images are 75% of the whole
                pctDownload = 75 + pctDownload * 0.125;

                string message = "Running inspection... {#}%".Localize(pctDownload.ToString("f0"), 3);
                if (_inspRunningProgressItem == null)
                {
                    _inspRunningProgressItem = _noteSvc.PostBusyItem("TestWorkflow.InspectionProgress", message);
                }
                else
                {
                    _inspRunningProgressItem.Message = message;
                }
            }
        }

        private void curSCFMic_InspectionXmlProgress(object sender, ProgressEventArgs e)
        {
            if (IsSelected)
            {
                // xml data file download is 12.5% of the whole workload...
                double pctDownload = 100.0 * (double)e.Current / (double)e.Target;

                // both images and the feature map are 87.5% of the whole
                pctDownload = 87.5 + pctDownload * 0.125;

                string message = "Running inspection... {#}%".Localize(pctDownload.ToString("f0"), 4);
                if (_inspRunningProgressItem == null)
                {
                    _inspRunningProgressItem = _noteSvc.PostBusyItem("TestWorkflow.InspectionProgress", message);
                }
                else
                {
                    _inspRunningProgressItem.Message = message;
                }
            }
        }

        protected override void curBTMDevHost_SaveButtonPressed(object sender, EventArgs e)
        {
            // The device save button goes through the SaveReport command with no parameters.
            SaveReport.Execute();
        }

        #endregion IInspectionCallbacks

        #region Overrides

        /// <summary>
        /// Reapplies quick still capture whenever the workflow becomes active, matching what
        /// GoLiveImpl and microscope selection set.
        /// </summary>
        protected override void OnIsActiveChanged()
        {
            base.OnIsActiveChanged();
            if (IsActive && _curSCFMic != null)
            {
                _curSCFMic.DolphinDevHost.StillImageCapture = StillImageCaptureType.Quick;
            }
        }

        #endregion Overrides
    }
}
