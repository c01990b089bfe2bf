/*
 * Holds the device-independent state of a microscope that views and workflows bind to, and leaves
 * the device work to abstract hooks that subclasses implement. IsConnected, IsLiveVideo,
 * Magnification and IsAutoCenterOn compare with the stored value, call the subclass hook, then
 * raise PropertyChanged, so listeners hear of a change only after the hook has run. Profile,
 * FiberInfo, Calibration and LastCapturedImage skip the comparison. The protected frame helpers
 * share state: CheckForFiberInsertion keeps the fiber-present flag between frames, CalculateFocus
 * writes focus into the frame's metadata, and RaiseNewVideoFrameEvent feeds the focus bar before
 * raising frame events. A 500 ms auto-centre timer is wired to the abstract tick handler in the
 * constructor and unhooked in Dispose.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Threading;
using System.Timers;
using log4net;
using EVTARA.FIT.Communication;
using EVTARA.FIT.DotNetCommons.Threading;
using EVTARA.FIT.FiberChek.Calibrations;
using EVTARA.FIT.FiberChek.Graphix;
using EVTARA.FIT.FiberChek.Inspection.PInvokeSupport;
using EVTARA.FIT.FiberChek.Profiles;
using Timer = System.Timers.Timer;

namespace EVTARA.FIT.FiberChek.Microscopes
{
    /// <summary>
    /// Base of the microscope models (SCFMicroscope): the state the views and workflows see (video, magnification,
    /// pan, focus, auto-centre, profile, calibration) and the events they listen to; the subclass talks to the device.
    /// </summary>
    public abstract class MicroscopeBase : INotifyPropertyChanged, ICalibrationStore, IDisposable
    {
        /// <summary>
        /// What the microscope's capture button does.
        /// </summary>
        public enum ButtonBehavior
        {
            Test,
            FreezeAndTest,
            FreezeImageOnly,
        }

        protected static readonly ILog Logger = LogManager.GetLogger("MicroscopeBase");

        protected IThreadMarshaller _threadMarshaller = ThreadMarshallerService.GetThreadMarshaller();
        protected FiberCenter _fiberCenter = new FiberCenter(640, 480, 1.0, 640 * 480, false);
        protected MicroscopeFocusBar _focusBar = new MicroscopeFocusBar();
        /// <summary>
        /// AutoReset is set in the constructor, so while the timer runs it fires every 500 ms. With
        /// no SynchronizingObject set, System.Timers.Timer raises Elapsed on a thread-pool thread,
        /// not the UI thread.
        /// </summary>
        protected Timer m_autoCenterTimer = new Timer(500);
        protected uint m_PrevAutoCenterBrightCount;

        protected MagnificationType magnification = MagnificationType.Low;
        protected Calibration calibration;
        protected InspectionProfile _profile;
        protected CalibrationMode calibrationMode = CalibrationMode.None;
        protected bool isLiveVideo;
        protected double liveFrameWidth = 640.0;
        protected double liveFrameHeight = 480.0;

        /// <summary>
        /// Guards only _lastLiveFrame. The LastLiveFrame property takes this lock for both reads
        /// and writes.
        /// </summary>
        protected readonly object lastLiveFrameLock = new object();
        protected MicroscopeFrameData _lastLiveFrame;
        protected DateTime _lastLiveFrameTime = DateTime.Now;
        protected int _framesPerSecondCounter;
        protected int _framesPerSecondAccumulatorMS;
        protected double _framesPerSecond;
        protected int _numFramesSinceLastCenterTrack;
        protected int _centerTrackingRate = 5;
        protected AutoResetEvent requestWaiting = new AutoResetEvent(false);
        /// <summary>
        /// Stays MinValue until Magnification first changes, then holds the local time of the
        /// latest change.
        /// </summary>
        protected DateTime _lastMagnificationChange = DateTime.MinValue;

        private VideoState _videoState = VideoState.Off;
        private FiberInfo _fiberInfo;
        private MicroscopeFrameData _lastCapturedImage;
        private double _panX, _panY;
        private double _focusQuality, _focusQualityMax;
        private FocusRegion _focusQualityRegion = FocusRegion.NONE;
        /// <summary>
        /// _isConnected starts true, so a new microscope counts as connected, and StartVideo can
        /// switch video on, until IsConnected is set false.
        /// </summary>
        private bool _isAutoCenterOn, _isAutoCenterActive, _isConnected = true, _isCheckFiberInsertionEnabled;
        /// <summary>
        /// Records whether the last frame given to CheckForFiberInsertion counted as inserted.
        /// Keeping it lets auto-focus fire only on the step from absent to present.
        /// </summary>
        private bool _fiberPresent;
        private string _sensor;
        /// <summary>
        /// Set by Dispose so that a second call does nothing.
        /// </summary>
        private bool _disposed;

        protected MicroscopeBase()
            : this(false)
        { }

        /// <summary>
        /// deviceAutoCenter is stored as DeviceAutoCenter. The timer's Elapsed is hooked to the
        /// abstract tick handler once here, and Dispose removes the same handler.
        /// </summary>
        protected MicroscopeBase(bool deviceAutoCenter)
        {
            DeviceAutoCenter = deviceAutoCenter;
            m_autoCenterTimer.AutoReset = true;
            m_autoCenterTimer.Elapsed += autoCenterTimer_Tick;
        }

        #region Events
        public event PropertyChangedEventHandler PropertyChanged;
        public event EventHandler ChangesCommitted;
        /// <summary>Raised for each live frame shown (after focus is worked out).</summary>
        public event Action<IVideoFrameData> NewVideoFrame;
        /// <summary>Raised with the focus of each live frame.</summary>
        public event EventHandler45<FocusValue> NewFocusValue;
        public event EventHandler<ButtonEventArgs> ButtonPressed;
        public event EventHandler<AutoFocusEventArgs> AutoFocusEvent;

        /// <summary>
        /// Copies the delegate to a local, so an unsubscribe between the null check and the call
        /// cannot turn it null.
        /// </summary>
        protected virtual void NotifyPropertyChanged(string propertyName)
        {
            var handler = PropertyChanged;
            if (handler != null)
                handler(this, new PropertyChangedEventArgs(propertyName));
        }

        /// <summary>
        /// The focus goes into the focus bar before the events are raised, so handlers that read
        /// FocusBar already see this frame. NewVideoFrame is raised even when focus is null;
        /// NewFocusValue is raised only when it is not.
        /// </summary>
        protected void RaiseNewVideoFrameEvent(MicroscopeFrameData frame, FocusValue focus)
        {
            _focusBar.Add(focus);
            if (NewVideoFrame != null)
                NewVideoFrame(frame);
            if (NewFocusValue != null && focus != null)
                NewFocusValue(this, focus);
        }

        /// <summary>
        /// Handlers always receive this microscope as sender.
        /// </summary>
        protected void RaiseButtonPressedEvent(object sender, ButtonEventArgs e)
        {
            if (ButtonPressed != null)
                ButtonPressed(this, e);
        }

        protected void RaiseAutoFocusEvent(AutoFocusEventType eventType, ErrorCode error)
        {
            if (AutoFocusEvent != null)
                AutoFocusEvent(this, new AutoFocusEventArgs(eventType, error));
        }
        #endregion

        #region Identity and capabilities
        public object ConnectionPathID { get; protected set; }
        public MicroscopeType MicroscopeType { get; protected set; }
        public string FullName { get; protected set; }
        public string ShortName { get; protected set; }
        public string FC2ShortName { get; protected set; }
        /// <summary>
        /// Falls back to FullName only when ShortName is null; an empty ShortName is returned as it
        /// is.
        /// </summary>
        public virtual string DisplayName { get { return ShortName ?? FullName; } }
        public virtual string SerialNumber { get { return null; } }
        public virtual string Sensor { get { return _sensor; } protected set { _sensor = value; } }
        public virtual ConnectionType ConnectionType { get { return ConnectionType.USB; } }
        public virtual Version CurrentFirmware { get { return new Version(0, 0, 0, 0); } }
        public virtual Version NewFirmware { get { return CurrentFirmware; } }
        /// <summary>
        /// With the base NewFirmware, which returns CurrentFirmware, this is false. It turns true
        /// only when a subclass reports a NewFirmware greater than CurrentFirmware.
        /// </summary>
        public virtual bool FirmwareUpgradeAvailable { get { return NewFirmware > CurrentFirmware; } }
        public virtual bool ResettingUSB { get { return false; } }
        public virtual bool IsNotResponding { get { return false; } }
        public virtual int MaxNumCalibrations { get { return 10; } }
        public virtual double ExposureStep { get { return 1.0; } }
        public virtual double Exposure { get; set; }
        public virtual bool CalcFocus { get { return true; } }
        public virtual Size LiveFrameSize { get; protected set; }

        /// <summary>
        /// Capability flags set by the subclass. Of these, the base reads SupportsAutoCenter in
        /// IsFiberTypeValidForAutoCenter and SupportsAutoFocusOnInsert in CheckForFiberInsertion.
        /// </summary>
        public bool SupportsInspection { get; protected set; }
        public bool SupportsAutoCenter { get; protected set; }
        public bool SupportsAutoFocus { get; protected set; }
        public bool SupportsAutoFocusOnInsert { get; protected set; }
        public bool SupportsMagnificationChange { get; protected set; }
        public bool SupportsSpatialCalibration { get; protected set; }
        public bool SupportsLightingCalibration { get; protected set; }
        public LightingCalSupport LightingCalSupport { get; protected set; }
        public bool DeviceAutoCenter { get; protected set; }
        public bool TestOnAutoFocus { get; set; }
        public bool RunOnInsert { get; set; }
        public bool EnableLiveVideoWatchdogTimer { get; set; }
        public double FramesPerSecond { get { return _framesPerSecond; } }

        public abstract bool UpgradeFirmware();
        #endregion

        #region Connection and video
        public bool IsConnected
        {
            get { return _isConnected; }
            // OnIsConnectedChanged runs before PropertyChanged. Setting the same value does
            // nothing.
            set
            {
                if (_isConnected != value)
                {
                    _isConnected = value;
                    OnIsConnectedChanged();
                    NotifyPropertyChanged("IsConnected");
                }
            }
        }

        public VideoState VideoState
        {
            get { return _videoState; }
            // Set to On, Off or Standby by StartVideo, StopVideo and Standby. It raises
            // PropertyChanged only on a real change.
            protected set
            {
                if (_videoState != value)
                {
                    _videoState = value;
                    NotifyPropertyChanged("VideoState");
                }
            }
        }

        public bool IsLiveVideo
        {
            get { return isLiveVideo; }
            // The stored value is what the parameterless UpdateFocusSettings passes on as
            // isLiveVideo. The hook runs before PropertyChanged, and only on a change.
            set
            {
                if (isLiveVideo != value)
                {
                    isLiveVideo = value;
                    OnIsLiveVideoChanged();
                    NotifyPropertyChanged("IsLiveVideo");
                }
            }
        }

        /// <summary>Frames to drop after a change (magnification) before showing live video again.</summary>
        protected int IgnoreFrames { get; set; }

        /// <summary>
        /// Runs the subclass start first, then moves VideoState to On only when IsConnected is
        /// true. When not connected, the state stays as it was, e.g. Off.
        /// </summary>
        public void StartVideo()
        {
            OnStartVideoImpl();
            if (IsConnected)
                VideoState = VideoState.On;
        }

        /// <summary>
        /// Sets VideoState to Off after the subclass stop, whether or not the device is connected.
        /// </summary>
        public void StopVideo()
        {
            OnStopVideo();
            VideoState = VideoState.Off;
        }

        /// <summary>
        /// Sets VideoState to Standby after the subclass hook, whatever the connection state.
        /// </summary>
        public void Standby()
        {
            OnStandby();
            VideoState = VideoState.Standby;
        }

        /// <summary>
        /// Callers get the shared reference. Reading the property once into a local, as
        /// GetFiberLocation does, keeps one frame throughout the caller's work.
        /// </summary>
        public MicroscopeFrameData LastLiveFrame
        {
            get { lock (lastLiveFrameLock) { return _lastLiveFrame; } }
            protected set { lock (lastLiveFrameLock) { _lastLiveFrame = value; } }
        }

        public MicroscopeFrameData LastCapturedImage
        {
            get { return _lastCapturedImage; }
            // No change check: each set calls the hook and raises PropertyChanged, even for the
            // same frame or null.
            set
            {
                _lastCapturedImage = value;
                OnLastCapturedImageChanged();
                NotifyPropertyChanged("LastCapturedImage");
            }
        }

        public MicroscopeFrameData Capture()
        {
            return Capture(true);
        }

        public abstract MicroscopeFrameData Capture(bool findHole);

        public abstract MicroscopeFrameData ApplyImageEnhancement(MicroscopeFrameData image);

        /// <summary>
        /// Stores the raw bins on the frame so CheckForFiberInsertion can reuse them instead of
        /// computing them again.
        /// </summary>
        protected void SetHistogram(MicroscopeFrameData frame)
        {
            frame.RawBins = Histogram.GetBins(frame.ImageBytes);
            frame.Histogram = new Histogram(frame.RawBins);
        }

        public bool IsCheckFiberInsertionEnabled
        {
            get { return _isCheckFiberInsertionEnabled; }
            // Raises no PropertyChanged; only the subclass hook hears of the change.
            set
            {
                if (_isCheckFiberInsertionEnabled != value)
                {
                    _isCheckFiberInsertionEnabled = value;
                    OnIsCheckFiberInsertiontEnabledChanged();
                }
            }
        }

        /// <summary>
        /// A fiber counts as inserted when the frame turns bright (as the auto-centre reads it); on insertion the
        /// microscope focuses when it is set to run auto-focus on insert.
        /// </summary>
        protected void CheckForFiberInsertion(MicroscopeFrameData frame)
        {
            // Uses the frame's RawBins when SetHistogram has filled them, and otherwise builds
            // bins from the image bytes.
            uint[] bins = frame.RawBins ?? Histogram.GetBins(frame.ImageBytes);
            uint brightCount = 0;
            // Sums the counts of every bin from index 101 upward.
            for (int i = 101; i < bins.Length; i++)
                brightCount += bins[i];

            // Example: if those bins sum to 12000 the fiber counts as present, and at 9000 as
            // absent. Auto-focus is queued on a thread-pool thread only on the absent-to-present
            // step, and only with RunOnInsert and SupportsAutoFocusOnInsert both true, so a fiber
            // left in place does not trigger it again.
            bool present = brightCount > 10000;
            if (present && !_fiberPresent && RunOnInsert && SupportsAutoFocusOnInsert)
                ThreadPool.QueueUserWorkItem(_ => RunAutoFocus());
            // Updated on every call, so removing the fiber re-arms the trigger for the next
            // insertion.
            _fiberPresent = present;
        }

        protected bool IsImageHighMag(MicroscopeFrameData frame, bool isLiveVideo)
        {
            // Example with the base GetMicronsPerPixel and a calibration of 0.5: Low gives 1.0 and
            // the limit is 0.75. A frame at 0.5 microns per pixel is then high magnification, and
            // one at 0.9 is low.
            if (frame.Metadata.MicronsPerPixel > 0)
                return frame.Metadata.MicronsPerPixel < GetMicronsPerPixel(MagnificationType.Low, isLiveVideo) * 0.75;
            // Frames whose metadata has no positive scale fall back to the current magnification
            // field.
            return magnification == MagnificationType.High;
        }

        public virtual double GetMicronsPerPixel(MagnificationType mag, bool isLiveVideo)
        {
            // Without a calibration, 0.5 is taken as the high-magnification scale. Low
            // magnification is twice the value, e.g. a calibration of 0.4 gives 0.8 for Low and
            // 0.4 for High.
            double umpp = calibration != null ? calibration.MicronsPerPixel : 0.5;
            return mag == MagnificationType.Low ? umpp * 2.0 : umpp;
        }
        #endregion

        #region Magnification, pan, auto-centre
        public MagnificationType Magnification
        {
            get { return magnification; }
            // Stamps _lastMagnificationChange before calling the hook, so the subclass sees the
            // new time. Setting the same value leaves both the time and the device untouched.
            set
            {
                if (magnification != value)
                {
                    magnification = value;
                    _lastMagnificationChange = DateTime.Now;
                    OnMagnificationChangedImpl();
                    NotifyPropertyChanged("Magnification");
                }
            }
        }

        /// <summary>
        /// Does nothing when the magnification is already Low, because the setter compares first.
        /// </summary>
        public void GoLowMag()
        {
            Magnification = MagnificationType.Low;
        }

        public double PanX
        {
            get { return _panX; }
            protected set { if (_panX != value) { _panX = value; NotifyPropertyChanged("PanX"); } }
        }

        public double PanY
        {
            get { return _panY; }
            protected set { if (_panY != value) { _panY = value; NotifyPropertyChanged("PanY"); } }
        }

        public abstract void SetViewCenter(FiberCircle center);

        /// <summary>Where the fiber is in the last live frame (frame pixels), or null when it is not known.</summary>
        public FiberCircle GetFiberLocation()
        {
            // Returns null when no live frame has arrived yet or the centre tracker does not know
            // the fiber's position.
            var frame = LastLiveFrame;
            if (frame == null || !_fiberCenter.Known())
                return null;
            return _fiberCenter.Last(frame);
        }

        public bool IsAutoCenterOn
        {
            get { return _isAutoCenterOn; }
            // OnIsAutoCenterOnChanged runs before PropertyChanged, and only on a real change.
            set
            {
                if (_isAutoCenterOn != value)
                {
                    _isAutoCenterOn = value;
                    OnIsAutoCenterOnChanged();
                    NotifyPropertyChanged("IsAutoCenterOn");
                }
            }
        }

        public bool IsAutoCenterActive
        {
            get { return _isAutoCenterActive; }
            // Calls the virtual OnIsAutoCenterActiveChanged, whose base raises PropertyChanged. An
            // override that does not call base drops that notification.
            protected set
            {
                if (_isAutoCenterActive != value)
                {
                    _isAutoCenterActive = value;
                    OnIsAutoCenterActiveChanged();
                }
            }
        }

        protected bool IsFiberTypeValidForAutoCenter(FiberType fiberType)
        {
            // Returns false for ribbon fibers even when the device supports auto-centre.
            return SupportsAutoCenter && fiberType != FiberType.Ribbon;
        }

        protected virtual void OnIsAutoCenterActiveChanged()
        {
            NotifyPropertyChanged("IsAutoCenterActive");
        }

        protected abstract void OnIsAutoCenterOnChanged();

        protected abstract void autoCenterTimer_Tick(object sender, ElapsedEventArgs e);
        #endregion

        #region Focus
        public double FocusQuality
        {
            get { return _focusQuality; }
            // FocusQuality and FocusQualityMax raise no PropertyChanged, unlike
            // FocusQualityRegion.
            protected set { _focusQuality = value; }
        }

        public double FocusQualityMax
        {
            get { return _focusQualityMax; }
            protected set { _focusQualityMax = value; }
        }

        public FocusRegion FocusQualityRegion
        {
            get { return _focusQualityRegion; }
            protected set
            {
                if (_focusQualityRegion != value)
                {
                    _focusQualityRegion = value;
                    NotifyPropertyChanged("FocusQualityRegion");
                }
            }
        }

        public IFocusBar FocusBar { get { return _focusBar; } }

        protected void InitFocus(OPTICAL_SYSTEM optics)
        {
            _focusBar.Optics = optics;
        }

        /// <summary>
        /// Goes through the overridable GetFocusRegionImpl, whose base asks the focus bar.
        /// </summary>
        public FocusRegion GetFocusRegion(double focusValue)
        {
            return GetFocusRegionImpl(focusValue);
        }

        protected virtual FocusRegion GetFocusRegionImpl(double focusValue)
        {
            return _focusBar.GetFocusRegion(focusValue);
        }

        /// <summary>Brings the focus limits up to date with the fiber, calibration and magnification in use.</summary>
        public void UpdateFocusSettings()
        {
            // Passes the stored live-video flag and whether Magnification is High through the
            // virtual overload, so a subclass can replace how the focus limits are set.
            UpdateFocusSettings(isLiveVideo, magnification == MagnificationType.High);
        }

        protected virtual void UpdateFocusSettings(bool isLiveVideo, bool isHighMag)
        {
            // The base passes the current FiberInfo and calibration on, with adapterLiveFrame
            // false.
            UpdateFocusSettings(FiberInfo, calibration, isHighMag, false);
        }

        protected void UpdateFocusSettings(FiberInfo fiberInfo, Calibration cal, bool isHighMag, bool adapterLiveFrame)
        {
            _focusBar.Update(cal, isHighMag, adapterLiveFrame);
        }

        /// <summary>Focus of a live frame worked out on the host (used when the device sends none).</summary>
        protected FocusValue CalculateFocus(MicroscopeFrameData frame, FiberCircle circle)
        {
            var value = new FocusValue();
            // FocusHW is the larger of this frame's focus and the bar's high-water mark. For
            // example, a measured focus of 40 with a mark of 55 gives 55, and a focus of 60 gives
            // 60.
            value.Focus = _focusBar.Measure(frame, circle);
            value.FocusHW = Math.Max(value.Focus, _focusBar.HighWaterMark);
            value.Region = GetFocusRegion(value.Focus);
            // The frame's metadata carries the same three values, so later code can read the focus
            // from the frame alone.
            frame.Metadata.FocusQuality = value.Focus;
            frame.Metadata.FocusHighWaterMark = value.FocusHW;
            frame.Metadata.FocusRegion = value.Region;
            return value;
        }

        /// <summary>
        /// Runs the same measurement as for live frames; only the frame's metadata keeps the
        /// result.
        /// </summary>
        protected void CalculateStillFocus(MicroscopeFrameData frame, FiberCircle circle)
        {
            CalculateFocus(frame, circle);
        }

        public abstract bool RunAutoFocus();
        public abstract void MoveFocusMotor(int steps);
        public abstract void CalibrateFocusMotor();
        #endregion

        #region Profile, fiber, calibration
        public InspectionProfile Profile
        {
            get { return _profile; }
            set
            {
                // No change check: each set raises PropertyChanged. The subclass hook runs only
                // for a non-null profile, so setting null notifies listeners without calling
                // OnProfileChangedImpl.
                _profile = value;
                if (_profile != null)
                    OnProfileChangedImpl();
                NotifyPropertyChanged("Profile");
            }
        }

        public virtual FiberInfo FiberInfo
        {
            get { return _fiberInfo; }
            set
            {
                // The base stores the value and notifies on every set but does not refresh the
                // focus limits; UpdateFocusSettings reads FiberInfo when it is called.
                _fiberInfo = value;
                NotifyPropertyChanged("FiberInfo");
            }
        }

        public Calibration Calibration
        {
            get { return calibration; }
            set
            {
                // Every set, including null or the same object, runs OnCalibrationChanged.
                calibration = value;
                OnCalibrationChanged();
            }
        }

        /// <summary>
        /// The subclass hook runs first, so PropertyChanged listeners hear of the new calibration
        /// only after the hook has returned.
        /// </summary>
        protected void OnCalibrationChanged()
        {
            OnCalibrationChangedImpl();
            NotifyPropertyChanged("Calibration");
        }

        protected abstract void OnProfileChangedImpl();
        protected abstract void OnCalibrationChangedImpl();

        public abstract Calibration GetDefaultCalibration();

        public abstract IEnumerable<Calibration> GetCalibrations();
        public abstract IList<Calibration> GetActiveCalibrations2(FiberType fiberType);
        public abstract IList<Calibration> GetAllCalibrations2();
        internal abstract void SaveCalibrations(IList<Calibration> calibrations, bool includeData, bool includeMetadata);
        internal abstract void DeleteCalibration(Calibration calibration);
        protected abstract void CommitSingleImpl(Calibration savedCal);
        protected abstract void CommitChangesImpl(IEnumerable<Calibration> savedCals, IEnumerable<Calibration> deletedCals);

        /// <summary>
        /// ChangesCommitted is raised after the subclass commit returns; if that commit throws, the
        /// event is not raised.
        /// </summary>
        public void CommitChanges(IEnumerable<Calibration> savedCals, IEnumerable<Calibration> deletedCals)
        {
            CommitChangesImpl(savedCals, deletedCals);
            RaiseChangesCommitted();
        }

        /// <summary>
        /// Follows the same order as CommitChanges for one saved calibration.
        /// </summary>
        public void CommitSingle(Calibration savedCal)
        {
            CommitSingleImpl(savedCal);
            RaiseChangesCommitted();
        }

        void RaiseChangesCommitted()
        {
            if (ChangesCommitted != null)
                ChangesCommitted(this, EventArgs.Empty);
        }
        #endregion

        #region Calibration modes and inspection
        public CalibrationMode CurrentCalibrationMode
        {
            get { return calibrationMode; }
            // Compares first, so an enter or exit that leaves the flags unchanged runs neither
            // OnCalibrationModeChanged nor PropertyChanged.
            protected set
            {
                if (calibrationMode != value)
                {
                    calibrationMode = value;
                    OnCalibrationModeChanged();
                    NotifyPropertyChanged("CurrentCalibrationMode");
                }
            }
        }

        /// <summary>
        /// True while any mode bit is set.
        /// </summary>
        public bool IsInCalibrationMode { get { return calibrationMode != CalibrationMode.None; } }

        /// <summary>
        /// Each enter or exit sets or clears only its own bit, so spatial and lighting modes
        /// combine. From Spatial|Lighting, ExitCalibrationMode leaves Lighting set and
        /// IsInCalibrationMode stays true.
        /// </summary>
        public virtual void EnterCalibrationMode() { CurrentCalibrationMode |= CalibrationMode.Spatial; }
        public virtual void ExitCalibrationMode() { CurrentCalibrationMode &= ~CalibrationMode.Spatial; }
        public virtual void EnterLightingCalMode() { CurrentCalibrationMode |= CalibrationMode.Lighting; }
        public virtual void ExitLightingCalMode() { CurrentCalibrationMode &= ~CalibrationMode.Lighting; }

        public abstract void SetupHighMagInspection();
        public abstract void SetupLowMagInspection();

        public abstract void ShowAdvancedDialog();
        #endregion

        #region Subclass hooks
        protected abstract void OnStartVideoImpl();
        protected abstract void OnStopVideo();
        protected abstract void OnStandby();
        protected abstract void OnIsConnectedChanged();
        protected abstract void OnMagnificationChangedImpl();
        protected abstract void OnIsLiveVideoChanged();
        protected abstract void OnCalibrationModeChanged();
        protected abstract void OnLastCapturedImageChanged();
        protected abstract void OnIsCheckFiberInsertiontEnabledChanged();
        #endregion

        /// <summary>
        /// A second call returns at once; SuppressFinalize follows Dispose(true).
        /// </summary>
        public void Dispose()
        {
            if (!_disposed)
            {
                _disposed = true;
                Dispose(true);
                GC.SuppressFinalize(this);
            }
        }

        /// <summary>
        /// Unhooks the tick handler before disposing the timer. An override needs to call this base
        /// for the timer to be released.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (disposing)
            {
                m_autoCenterTimer.Elapsed -= autoCenterTimer_Tick;
                m_autoCenterTimer.Dispose();
            }
        }
    }
}
