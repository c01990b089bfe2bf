/*
 * Base for workflows built on the selected microscope's live video. The constructor resolves the
 * shared settings from the container and builds three commands. Capture may run only while active,
 * live and with a microscope selected; GoLive only while active; SaveImage has no rule. It
 * registers the captured, go-live and file-opened events and listens for microscope buttons and
 * selector changes. UpdateVideo keeps at most one microscope streaming and re-checks selection,
 * activity, liveness and the selected microscope whenever one of them changes. Capture freezes a
 * frame and leaves the live and home states; GoLive restores them. Subclasses supply the image to
 * save and react to calibration, profile, button and device events.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using EVTARA.FIT.Analytics;
using EVTARA.FIT.Applications;
using EVTARA.FIT.Applications.Commanding;
using EVTARA.FIT.Applications.Events;
using EVTARA.FIT.DotNetCommons;
using EVTARA.FIT.DotNetCommons.Threading;
using EVTARA.FIT.FiberChek.Database;
using EVTARA.FIT.FiberChek.Graphix;
using EVTARA.FIT.FiberChek.Microscopes;
using EVTARA.FIT.FiberChek.NEW.Settings;
using EVTARA.FIT.SmartClassFiber;
using Unity;

namespace EVTARA.FIT.FiberChek.Application.Workflow
{
    /// <summary>
    /// A workflow on the selected microscope's live video: go live, capture (freeze) a still image and save it.
    /// It runs while it is both selected in its manager and active (its view is shown).
    /// </summary>
    public abstract class CaptureWorkflow : ICaptureWorkflow
    {
        #region Fields

        protected IUnityContainer _container;
        protected IMPCSelector _mpcSelector;
        protected INotificationService _noteSvc;
        protected IMessageBoxService _msgBoxService;
        protected IUserInfoStore _userInfoStore;
        protected ISelections _selectionSettings;
        protected IReporting _reportingSettings;
        protected IMicroscope _microscopeSettings;
        protected ILiveMicroscopeControls _liveMicControls;
        protected IThreadMarshaller _threadMarshaller;
        protected List<object> _keepAliveRefs = new List<object>();

        protected CATActionCommand _captureCmd;
        protected CATActionCommand _goLiveCmd;
        protected CATActionCommand<string> _saveCmd;

        protected IRaisableEvent<FCProImage> _imageCapturedEvent;
        protected IRaisableEvent _goLiveEvent;
        protected IRaisableEvent<string> _fileOpenedEvent;

        protected SCFMicroscope _curSCFMic;
        protected BTMDeviceHost _curBTMDevHost;
        /// <summary>
        /// The error notification currently posted; it is passed by reference to the service when
        /// dismissed.
        /// </summary>
        protected ErrorNotification _curErrorItem;

        /// <summary>
        /// The microscope whose video this workflow started; UpdateVideo compares against it to
        /// know what to stop.
        /// </summary>
        private MicroscopeBase _videoMic;
        private bool _isActive;
        private bool _isSelected;
        /// <summary>
        /// Both start true, so the GoLiveImpl run by Load changes neither flag and raises no change
        /// for them unless an image was captured before.
        /// </summary>
        private bool _isLive = true;
        private bool _isInHomeState = true;
        private bool _isLoading;
        private bool _isLoaded;
        private FCProImage _lastCapturedImage;

        #endregion Fields

        #region Construction

        protected CaptureWorkflow(IUnityContainer container, IMPCSelector mpcSelector, INotificationService noteSvc,
            IMessageBoxService msgBoxSvc, IUserInfoStore userInfoStore)
        {
            _container = container;
            _mpcSelector = mpcSelector;
            _noteSvc = noteSvc;
            _msgBoxService = msgBoxSvc;
            _userInfoStore = userInfoStore;
            _selectionSettings = container.Resolve<ISelections>();
            _reportingSettings = container.Resolve<IReporting>();
            _microscopeSettings = container.Resolve<IMicroscope>();
            _liveMicControls = container.Resolve<ILiveMicroscopeControls>();
            _threadMarshaller = ThreadMarshallerService.GetThreadMarshaller();

            _captureCmd = new CATActionCommand(this, "Capture", CaptureImpl);
            // The rule is evaluated again whenever any of the three triggering properties changes.
            var canExec = new PropertyEvaluator<bool>(() => IsActive && IsLive && _mpcSelector.SelectedMicroscope != null);
            canExec.AddPropertyTrigger(this, "IsActive");
            canExec.AddPropertyTrigger(this, "IsLive");
            canExec.AddPropertyTrigger(_mpcSelector, "SelectedMicroscope");
            _captureCmd.ConfigureCanExecuteStrategy(canExec);
            _goLiveCmd = new CATActionCommand(this, "GoLive", GoLiveImpl);
            canExec = new PropertyEvaluator<bool>(() => IsActive);
            canExec.AddPropertyTrigger(this, "IsActive");
            _goLiveCmd.ConfigureCanExecuteStrategy(canExec);
            _saveCmd = new CATActionCommand<string>(this, "SaveImage", SaveImageImpl);

            IEventScope eventScope = container.Resolve<IEventScope>();
            // The events are registered with IInspectionWorkflow as owner type under the window
            // event IDs.
            _imageCapturedEvent = eventScope.Register<FCProImage>(typeof(IInspectionWorkflow), EventIDs.Window.ImageCaptured);
            _goLiveEvent = eventScope.Register(typeof(IInspectionWorkflow), EventIDs.Window.GoLive);
            _fileOpenedEvent = eventScope.Register<string>(typeof(IInspectionWorkflow), EventIDs.Window.FileOpened);
            eventScope.GetEvent<ButtonEventArgs>(EventIDs.Window.MicroscopeButtonEvent).AddHandler(OnMicroscopeButtonPressed);
            _mpcSelector.PropertyChanged += mpcSelector_PropertyChanged;
        }

        #endregion Construction

        #region Properties

        public IWorkflowManager WorkflowManager { get; internal set; }

        public IMPCSelector MPCSelector
        {
            get { return _mpcSelector; }
        }

        public bool IsActive
        {
            get { return _isActive; }
            set
            {
                if (_isActive != value)
                {
                    _isActive = value;
                    NotifyPropertyChanged("IsActive");
                    // The hook runs after the notification; the base hook re-checks the video.
                    OnIsActiveChanged();
                }
            }
        }

        /// <summary>
        /// Set by the manager when it selects this workflow or another.
        /// </summary>
        public bool IsSelected
        {
            get { return _isSelected; }
            // Only code in the same assembly, such as the workflow manager, can set this.
            internal set
            {
                if (_isSelected != value)
                {
                    _isSelected = value;
                    NotifyPropertyChanged("IsSelected");
                    // Selection takes part in the video rule, so the same hook as a microscope
                    // change re-checks it.
                    OnSelectedMicChanged();
                }
            }
        }

        public bool IsLive
        {
            get { return _isLive; }
            protected set
            {
                if (_isLive != value)
                {
                    _isLive = value;
                    NotifyPropertyChanged("IsLive");
                    // Leaving live stops the video; going live starts it again if the workflow is
                    // also selected and active.
                    UpdateVideo();
                }
            }
        }

        public bool IsInHomeState
        {
            get { return _isInHomeState; }
            protected set
            {
                if (_isInHomeState != value)
                {
                    _isInHomeState = value;
                    NotifyPropertyChanged("IsInHomeState");
                    // The event is raised only on entering the home state, not on leaving it.
                    if (value && EnteredHomeState != null)
                    {
                        EnteredHomeState(this, EventArgs.Empty);
                    }
                }
            }
        }

        public FCProImage LastCapturedImage
        {
            get { return _lastCapturedImage; }
            protected set
            {
                // There is no equality test, so setting the same image notifies again.
                _lastCapturedImage = value;
                NotifyPropertyChanged("LastCapturedImage");
            }
        }

        public bool IsLoading
        {
            get { return _isLoading; }
        }

        public bool IsLoaded
        {
            get { return _isLoaded; }
        }

        public ICATCommand Capture
        {
            get { return _captureCmd; }
        }

        public ICATCommand GoLive
        {
            get { return _goLiveCmd; }
        }

        public ICATCommand<string> SaveImage
        {
            get { return _saveCmd; }
        }

        public IEvent<FCProImage> ImageCapturedEvent
        {
            get { return _imageCapturedEvent; }
        }

        public IEvent GoLiveEvent
        {
            get { return _goLiveEvent; }
        }

        public event EventHandler EnteredHomeState;

        public event PropertyChangedEventHandler PropertyChanged;

        #endregion Properties

        #region Actions

        /// <summary>
        /// GoLiveImpl runs synchronously between setting and clearing IsLoading. There is no guard,
        /// so calling Load again repeats go-live and the notifications.
        /// </summary>
        public void Load()
        {
            _isLoading = true;
            NotifyPropertyChanged("IsLoading");
            GoLiveImpl();
            _isLoading = false;
            _isLoaded = true;
            NotifyPropertyChanged("IsLoading");
            NotifyPropertyChanged("IsLoaded");
        }

        public void GoToHomeState()
        {
            GoLiveImpl();
        }

        /// <summary>
        /// Freezes the selected microscope's picture as the last captured image.
        /// </summary>
        protected virtual void CaptureImpl()
        {
            var mic = _mpcSelector.SelectedMicroscope;
            // No selected microscope and a failed capture end the same way.
            var frame = (mic != null) ? mic.Capture() : null;
            if (frame == null)
            {
                // On failure the error is posted and the live state is left as it was.
                PostErrorNotification(new LocalizedString(ErrorCode.Inspection_ImageFail.FullName()));
                return;
            }
            // The image is stored before IsLive is cleared, which stops the video, and the event
            // is raised last with the stored image.
            LastCapturedImage = new FCProImage(frame);
            IsLive = false;
            IsInHomeState = false;
            _imageCapturedEvent.RaiseEvent(new CATEventArgs<FCProImage>(this, LastCapturedImage));
        }

        protected virtual void GoLiveImpl()
        {
            // Any error still shown, such as a failed capture, is cleared on going live.
            DismissErrorNotification();
            IsLive = true;
            IsInHomeState = true;
            // The event is raised on every call, even when already live.
            _goLiveEvent.RaiseEvent(new CATEventArgs(this));
        }

        /// <summary>
        /// The image to save, with its overlays, as PNG: to the path given (relative ones in the microscope's folder)
        /// or to the one the user picks.
        /// </summary>
        private void SaveImageImpl(string filePath)
        {
            FCProImageBase image = GetImageToSave();
            if (image == null)
            {
                // With nothing to save, the method returns without an error or a dialog.
                return;
            }
            var scfMic = _mpcSelector.SelectedMicroscope as SCFMicroscope;
            // Without an SCFMicroscope the ID is empty, so the folder is the reporting folder
            // itself.
            string saveDir = GetSaveDirectory(scfMic != null ? scfMic.UniqueID : "");
            if (MiscUtils.IsNullOrEmpty(filePath))
            {
                var fileDialogParams = new FileDialogParams();
                fileDialogParams.Filter = "PNG Files (*.png)|*.png";
                // The folder is created first so the dialog can open in it.
                Directory.CreateDirectory(saveDir);
                fileDialogParams.InitialDirectory = saveDir;
                filePath = _container.Resolve<IFileDialogService>().GetSaveFilePath(fileDialogParams);
                if (MiscUtils.IsNullOrEmpty(filePath))
                {
                    return;
                }
            }
            // Path.Combine drops saveDir when filePath is rooted, so an absolute path from the
            // dialog is kept as is, while "sub\a.png" becomes saveDir\sub\a.png.
            filePath = Path.Combine(saveDir, filePath);
            // This creates the file's own folder, including any subfolders named in a relative
            // path.
            Directory.CreateDirectory(Path.GetDirectoryName(filePath));
            image.Save(filePath, ImageFormat.Png, image.Width, image.Height, true);
        }

        protected abstract FCProImageBase GetImageToSave();

        /// <summary>
        /// The folder the device's reports and images go to.
        /// </summary>
        protected string GetSaveDirectory(string kvdSerialNumber)
        {
            // For example, a reporting folder "Reports" and serial "123" give "Reports\123"; an
            // empty serial gives "Reports".
            return Path.Combine(_reportingSettings.Folder, kvdSerialNumber);
        }

        /// <summary>
        /// The user saved a report of the device under a name of his choosing.
        /// </summary>
        protected void OnDeviceSaved(string kvdSerialNumber)
        {
            // The serial is sent as the label of the tracked "Inspection"/"Save As" event.
            ActivityMonitor.Instance.TrackEvent("Inspection", "Save As", kvdSerialNumber);
        }

        protected void PostErrorNotification(LocalizedString message)
        {
            // Only one error is shown at a time: the previous one is dismissed before the new one
            // is posted.
            DismissErrorNotification();
            _curErrorItem = new ErrorNotification(message.Key, message.Value);
            _noteSvc.PostErrorNotification(_curErrorItem);
        }

        protected void DismissErrorNotification()
        {
            _noteSvc.TryDismissItem(ref _curErrorItem);
        }

        #endregion Actions

        #region Event handlers

        private void mpcSelector_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Microscope changes re-check the video; calibration and profile changes go to the
            // subclass; any other property is ignored.
            switch (e.PropertyName)
            {
                case "SelectedMicroscope":
                    OnSelectedMicChanged();
                    break;
                case "SelectedCalibration":
                    OnSelectedCalChanged();
                    break;
                case "SelectedProfile":
                    OnSelectedProfileChanged();
                    break;
            }
        }

        protected virtual void NotifyPropertyChanged(string propertyName)
        {
            var handler = PropertyChanged;
            if (handler != null)
            {
                handler(this, new PropertyChangedEventArgs(propertyName));
            }
        }

        protected virtual void OnIsActiveChanged()
        {
            UpdateVideo();
        }

        protected virtual void OnSelectedMicChanged()
        {
            UpdateVideo();
        }

        /// <summary>
        /// The selected microscope's video runs while this workflow is selected, active and live.
        /// </summary>
        private void UpdateVideo()
        {
            // For example, a workflow that is selected and active but has captured an image (not
            // live) gets null here, so its video is stopped.
            var mic = (IsSelected && IsActive && IsLive) ? _mpcSelector.SelectedMicroscope : null;
            // The same microscope again leaves the video running; on a switch the old one is
            // stopped before the new one starts.
            if (_videoMic != mic)
            {
                if (_videoMic != null)
                {
                    _videoMic.StopVideo();
                }
                _videoMic = mic;
                if (mic != null)
                {
                    mic.StartVideo();
                }
            }
        }

        /// <summary>
        /// Chains a strategy of this workflow onto a command of a shared model: while this workflow is selected its
        /// value has a say (AND), otherwise the value before it stands.
        /// </summary>
        protected bool MyChainingFunction(bool previousValue, bool baseValue)
        {
            // For example, previous true and base false give false while selected, and true when
            // not. The non-short-circuit & evaluates both operands.
            return IsSelected ? previousValue & baseValue : previousValue;
        }

        protected abstract void OnSelectedCalChanged();

        protected abstract void OnSelectedProfileChanged();

        protected abstract void OnMicroscopeButtonPressed(CATEventArgs<ButtonEventArgs> args);

        protected abstract void curSCFMic_StillImageProgress(object sender, ProgressEventArgs e);

        protected abstract void curBTMDevHost_SaveButtonPressed(object sender, EventArgs e);

        #endregion Event handlers
    }
}
