/*
 * Sets up the app in two steps on one shared instance. Initialize, run once, builds the Unity root
 * container and the service locator, sets the FCProEnvironment folders and version, configures
 * log4net to a rolling file and to LogCat, and registers the UI services that UIApp provides.
 * Start, also run once, must come after Initialize because it uses the Logger and Container set
 * there. Start runs DoStart, which registers the event scope, settings, stores, location service
 * and the device discovery chains and managers in dependency order, then starts USB discovery.
 * Start marks startup finished and raises BootupCompleted and StartupFinished even when DoStart
 * failed.
 */
using System;
using System.IO;
using CommonServiceLocator;
using EVTARA.FIT.Analytics;
using EVTARA.FIT.Applications;
using EVTARA.FIT.Applications.Events;
using EVTARA.FIT.Applications.Unity;
using EVTARA.FIT.Communication.Android;
using EVTARA.FIT.Communication.Discovery;
using EVTARA.FIT.Devices;
using EVTARA.FIT.Devices.Android;
using EVTARA.FIT.DotNetCommons.Threading;
using System.Linq;
using EVTARA.FIT.Communication;
using EVTARA.FIT.FiberChek.Application;
using EVTARA.FIT.FiberChek.Application.Inspection;
using EVTARA.FIT.FiberChek.Application.ORCA;
using EVTARA.FIT.FiberChek.Application.PACU;
using EVTARA.FIT.FiberChek.Application.Workflow;
using EVTARA.FIT.FiberChek.Mobile.StrataSync;
using Unity.Lifetime;
using EVTARA.FIT.FiberChek.Application.LocationService;
using EVTARA.FIT.FiberChek.Application.OPM;
using EVTARA.FIT.FiberChek.Application.StrataSync;
using EVTARA.FIT.FiberChek.Calibrations;
using EVTARA.FIT.FiberChek.Database;
using EVTARA.FIT.FiberChek.Microscopes;
using EVTARA.FIT.FiberChek.NEW.Settings;
using EVTARA.FIT.FiberChek.Profiles;
using EVTARA.FIT.Logging;
using EVTARA.FIT.SmartClassFiber;
using EVTARA.FIT.USBPowerMeter;
using Unity;

using EventIDs = EVTARA.FIT.FiberChek.Application.EventIDs;

namespace EVTARA.FIT.FiberChek.Mobile
{
    /// <summary>
    /// The program behind the screens: Initialize (on the main thread) makes the root container, the folders and the
    /// logging; Start (on a worker thread) makes the services, settings, stores and device discovery the screens
    /// resolve, then raises StartupFinished.
    /// </summary>
    public class Application
    {
        /// <summary>
        /// The one instance the app uses, created when the class is first touched.
        /// </summary>
        static readonly Application _Current = new Application();

        const string SettingsFileName = "FCMobileSettings.xml";

        readonly object _lock = new object();
        /// <summary>
        /// Guarded by _lock so that only the first call of Initialize and the first call of Start
        /// do the work.
        /// </summary>
        bool _isInitialized, _isStarted;
        FCMobileSettings _settings;
        string _settingsPath;

        public static Application Current
        {
            get { return _Current; }
        }

        public static ILogger Logger { get; private set; }

        public IUnityContainer Container { get; private set; }

        public bool IsStartupFinished { get; private set; }

        public event EventHandler StartupFinished;

        public void Initialize()
        {
            lock (_lock)
            {
                if (_isInitialized)
                    return;
                // The flag is set before the setup runs, so a later or concurrent call returns at
                // once without waiting for the first call to finish.
                _isInitialized = true;
            }

            var container = new UnityContainer();
            container.AddExtension(new CATContainerExtension());
            CATUnityExtensions.RootContainer = container;
            container.RegisterInstance<IAutoResolver>(new AutoResolver(container));
            var locator = new UnityServiceLocatorAdapter(container);
            // From here on, code that resolves through ServiceLocator gets this same container.
            ServiceLocator.SetLocatorProvider(() => locator);
            Container = container;

            var app = UIApp.Current;
            // The install folder is the one holding FCProEnvironment's assembly; all three values
            // are set before Load is called.
            FCProEnvironment.InstallDirectory = Path.GetDirectoryName(typeof(FCProEnvironment).Assembly.Location);
            FCProEnvironment.AppDataDirectory = app.FilesDir.AbsolutePath;
            // new Version throws if the package's version name is not a dotted number such as
            // 2.1.0.
            FCProEnvironment.AppVersion = new Version(app.PackageInfo.VersionName);
            FCProEnvironment.Load();

            var logsDir = Path.Combine(FCProEnvironment.AppDataDirectory, "Logs");
            // The Logs folder is created first so the file appender can open its file in it.
            Directory.CreateDirectory(logsDir);
            var layout = new log4net.Layout.PatternLayout("%date [%thread] %-5level %logger - %message%newline");
            // Keeps FCMobile.log plus up to five older files of about 2 MB each, so the logs take
            // at most about 12 MB.
            var fileAppender = new log4net.Appender.RollingFileAppender
            {
                File = Path.Combine(logsDir, "FCMobile.log"),
                AppendToFile = true,
                MaxSizeRollBackups = 5,
                MaximumFileSize = "2MB",
                Layout = layout
            };
            // ActivateOptions applies the properties set above; a log4net appender built in code
            // stays unconfigured without it.
            fileAppender.ActivateOptions();
            log4net.Config.BasicConfigurator.Configure(fileAppender, new LogCatAppender { Tag = "FCMobile", Layout = layout });
            var loggerFactory = new Log4NetLoggerFactory();
            container.RegisterInstance<ILoggerFactory>(loggerFactory);
            // Logger is set here and Start's error logging uses it, which is one reason Initialize
            // has to run before Start.
            Logger = loggerFactory.CreateLogger(typeof(Application));

            container.RegisterInstance<IMessageBoxService>(app);
            container.RegisterInstance<IMessageBoxServiceEx>(app);
            container.RegisterInstance<IFileDialogService>(app);
            container.RegisterInstance<IReportViewer>(app);
            // Registers whichever marshaller ThreadMarshallerService holds at this moment, so a
            // marshaller set later is not the one the container hands out.
            container.RegisterInstance<IThreadMarshaller>(ThreadMarshallerService.GetThreadMarshaller());
        }

        public void Start()
        {
            lock (_lock)
            {
                if (_isStarted)
                    return;
                _isStarted = true;
            }

            try
            {
                DoStart();
            }
            catch (Exception e)
            {
                // A failure is only logged; the code below still runs, so anything waiting for
                // startup is released either way.
                Logger.Error("Startup failed", e);
            }

            IsStartupFinished = true;
            // IEventScope is registered in DoStart, and BootupCompleted goes out through it before
            // StartupFinished is raised.
            Container.Resolve<IEventScope>().Register(typeof(Application), EventIDs.Application.BootupCompleted).RaiseEvent(new CATEventArgs(this));
            if (StartupFinished != null)
                StartupFinished(this, EventArgs.Empty);
        }

        void DoStart()
        {
            var container = Container;
            var app = UIApp.Current;
            var loggerFactory = container.Resolve<ILoggerFactory>();

            // The event scope, notification service and logger factory made here are passed to the
            // managers below, so each of them is one shared instance.
            var eventScope = new EventScope(loggerFactory);
            container.RegisterInstance<IEventScope>(eventScope);
            container.RegisterInstance<IRuntimePropertyScope>(new RuntimePropertyScope());
            var noteSvc = new NotificationServiceImpl();
            container.RegisterInstance<INotificationService>(noteSvc);

            // Analytics: no server of its own is reachable from here, so its monitor is started with sending off.
            ActivityMonitor.Instance.IsEnabled = false;
            ActivityMonitor.Instance.Startup(new AnalyticsConfig
            {
                ApplicationName = "FiberChekMOBILE",
                ApplicationVersion = app.PackageInfo.VersionName,
                StorageFolder = FCProEnvironment.AppDataDirectory
            });

            // Settings: kept in a file of the data folder, written back whenever one changes.
            _settingsPath = Path.Combine(FCProEnvironment.AppDataDirectory, SettingsFileName);
            // Without a saved file the settings start with their defaults.
            _settings = File.Exists(_settingsPath) ? new FCMobileSettings(_settingsPath) : new FCMobileSettings();
            // Every change is written back at once through SaveSettings.
            _settings.SettingChanged += (s, e) => SaveSettings();
            // Saved right away so the file exists, holding the defaults on a first run, before
            // anything changes.
            SaveSettings();
            container.RegisterInstance<IFCProAppSettings>(_settings);
            container.RegisterInstance<IFCProUISettings>(_settings);
            container.RegisterInstance<IFCMobileUISettings>(_settings);
            container.RegisterInstance<IMicroscope>(_settings.Microscope);
            container.RegisterInstance<IOPM>(_settings.OPM);
            container.RegisterInstance<ISelections>(_settings.Selections);
            container.RegisterInstance<IReporting>(_settings.Reporting);
            container.RegisterInstance<IStrataSync>(_settings.StrataSync);
            app.SetUISettings(_settings);
            // StrataSyncConfig takes the base URL once, here at startup.
            StrataSyncConfig.BaseUrl = _settings.StrataSync.BaseUrl;

            container.RegisterInstance<ILocalizationManager>(new LocalizationManager(eventScope, _settings));

            // The stores
            var infoStore = new InfoFileStore(FCProEnvironment.AppDataDirectory);
            // One InfoFileStore serves both store interfaces.
            container.RegisterInstance<IUserInfoStore>(infoStore);
            container.RegisterInstance<IStrataSyncInfoStore>(infoStore);
            // Profiles and calibrations both come from the same FCProCore.DB object.
            container.RegisterInstance<IProfileStore>(FCProCore.DB);
            container.RegisterInstance<ICalibrationStore>(FCProCore.DB);

            // The migrations run only after the settings and stores are registered, because the
            // manager is handed the container; they run in the order written.
            var migrationMgr = new MigrationManager(app, container);
            container.RegisterInstance(migrationMgr);
            migrationMgr.MigrateUserSettings();
            migrationMgr.MigrateDeviceID();
            migrationMgr.MigrateArchivesDir(_settings.Reporting);
            migrationMgr.DoMiscChecks();

            var locSvc = new LocationService(new DroidLocationService());
            locSvc.PlatformService.Start();
            // A value saved in shared preferences replaces the built-in base URL; when none is
            // saved, the current value is kept because it is passed as the default.
            AddressInfoAPI.BaseUrl = app.GetSharedPreferences().GetString("AddressInfoAPI.BaseUrl", AddressInfoAPI.BaseUrl);
            container.RegisterInstance<ILocationService>(locSvc);

            // The SCF devices on USB (microscopes, Sidewinder/Orca handsets, Wi-Fi adapters): USB streams
            Func<System.Collections.Generic.IEnumerable<HardwareID>, UsbStreamDiscovery> usbStreams = ids =>
                new UsbStreamDiscovery(ids, d =>
                {
                    // Each USB device matching the ids becomes a CDC stream marked as carrying SCF
                    // messages.
                    var stream = new UsbCDCStream(d, UsbDeviceDiscovery.UsbManager);
                    stream.Properties["StreamFormat"] = StreamFormats.SCF;
                    return stream;
                });
            // The Wi-Fi adapters; the devices plugged into an adapter's ports are reached over TCP at the address the
            // preference names, else at the Wi-Fi gateway's, and their streams join the USB streams of their kind.
            var pacuAddress = app.GetSharedPreferences().GetString("PacuDeviceHost.IPAddress", null);
            // The adapters themselves are found on their own USB streams; pacuAddress is null when
            // the preference is not set.
            var pacuDiscovery = new PacuDevHostDiscovery(new SCFBinaryMsgStreamDiscovery(usbStreams(HardwareIDs.Pacu)), new WifiIPAddressWatcher(pacuAddress));
            // A kind of SCF device, on USB or behind an adapter: its streams -> SCF message streams
            Func<System.Collections.Generic.IEnumerable<HardwareID>, SCFBinaryMsgStreamDiscovery> scfStreams = ids =>
                new SCFBinaryMsgStreamDiscovery(Join(ids, usbStreams(ids), pacuDiscovery));
            // The handsets, whose microscope and power meter join the P5000i's and the Minnow's
            var orcaDiscovery = new OrcaDevInterfaceDiscovery(scfStreams(HardwareIDs.Orca.Concat(HardwareIDs.Sidewinder)));

            // Power meters: USB HID streams of the Minnow and the meters behind an adapter -> device interfaces -> device hosts -> the OPM manager
            var opmStreams = Join(OPMHardwareIDs.All, new UsbHIDStreamDiscovery(OPMHardwareIDs.Minnow, d => new MinnowUsbHIDStream(d)), pacuDiscovery);
            // Power meters come from their own interfaces and from the handsets, so both
            // discoveries are joined by connection path before hosts are made. The same
            // orcaDiscovery object also feeds the microscope discovery and the handset manager.
            var opmMgr = new OPMDeviceManager(new OPMDeviceHostDiscovery(Join<IOPMDeviceInterface>(new OPMDevInterfaceDiscovery(opmStreams), orcaDiscovery)), _settings.OPM,
                container, eventScope, noteSvc, loggerFactory);
            container.RegisterInstance<IOPMDeviceManager>(opmMgr);
            container.RegisterInstance<IReadingsLogger>(new ReadingsLogger(opmMgr, _settings.OPM, eventScope, loggerFactory));

            // Microscopes are the Dolphins on their own streams plus the handsets' microscopes; a
            // stream behind an adapter joins the Dolphin streams only if its HardwareID is a
            // Dolphin's.
            var micDiscovery = new MicroscopeDeviceDiscovery(Join<IMicroscopeDevInterface>(new DolphinDevInterfaceDiscovery(scfStreams(HardwareIDs.Dolphin)), orcaDiscovery));
            container.RegisterInstance<IMicroscopeDeviceDiscovery>(micDiscovery);
            // ContainerControlledLifetimeManager makes Unity hand out one shared instance;
            // CalibrationChooser, registered without it, gets a new instance on each resolve.
            container.RegisterType<IProfileStoreMap, ProfileStoreMap>(new ContainerControlledLifetimeManager());
            container.RegisterType<IMicroscopeOwnerMap, MicroscopeOwnerMap>(new ContainerControlledLifetimeManager());
            container.RegisterType<ICalibrationChooser, CalibrationChooser>();
            // Resolved once and registered under six interfaces, so every consumer of any of them
            // works with the same selector.
            var mpcSelector = container.Resolve<MPCSelector>();
            container.RegisterInstance<IMPCSelector>(mpcSelector);
            container.RegisterInstance<IMicroscopeSelector>(mpcSelector);
            container.RegisterInstance<IVideoSource>(mpcSelector);
            container.RegisterInstance<ILiveMicroscopeControls>(mpcSelector);
            container.RegisterInstance<IFocusMetricsSource>(mpcSelector);
            container.RegisterInstance<IMicroscopeDecorator>(mpcSelector);

            // Handsets and Wi-Fi adapters
            var orcaMgr = new OrcaDeviceManager(orcaDiscovery,
                mpcSelector, opmMgr, container, eventScope, loggerFactory);
            container.RegisterInstance<IOrcaDeviceManager>(orcaMgr);
            container.RegisterType<IOrcaDeviceMap, OrcaDeviceMap>(new ContainerControlledLifetimeManager());
            // Same pattern as the base URL: a preference overrides the static value, which also
            // serves as the default when none is set; both are read only once, here.
            SCFBinaryMsgStream.IsTraceLoggingEnabled_Global = app.GetSharedPreferences().GetBoolean("SCFBinaryMsgStream.IsTraceLoggingEnabled_Global", SCFBinaryMsgStream.IsTraceLoggingEnabled_Global);
            TCPDeviceStream.SendSleepMS = app.GetSharedPreferences().GetInt("TCPDeviceStream.SendSleepMS", TCPDeviceStream.SendSleepMS);
            var pacuMgr = new PacuDeviceManager(pacuDiscovery,
                container, eventScope, loggerFactory);
            container.RegisterInstance<IPacuDeviceManager>(pacuMgr);
            container.RegisterInstance(new PacuIndicatorVM(pacuMgr));

            // What the main screen shows: tabs, the device list, the inspection workflows
            var tabManager = container.Resolve<TabManager>();
            // As with the selector, one TabManager serves both interfaces.
            container.RegisterInstance<ITabManager>(tabManager);
            container.RegisterInstance<ITabsViewModel>(tabManager);
            // DeviceDiscovery is a single shared instance, so DeviceManager2 and any other
            // consumer see the same device list.
            container.RegisterType<IDiscovery<IDevice>, DeviceDiscovery>(new ContainerControlledLifetimeManager());
            // made before the USB discovery starts, so the device discovery takes each device through its list's changes
            container.RegisterInstance<IDeviceManager2>(container.Resolve<DeviceManager2>());
            container.RegisterInstance<IInspectionWorkflowManager>(container.Resolve<InspectionWorkflowManager>());
            container.RegisterInstance<IPerformanceMonitor>(new PerformanceMonitor());
            container.RegisterType<IStrataSyncManager2, StrataSyncManager2>(new ContainerControlledLifetimeManager());
            container.RegisterInstance(container.Resolve<StrataSyncUIRunner>());

            // Started last, once every discovery chain and manager is subscribed, so devices
            // already plugged in are delivered to all of them.
            UsbDeviceDiscovery.Start();
        }

        /// <summary>
        /// One discovery of the device interfaces that any of the given discoveries finds.
        /// </summary>
        static IDiscovery<T> Join<T>(params IDiscovery<T>[] discoveries) where T : IDeviceInterface
        {
            // Every interface is taken, and duplicates across the discoveries are merged by their
            // ConnectionPathID.
            return Join(i => i.ConnectionPathID, i => true, discoveries);
        }

        /// <summary>
        /// One discovery of the byte streams of the given hardware: those on USB, and those the Wi-Fi adapters hand on
        /// (over TCP) for the devices plugged into their ports.
        /// </summary>
        static IDiscovery<IMessageStream<byte[]>> Join(System.Collections.Generic.IEnumerable<HardwareID> ids,
            IDiscovery<IMessageStream<byte[]>> usbStreams, IDiscovery<IMessageStream<byte[]>> adapters)
        {
            // USB streams are always taken. A TCP stream from an adapter is taken only when its
            // HardwareID property is one of ids: a Dolphin plugged into an adapter joins the
            // Dolphin streams but not the handsets'. Streams are told apart by ConnectionString.
            return Join(s => s.ConnectionString, s => s.ConnectionType != ConnectionType.TCP || ids.Contains((HardwareID)s.Properties["HardwareID"]),
                usbStreams, adapters);
        }

        /// <summary>
        /// One discovery of the items, each once by its key, that any of the given discoveries finds and the filter takes.
        /// </summary>
        static IDiscovery<T> Join<T>(Func<T, object> key, Func<T, bool> takes, params IDiscovery<T>[] discoveries)
        {
            var joined = new DiscoveryHelper<T, object>(key);
            foreach (var discovery in discoveries)
            {
                // Subscribing before reading the items already found means an item that arrives
                // meanwhile is not missed; the filter applies to arrivals, while removals are
                // passed on unfiltered.
                discovery.ItemArrived += (sender, item) => { if (takes(item)) joined.AddItem(item); };
                discovery.ItemRemoved += (sender, item) => joined.RemoveItem(item);
                foreach (var item in discovery.GetAvailableItems().Where(takes))
                    joined.AddItem(item);
            }
            return joined;
        }

        void SaveSettings()
        {
            try
            {
                // Locking on the settings object keeps two SaveSettings calls from writing the
                // file at the same time.
                lock (_settings)
                    _settings.ToXElement().Save(_settingsPath);
            }
            catch (Exception e)
            {
                // A failed save is only logged, so a setting change never throws back to the code
                // that made it.
                Logger.Error("Cannot save the settings to " + _settingsPath, e);
            }
        }
    }
}
