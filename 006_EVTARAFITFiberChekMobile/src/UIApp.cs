/*
 * Boots the app, keeps a main-looper Handler for moving work onto the UI thread, and provides
 * message box, save-file dialog and report viewer services that run on the activity that last
 * resumed. Activity lifecycle callbacks keep CurrentActivity and IsActive up to date, and those
 * values feed dialog display and the activation events. Exceptions from marshalled actions and
 * uncaught Java exceptions both end up in OnUnhandledException, which either shows an error box
 * or, for fatal errors, writes Crash.bin and exits the process. OnStartupFinished reads that file
 * back on the next run. The rest works out natural, actual and effective screen orientation from
 * display rotation and UI settings.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text.RegularExpressions;
using System.Threading;
using Android.App;
using Android.Content;
using Android.Content.Res;
using Android.OS;
using Android.Runtime;
using Android.Support.V4.Content;
using Android.Util;
using Android.Views;
using EVTARA.FIT.Analytics;
using EVTARA.FIT.Applications;
using EVTARA.FIT.DotNetCommons;
using EVTARA.FIT.DotNetCommons.Threading;
using EVTARA.FIT.FiberChek.Application.Inspection;
using EVTARA.FIT.FiberChek.NEW.Settings;
using EVTARA.FIT.Logging;

namespace EVTARA.FIT.FiberChek.Mobile
{
    [Application(AllowBackup = true, LargeHeap = true)]
    public partial class UIApp : Android.App.Application,
        Java.Lang.Thread.IUncaughtExceptionHandler,
        IMessageBoxService,
        IFileDialogService,
        IReportViewer,
        IMessageBoxServiceEx,
        Android.App.Application.IActivityLifecycleCallbacks
    {
        /// <summary>
        /// Single instance set by the constructor. Every static helper here (Handler, the invoke
        /// methods, temp refs) reaches instance state through it, so they work only after the
        /// framework has constructed the application.
        /// </summary>
        static UIApp _Current;

        public UIApp(IntPtr handle, JniHandleOwnership transfer) : base(handle, transfer)
        {
            _Current = this;
        }

        Handler _handler;
        /// <summary>
        /// Handoff table filled by AddTempRef and drained by GetTempRef, created in OnCreate.
        /// </summary>
        IDictionary<int, WeakReference> _tempRefs;

        public override void OnCreate()
        {
            base.OnCreate();

            RegisterActivityLifecycleCallbacks(this);
            // The parameterless Handler binds to the looper of the calling thread; OnCreate runs
            // on the main thread, so everything posted through this handler runs on the UI thread.
            _handler = new Handler();
            AndroidThreadMarshaller.Initialize();
            Java.Lang.Thread.DefaultUncaughtExceptionHandler = this;
            _tempRefs = new Dictionary<int, WeakReference>();
            // Matches any of ? * | < > / \ " and the single quote; GetSaveFilePath prompts again
            // when an entered name contains one.
            _invalidFileNameRegex = new Regex(@"[?*|<>/\\""']");

            System.Threading.Thread.CurrentThread.Name = "Main";
            MainThread.Set(System.Threading.Thread.CurrentThread);

            _windowMgr = this.GetSystemService("window").JavaCast<IWindowManager>();
            // Must follow the window manager lookup because NaturalOrientation reads the default
            // display; evaluating it here caches the value that ActualOrientation compares
            // against.
            _naturalOrientation = NaturalOrientation;

            DroidUtils.ConfigureDPScaleFactor(this);

            // Subscribed before Start is queued so the event cannot fire unheard; the handler
            // shows any crash message saved by the previous run.
            Application.Current.StartupFinished += (o, e) => OnStartupFinished();

            // Without both storage permissions and fine location, the application is neither
            // initialized nor started here.
            if (HasRequiredPermissions())
            {
                Application.Current.Initialize();
                // Start runs on a pool thread so OnCreate returns without waiting for it.
                ThreadPool.QueueUserWorkItem(_ =>
                {
                    Application.Current.Start();
                });
            }
        }

        public static Handler Handler
        {
            get { return Current._handler; }
        }

        public static UIApp Current
        {
            get
            {
                return _Current;
            }
        }

        public static bool IsMainThread()
        {
            // Compares Java threads, so the answer does not depend on the managed thread name set
            // in OnCreate.
            return Android.OS.Looper.MainLooper.Thread == Java.Lang.Thread.CurrentThread();
        }

        /// <summary>
        /// Synchronous: on the main thread the action runs inline; otherwise it is posted and the
        /// caller blocks until it has run. Exceptions are routed through TryInvoke, so the caller
        /// never sees them.
        /// </summary>
        public static void InvokeOnUIThread(Action action)
        {
            if (IsMainThread())
                TryInvoke(action);
            else
            {
                var stopEvent = new ManualResetEvent(false);
                Handler.Post(() =>
                {
                    TryInvoke(action);
                    stopEvent.Set();
                });
                stopEvent.WaitOne();
            }
        }

        /// <summary>
        /// Always posts, even from the main thread, so the action runs after the current message
        /// finishes.
        /// </summary>
        public static void BeginInvokeOnUIThread(Action action)
        {
            Handler.Post(() => TryInvoke(action));
        }

        public static void BeginInvokeOnUIThreadDelayed(Action action, int delayMS)
        {
            // delayMS is a delay in milliseconds passed straight to PostDelayed.
            Handler.PostDelayed(() => TryInvoke(action), delayMS);
        }

        public static void BeginInvokeOnBackgroundThread(Action action)
        {
            ThreadPool.QueueUserWorkItem(_ => TryInvoke(action));
        }

        /// <summary>
        /// Sends any exception from a marshalled action to OnUnhandledException as non-fatal, so it
        /// is logged and shown as an error box instead of ending the looper or pool thread.
        /// </summary>
        static void TryInvoke(Action action)
        {
            try
            {
                action();
            }
            catch (Exception e)
            {
                Current.OnUnhandledException(e);
            }
        }

        public Activity CurrentActivity
        {
            get;
            private set;
        }

        /// <summary>
        /// Keyed by the object's hash code and held weakly, so the entry does not keep the object
        /// alive; adding a second object with an equal hash code makes Dictionary.Add throw.
        /// </summary>
        public static void AddTempRef(object obj)
        {
            _Current._tempRefs.Add(obj.GetHashCode(), new WeakReference(obj));
        }

        /// <summary>
        /// One-shot lookup: the entry is removed when read, and the result is null when the key is
        /// absent or the object has been collected.
        /// </summary>
        public static object GetTempRef(int key)
        {
            object obj = null;
            if (_Current._tempRefs.ContainsKey(key))
            {
                obj = _Current._tempRefs[key].Target;
                _Current._tempRefs.Remove(key);
            }
            return obj;
        }

        /// <summary>
        /// Both read and write external storage must be granted; either one missing gives false.
        /// </summary>
        public bool HasStoragePermissions()
        {
            if ((int)ContextCompat.CheckSelfPermission(this, Android.Manifest.Permission.ReadExternalStorage) != (int)Android.Content.PM.Permission.Granted)
                return false;
            if ((int)ContextCompat.CheckSelfPermission(this, Android.Manifest.Permission.WriteExternalStorage) != (int)Android.Content.PM.Permission.Granted)
                return false;
            return true;
        }

        public bool HasLocationPermissions()
        {
            if ((int)ContextCompat.CheckSelfPermission(this, Android.Manifest.Permission.AccessFineLocation) != (int)Android.Content.PM.Permission.Granted)
                return false;
            return true;
        }

        /// <summary>
        /// Gate used by OnCreate before initializing and starting the application.
        /// </summary>
        public bool HasRequiredPermissions()
        {
            if (!HasStoragePermissions())
                return false;
            if (!HasLocationPermissions())
                return false;
            return true;
        }

        public ISharedPreferences GetSharedPreferences()
        {
            return GetSharedPreferences("FCMSettings", FileCreationMode.Private);
        }

        Android.Content.PM.PackageInfo _packageInfo;

        public Android.Content.PM.PackageInfo PackageInfo
        {
            get
            {
                // Fetched once with no flags and cached for later reads.
                if (_packageInfo == null)
                    _packageInfo = PackageManager.GetPackageInfo(PackageName, 0);
                return _packageInfo;
            }
        }

        /// <summary>
        /// Posts the dialog to the UI thread and, when called off the main thread, blocks until the
        /// callback delivers the user's choice. On the main thread it cannot wait, because waiting
        /// would stall the looper that must show the dialog, so it returns
        /// default(MessageBoxResponse) at once.
        /// </summary>
        MessageBoxResponse IMessageBoxService.Show(string message, string caption, MessageBoxResponse possibleResponses, MessageBoxType messageBoxType)
        {
            Mobile.Application.Logger.Debug("MessageBox: " + message);
            var response = default(MessageBoxResponse);
            var mBoxPresentationThreadBlockDelegator = new ManualResetEvent(false);
            _handler.Post(() =>
            {
                this.ShowMessageBoxAsync(message, caption, possibleResponses, r =>
                {
                    response = r;
                    mBoxPresentationThreadBlockDelegator.Set();
                });
            });
            if (!IsMainThread())
                mBoxPresentationThreadBlockDelegator.WaitOne();
            Mobile.Application.Logger.Debug("MessageBoxResponse: " + response);
            return response;
        }

        /// <summary>
        /// With no resumed activity it shows nothing and answers the callback with Cancel, which
        /// releases a waiting Show caller. Display errors go to OnUnhandledException and leave the
        /// result null.
        /// </summary>
        internal MessageBoxDialog ShowMessageBoxAsync(string message, string caption, MessageBoxResponse possibleResponses, Action<MessageBoxResponse> callback = null)
        {
            MessageBoxDialog mb = null;
            try
            {
                if (CurrentActivity == null)
                {
                    Mobile.Application.Logger.Warn("CurrentActivity is null. Cannot show MessageBox.");
                    if (callback != null)
                        callback(MessageBoxResponse.Cancel);
                    return mb;
                }
                mb = new MessageBoxDialog(caption, message, possibleResponses, callback);
                mb.Show(CurrentActivity.FragmentManager, "MessageBox");
            }
            catch (Exception ex)
            {
                OnUnhandledException(ex);
            }
            return mb;
        }

        string IFileDialogService.GetSaveFilePath()
        {
            return ((IFileDialogService)this).GetSaveFilePath(null);
        }

        Regex _invalidFileNameRegex;

        /// <summary>
        /// Blocks until the dialog callback fires, so it must be called off the main thread, where
        /// the posted dialog can run. Returns null for an empty or whitespace name; otherwise
        /// returns the name with any extension the filter requires, joined to InitialDirectory when
        /// one is given.
        /// </summary>
        string IFileDialogService.GetSaveFilePath(FileDialogParams @params)
        {
            string filename = null;
            var initialFileName = @params?.InitialFileName;
            var dialogPresentationThreadBlockDelegator = new ManualResetEvent(false);
            Handler.Post(() => this.GetSaveFilePathAsync(initialFileName, s =>
            {
                filename = s;
                dialogPresentationThreadBlockDelegator.Set();
            }));
            dialogPresentationThreadBlockDelegator.WaitOne();

            if (string.IsNullOrWhiteSpace(filename))
                return null;

            // On invalid characters it warns, keeps the rejected text as the new initial name so
            // the user can edit it, and prompts again recursively.
            if (_invalidFileNameRegex.IsMatch(filename))
            {
                var s = "InvalidCharsWarning".Localize();
                ((IMessageBoxService)this).Show(s);
                if (@params != null)
                    @params.InitialFileName = filename;
                return ((IFileDialogService)this).GetSaveFilePath(@params);
            }

            // An html filter wins over png. For example, "trace" with a filter containing "html"
            // becomes "trace.html", while "Trace.HTML" is left as is because the check is
            // case-insensitive.
            if (@params != null && @params.Filter != null)
            {
                if (@params.Filter.Contains("html"))
                {
                    if (!filename.ToLowerInvariant().EndsWith(".html"))
                        filename += ".html";
                }
                else if (@params.Filter.Contains("png"))
                {
                    if (!filename.ToLowerInvariant().EndsWith(".png"))
                        filename += ".png";
                }
            }
            // Without InitialDirectory no overwrite check is made and the bare name is returned.
            if (@params != null && @params.InitialDirectory != null)
            {
                string fn = Path.Combine(@params.InitialDirectory, filename);
                if (File.Exists(fn))
                {
                    var s = "OverwriteFileWarning".Localize(filename);
                    // Answering No prompts again with the current name; any other answer keeps the
                    // full path, and the existing file is overwritten.
                    var response = ((IMessageBoxService)this).Show(s, MessageBoxResponse.YesNo);
                    if (response == MessageBoxResponse.No)
                    {
                        @params.InitialFileName = filename;
                        return ((IFileDialogService)this).GetSaveFilePath(@params);
                    }
                }
                filename = fn;
            }
            return filename;
        }

        internal void GetSaveFilePathAsync(string initialFileName, Action<string> callback)
        {
            if (CurrentActivity == null)
            {
                Mobile.Application.Logger.Warn("CurrentActivity is null. Cannot show save file dialog.");
                if (callback != null)
                    callback(null);
                return;
            }
            var fragment = new SaveFileDialog(initialFileName, callback);
            fragment.Show(CurrentActivity.FragmentManager, "SaveFileDialog");
        }

        /// <summary>
        /// Callable from any thread: off the main thread, starting the viewer is posted to the UI
        /// thread.
        /// </summary>
        void IReportViewer.Show(string filePath)
        {
            if (IsMainThread())
                ShowReportViewer(filePath);
            else
                Handler.Post(() => ShowReportViewer(filePath));
        }

        void IReportViewer.ShowHTML(string html)
        {
            Mobile.Application.Logger.Warn("IReportViewer.ShowHTML called but is not supported");
        }

        /// <summary>
        /// NewTask is needed because the activity is started from the application context rather
        /// than from an activity; the path travels as the OpenUrl extra.
        /// </summary>
        internal void ShowReportViewer(string filePath)
        {
            Intent viewer = new Intent(this, typeof(ReportViewerActivity));
            viewer.AddFlags(ActivityFlags.NewTask);
            viewer.PutExtra("OpenUrl", filePath);
            StartActivity(viewer);
        }

        /// <summary>
        /// Central error sink. isCmdException only suppresses logging. shouldExit marks a fatal
        /// error: no message box is shown, a crash is tracked instead of an exception, the message
        /// is saved to Crash.bin, the splash screen is relaunched if startup had not finished, and
        /// the process exits with code 1.
        /// </summary>
        internal void OnUnhandledException(Exception e, bool isCmdException = false, bool shouldExit = false)
        {
            if(Mobile.Application.Logger != null && !isCmdException)
            {
                if(shouldExit)
                    Mobile.Application.Logger.Fatal("Fatal Unhandled Exception!", e);
                else
                    Mobile.Application.Logger.Error("Unhandled Exception!", e);
            }

            if (!shouldExit)
            {
                // The innermost exception's message is shown, so a wrapper exception surfaces the
                // underlying cause.
                Exception ex = e;
                while (ex.InnerException != null)
                    ex = ex.InnerException;
                // In the template, {0} is a line break and {1} the message, so the text reads:
                // heading, blank line, quoted message, blank line, support hint.
                var msg = string.Format(LocalizeUnexpectedErrorMessage(), System.Environment.NewLine, ex.Message);
                // Shown directly on the main thread and posted otherwise; failures while showing
                // are swallowed so that reporting one error cannot raise another.
                if (IsMainThread())
                {
                    try
                    {
                        ShowMessageBoxAsync(msg, "", MessageBoxResponse.Ok, r => { });
                    }
                    catch { }
                }
                else
                {
                    Handler.Post(() =>
                    {
                        try
                        {
                            ShowMessageBoxAsync(msg, "", MessageBoxResponse.Ok, r => { });
                        }
                        catch { }
                    });
                }
            }

            try
            {
                if (ActivityMonitor.Instance != null)
                {
                    // The category is empty once startup has finished and "StartupNotFinished"
                    // before that, which separates early failures in tracking.
                    string catid = Mobile.Application.Current.IsStartupFinished ? "" : "StartupNotFinished";
                    if (shouldExit)
                        ActivityMonitor.Instance.TrackCrash(catid, e);
                    else
                        ActivityMonitor.Instance.TrackException(catid, e);
                }
            }
            catch(Exception x)
            {
                if (Mobile.Application.Logger != null)
                    Mobile.Application.Logger.Error("Exception trying to track unhandled exception!", x);
            }

            if (shouldExit)
            {
                SerializeCrashException(e);
                Thread.Sleep(500);
                // When the crash happened during startup, the splash screen is started in a new
                // task before the process exits.
                if(!Mobile.Application.Current.IsStartupFinished)
                {
                    Intent splash = new Intent(this, typeof(SplashScreenActivity));
                    splash.AddFlags(ActivityFlags.NewTask);
                    StartActivity(splash);
                }
                Java.Lang.JavaSystem.Exit(1);
            }
        }

        /// <summary>
        /// Registered in OnCreate as the default handler for uncaught Java exceptions; every one is
        /// treated as fatal, with the LogCat appender switched off while it is handled.
        /// </summary>
        void Java.Lang.Thread.IUncaughtExceptionHandler.UncaughtException(Java.Lang.Thread thread, Java.Lang.Throwable ex)
        {
            LogCatAppender.IsEnabled = false;
            OnUnhandledException(ex, false, true);
            LogCatAppender.IsEnabled = true;
        }

        /// <summary>
        /// Writes only the innermost exception's message, as text, to Crash.bin in the app's files
        /// directory, replacing any earlier file; errors are ignored.
        /// </summary>
        void SerializeCrashException(Exception e)
        {
            try
            {
                Exception ex = e;
                while (ex.InnerException != null)
                    ex = ex.InnerException;
                File.WriteAllText(Path.Combine(FilesDir.AbsolutePath, "Crash.bin"), ex.Message);
            }
            catch { }
        }

        /// <summary>
        /// Picks a template by the first two letters of the UI culture name, so "pt-BR" gives "pt".
        /// A missing culture, a name shorter than two characters or an unlisted language falls back
        /// to English.
        /// </summary>
        string LocalizeUnexpectedErrorMessage()
        {
            string culture = "en";
            if (System.Threading.Thread.CurrentThread.CurrentUICulture != null)
            {
                var s = System.Threading.Thread.CurrentThread.CurrentUICulture.Name;
                if (s != null && s.Length > 1)
                    culture = s.Substring(0, 2);
            }
            switch (culture)
            {
                case "de":
                    return "Unerwarteter Fehler!{0}{0}\"{1}\"{0}{0}Wenn das Problem weiterhin besteht, wenden Sie sich an den technischen Support.";
                case "es":
                    return "Error inesperado.{0}{0}\"{1}\"{0}{0}Si el problema persiste, contacte al servicio de asistencia técnica.";
                case "fr":
                    return "Erreur inattendue !{0}{0}\"{1}\"{0}{0}Si le problème persiste, contactez l'assistance technique.";
                case "it":
                    return "Errore imprevisto.{0}{0}\"{1}\"{0}{0}Se il problema persiste, contattare l'assistenza tecnica.";
                case "ja":
                    return "予期しないエラー！{0}{0}\"{1}\"{0}{0}問題が解決しない場合は、テクニカルサポートにご連絡ください。";
                case "ko":
                    return "예기치 않은 오류!{0}{0}\"{1}\"{0}{0}문제가 지속되면 기술 지원부로 문의하십시오.";
                case "pt":
                    return "Erro inesperado!{0}{0}\"{1}\"{0}{0}Caso o problema continue, entre em contato com o suporte técnico.";
                case "ru":
                    return "Непредвиденная ошибка!{0}{0}\"{1}\"{0}{0}Если проблема не устраняется, обратитесь в\u00A0службу технической поддержки.";
                case "vi":
                    return "Lỗi bất ngờ!{0}{0}\"{1}\"{0}{0}Nếu vẫn có vấn đề, hãy liên hệ với hỗ trợ kỹ thuật.";
                case "zh":
                    return "意外错误！{0}{0}\"{1}\"{0}{0}如果问题仍然存在，请联系技术支持人员。";
                case "en":
                default:
                    return "Unexpected error!{0}{0}\"{1}\"{0}{0}If the problem persists, contact technical support.";
            }
        }

        /// <summary>
        /// Runs on StartupFinished. If the previous run left Crash.bin, a recovery message is built
        /// from its text and shown after a one-second delay, and the file is deleted so it is
        /// reported once; every error here is swallowed.
        /// </summary>
        void OnStartupFinished()
        {
            try
            {
                var path = Path.Combine(FilesDir.AbsolutePath, "Crash.bin");
                if (File.Exists(path))
                {
                    var message = File.ReadAllText(path);
                    var msg = "FiberChekMOBILE has recovered from an unexpected error:".Localize();
                    msg += string.Format("{0}{0}\"{1}\"{0}{0}", System.Environment.NewLine, message);
                    msg += "If the problem persists, contact technical support.".Localize();
                    Handler.PostDelayed(() =>
                        {
                            try
                            {
                                ShowMessageBoxAsync(msg, "", MessageBoxResponse.Ok, r => { });
                            }
                            catch 
                            { 
                            }
                        },
                        1000);
                    try
                    {
                        File.Delete(path);
                    }
                    catch { }
                }
            }
            catch { }
        }

        // System Orientation Methods ////////////////////

        public event EventHandler AppActivated;
        public event EventHandler AppDeactivated;

        /// <summary>
        /// Raises AppActivated or AppDeactivated only on a real change. A deactivation within 500
        /// ms of a configuration change is dropped, so a rotation that stops the current activity
        /// does not report the app as inactive: a change at t and a stop at t+300 ms gives 300 &lt;
        /// 500, and IsActive stays true.
        /// </summary>
        public bool IsActive
        {
            get { return _isActive; }
            private set
            {
                if (_isActive != value)
                {
                    if (!value)
                    {
                        var ms = (DateTime.Now - _lastConfigChangeTime).TotalMilliseconds;
                        if (ms < 500)
                            return;
                    }
                    _isActive = value;

                    if (_isActive)
                    {
                        Mobile.Application.Logger.Debug("App activated");
                        if (AppActivated != null)
                            AppActivated(this, EventArgs.Empty);
                    }
                    else
                    {
                        Mobile.Application.Logger.Debug("App deactivated");
                        if (AppDeactivated != null)
                            AppDeactivated(this, EventArgs.Empty);
                    }
                }
            }
        }

        // Lifecycle events
        public void OnActivityCreated(Activity activity, Android.OS.Bundle savedInstanceState) { }
        public void OnActivityDestroyed(Activity activity) { }
        public void OnActivityPaused(Activity activity) { }
        /// <summary>
        /// Any resumed activity becomes the target for dialogs and marks the app active.
        /// </summary>
        public void OnActivityResumed(Activity activity)
        {
            CurrentActivity = activity;
            IsActive = true;
        }
        public void OnActivitySaveInstanceState(Activity activity, Android.OS.Bundle outState) { }
        public void OnActivityStarted(Activity activity) { }
        /// <summary>
        /// Only stopping the current activity deactivates the app; stopping an older activity after
        /// a newer one has resumed changes nothing.
        /// </summary>
        public void OnActivityStopped(Activity activity)
        {
            if (CurrentActivity != null && CurrentActivity == activity)
                IsActive = false;
        }

        /// <summary>
        /// Stamped by OnConfigurationChanged only while active, and read by the IsActive setter.
        /// </summary>
        DateTime _lastConfigChangeTime;
        bool _isActive;

        //called on rotation
        public override void OnConfigurationChanged(Configuration newConfig)
        {
            base.OnConfigurationChanged(newConfig);

            if(_isActive)
                _lastConfigChangeTime = DateTime.Now;
        }

        IFCMobileUISettings _uiSettings;
        /// <summary>
        /// Until SetUISettings or the setters run, the system decides orientation.
        /// </summary>
        ScreenOrientation _preferredOrientation = ScreenOrientation.System;
        bool _useSystemOrientation = true;
        ScreenOrientation? _naturalOrientation;
        IWindowManager _windowMgr;

        /// <summary>
        /// Copies the orientation choices and keeps the settings object, so later writes to
        /// PreferredOrientation and UseSystemOrientation are written through to it.
        /// </summary>
        public void SetUISettings(IFCMobileUISettings uiSettings)
        {
            _uiSettings = uiSettings;
            _useSystemOrientation = _uiSettings.UseSystemOrientation;
            _preferredOrientation = _uiSettings.PreferredOrientation;
        }

        /// <summary>
        /// Computed once and cached. Display rotation is relative to the device's natural
        /// orientation, so at 0 or 180 degrees the current configuration is the natural one, and at
        /// 90 or 270 it is the opposite. For example, rotation 90 with a portrait configuration
        /// means a landscape-natural device, giving LandscapeLeft. Other rotations assume
        /// PortraitUp.
        /// </summary>
        public ScreenOrientation NaturalOrientation
        {
            get
            {
                if (_naturalOrientation == null)
                {
                    var config = this.Resources.Configuration;
                    switch (_windowMgr.DefaultDisplay.Rotation)
                    {
                        case SurfaceOrientation.Rotation0:
                        case SurfaceOrientation.Rotation180:
                            if (config.Orientation == Orientation.Landscape)
                                _naturalOrientation = ScreenOrientation.LandscapeLeft;
                            else
                                _naturalOrientation = ScreenOrientation.PortraitUp;
                            break;

                        case SurfaceOrientation.Rotation90:
                        case SurfaceOrientation.Rotation270:
                            if (config.Orientation == Orientation.Portrait)
                                _naturalOrientation = ScreenOrientation.LandscapeLeft;
                            else
                                _naturalOrientation = ScreenOrientation.PortraitUp;
                            break;
                        default:
                            _naturalOrientation = ScreenOrientation.PortraitUp;
                            break;
                    }
                }
                return _naturalOrientation.Value;
            }
        }

        /// <summary>
        /// Maps display rotation to this app's orientation using the natural orientation cached in
        /// OnCreate. For example, a portrait-natural device at Rotation90 gives LandscapeLeft,
        /// while a landscape-natural one at Rotation90 gives PortraitDown.
        /// </summary>
        public ScreenOrientation ActualOrientation
        {
            get
            {
                switch (_windowMgr.DefaultDisplay.Rotation)
                {
                    case SurfaceOrientation.Rotation0:
                        return _naturalOrientation == ScreenOrientation.PortraitUp ? ScreenOrientation.PortraitUp : ScreenOrientation.LandscapeLeft;
                    case SurfaceOrientation.Rotation90:
                        return _naturalOrientation == ScreenOrientation.PortraitUp ? ScreenOrientation.LandscapeLeft : ScreenOrientation.PortraitDown;
                    case SurfaceOrientation.Rotation180:
                        return _naturalOrientation == ScreenOrientation.PortraitUp ? ScreenOrientation.PortraitDown : ScreenOrientation.LandscapeRight;
                    default:
                        return _naturalOrientation == ScreenOrientation.PortraitUp ? ScreenOrientation.LandscapeRight : ScreenOrientation.PortraitUp;
                }
            }
        }

        public ScreenOrientation PreferredOrientation
        {
            get { return _preferredOrientation; }
            set
            {
                _preferredOrientation = value;
                if (_uiSettings != null)
                {
                    _uiSettings.PreferredOrientation = value;
                }
            }
        }

        public bool UseSystemOrientation
        {
            get { return _useSystemOrientation; }
            set
            {
                _useSystemOrientation = value;
                if (_uiSettings != null)
                {
                    _uiSettings.UseSystemOrientation = value;
                }
            }
        }

        /// <summary>
        /// Order of precedence: the lockOrientationToPortrait resource forces Portrait. Otherwise
        /// UseSystemOrientation yields Unspecified and leaves rotation to the system. Otherwise the
        /// preferred orientation is mapped, with LandscapeRight becoming SensorLandscape and any
        /// unlisted value becoming Sensor.
        /// </summary>
        public Android.Content.PM.ScreenOrientation GetEffectiveUIOrientation()
        {
            if (Resources.GetBoolean(Resource.Boolean.lockOrientationToPortrait))
                return Android.Content.PM.ScreenOrientation.Portrait;

            if (UseSystemOrientation)
                return Android.Content.PM.ScreenOrientation.Unspecified;

            switch (_preferredOrientation)
            {
                case ScreenOrientation.LandscapeLeft:
                    return Android.Content.PM.ScreenOrientation.Landscape;
                case ScreenOrientation.LandscapeRight:
                    return Android.Content.PM.ScreenOrientation.SensorLandscape;
                case ScreenOrientation.PortraitUp:
                    return Android.Content.PM.ScreenOrientation.Portrait;
                case ScreenOrientation.PortraitDown:
                    return Android.Content.PM.ScreenOrientation.ReversePortrait;
                default:
                    return Android.Content.PM.ScreenOrientation.Sensor;
            }
        }

        /// <summary>
        /// Appends one line to a per-day file named yyyy-MM-dd.txt under BootLogs in the app's
        /// files directory. Each line starts with a bracketed millisecond timestamp and ends with
        /// CRLF; s is a string.Format template for args, and any error, including a bad format, is
        /// swallowed.
        /// </summary>
        public void BootLog(string s, params object[] args)
        {
            try
            {
                var now = DateTime.Now;
                var logsDir = Path.Combine(FilesDir.AbsolutePath, "BootLogs");
                Directory.CreateDirectory(logsDir);
                var file = Path.Combine(logsDir, now.ToString("yyyy-MM-dd") + ".txt");
                var timestamp = now.ToString("HH:mm:ss.fff");
                File.AppendAllText(file, "[" + timestamp + "] " + string.Format(s, args) + "\r\n");
            }
            catch { }
        }
    }
}
