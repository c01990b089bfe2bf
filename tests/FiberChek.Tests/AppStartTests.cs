using System;
using System.Collections;
using System.Collections.Concurrent;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using Android.App;
using Android.Content;
using Android.Widget;
using EVTARA.FIT.Communication.Discovery;
using EVTARA.FIT.DotNetCommons;
using EVTARA.FIT.FiberChek.Application;
using EVTARA.FIT.FiberChek.Application.ORCA;
using EVTARA.FIT.FiberChek.Application.Workflow;
using EVTARA.FIT.FiberChek.Database;
using EVTARA.FIT.FiberChek.Microscopes;
using EVTARA.FIT.FiberChek.Mobile;
using EVTARA.FIT.FiberChek.Mobile.ArchiveView;
using EVTARA.FIT.FiberChek.Mobile.Setup;
using EVTARA.FIT.FiberChek.Mobile.Setup.Orca;
using EVTARA.FIT.FiberChek.Mobile.UI;
using EVTARA.FIT.FiberChek.NEW.Settings;
using EVTARA.FIT.FiberChek.Profiles;
using EVTARA.FIT.SmartClassFiber;
using EVTARA.FIT.Stubs.Devices;
using Unity;
using Unity.Resolution;
using Xunit;

namespace FiberChek.Tests
{
    /// <summary>
    /// All the tests share one started app through the Phone fixture, and xUnit runs them in no set
    /// order. Each App step must therefore end on DevicesActivity and leave the devices as it found
    /// them.
    /// </summary>
    public class AppStartTests : IClassFixture<AppStartTests.Phone>
    {
        private readonly App _app;

        public AppStartTests(Phone phone)
        {
            _app = phone.App;
        }

        // The start as the host does it: splash, EULA, its accept button, then the main screen with the services registered
        // and the troubleshooting preferences of an earlier run (device message logging, send delay) applied.
        [Fact]
        public void StartReachesDevicesActivityThroughTheEula()
        {
            Assert.Equal("DevicesActivity", _app.Started);
        }

        // On a fresh install, the store starts from the default profile, and the microscope view's Test and Save
        // archive the report in the archive folder, shown by ReportViewerActivity.
        [Fact]
        public void AFreshInstallTestsAndArchivesAReport()
        {
            Assert.Equal("Default read-only active; EVTARA/FiberChekMOBILE/Archives/P5000i_FBP-P5000i/fiber1.html", _app.TestAndSave());
        }

        // The archive as the drawer opens it: two rows ticked, Delete asked and answered Yes, take two rows and two
        // files away.
        [Fact]
        public void ArchiveDeletesTheSelectedFiles()
        {
            Assert.Equal("2 rows, 2 files deleted", _app.DeleteTwoFromArchive());
        }

        // Settings > Language: Deutsch picked and confirmed turns the screens German (the drawer's title).
        [Fact]
        public void DeutschTranslatesTheScreens()
        {
            Assert.Equal("Geräte", _app.PickDeutsch());
        }

        // Settings > User Info: the last field typed, left with back, is in the stored user info.
        [Fact]
        public void UserInfoKeepsTheLastFieldTyped()
        {
            Assert.Equal("OP-7", _app.TypeLastUserInfoField());
        }

        // With the P5000i (licensed) and the MP-60 plugged in, the device picked in the drawer shows its tab and title.
        [Fact]
        public void PickingADeviceShowsItsTab()
        {
            Assert.Equal("OPM MP-60", _app.Pick("MP-60", "OPM"));
            Assert.Equal("Microscope FiberChekMOBILE", _app.Pick("FBP-P5000i", "Microscope"));
        }

        // A device row's settings button opens that device's setup.
        [Fact]
        public void SettingsButtonOpensTheDeviceSetup()
        {
            Assert.Equal("MicDeviceSetupActivity", _app.OpenSetup("FBP-P5000i"));
        }

        // The P5000i's setup, Firmware page: Update uploads the firmware image the app carries (the stand-in) and the
        // microscope flashes it; after the status dialog's OK the setup closes, the microscope restarts and reports the
        // image's version, above its own.
        [Fact]
        public void FirmwareUpdateFlashesTheMicroscope()
        {
            Assert.Equal("1.6.1200.2300: success, 1.6.1300.2400 = 1.6.1300.2400", _app.UpdateFirmware("FBP-P5000i"));
        }

        // The P5000i's setup, Optical Settings page: with one active setting left, the Add dialog cancelled leaves
        // Remove off (the last setting stays) and Add on.
        [Fact]
        public void CancelledAddKeepsTheLastOpticalSetting()
        {
            Assert.Equal("Remove off, Add on", _app.CancelAddOpticalSetting("FBP-P5000i"));
        }

        // A Sidewinder handset plugged in with its power meter module is found by the app's own discoveries:
        // the device list shows it with its microscope and meter, its setup's information page reads the handset, and with
        // its licences set by the simulator's own call, picked in the drawer, it opens its microscope (whichever of the two
        // came first), whose live view pans to the next fiber and focuses; its meter reads; its meter's own row opens the
        // meter, and the handset's row then opens its microscope again.
        [Fact]
        public void PluggedHandsetIsListedWithItsMicroscopeAndSetUp()
        {
            Assert.Equal("Sidewinder Microscope OPM, C1524SW0315 7A0315 87%, fiber 1, focused, reads 1310 nm, OPM Sidewinder, Microscope FiberChekMOBILE",
                _app.Handset());
        }

        // The handset holding a company name (sent by the app's own device), its setup's User Info page shows it once
        // its load has read it from the handset.
        [Fact]
        public void HandsetUserInfoPageShowsTheHandsetsValues()
        {
            Assert.Equal("Acme", _app.HandsetUserInfo("Acme"));
        }

        // A microscope (licensed by the test) plugged into the Wi-Fi adapter's port A is reached over TCP at the address
        // the preference names and listed in the drawer.
        [Fact]
        public void MicroscopeBehindTheAdapterIsReachedOverTcp()
        {
            Assert.Equal("FBP-P5000i 512346 TCP, in the drawer", _app.BehindAdapter());
        }

        // The app, started once for these tests in an application domain of its own, as in its own process: other tests set
        // the app's folders, and the app keeps its environment (FCProEnvironment) in the process's variables, which are put
        // back afterwards. (Mono runs the app's container in one such domain per process, not in a second one.)
        public class Phone : IDisposable
        {
            /// <summary>
            /// Taken before anything is set, so Dispose can put the variables back. A variable
            /// added since then, such as XDG_DATA_HOME, gets null there, which removes it.
            /// </summary>
            private readonly IDictionary _variables = Environment.GetEnvironmentVariables();
            private readonly AppDomain _domain;

            public Phone()
            {
                // A new folder per run, set before the domain exists, so the app sees it from its
                // start and finds no data of an earlier run.
                Environment.SetEnvironmentVariable("XDG_DATA_HOME", Path.Combine(Path.GetTempPath(), "fcm-start-" + Guid.NewGuid().ToString("N")));
                // CodeBase is a file URI; LocalPath turns it into a folder path.
                var folder = Path.GetDirectoryName(new Uri(typeof(AppStartTests).Assembly.CodeBase).LocalPath);
                _domain = AppDomain.CreateDomain("FiberChekMobile", null, new AppDomainSetup { ApplicationBase = folder });
                // App derives from MarshalByRefObject, so this is a proxy and every call on it
                // runs inside the new domain.
                App = (App)_domain.CreateInstanceAndUnwrap(typeof(App).Assembly.FullName, typeof(App).FullName);
                App.Start();
            }

            public App App { get; private set; }

            public void Dispose()
            {
                // Quit unplugs the devices and ends the app's thread before the domain is
                // unloaded.
                App.Quit();
                AppDomain.Unload(_domain);
                foreach (string name in Environment.GetEnvironmentVariables().Keys)
                    Environment.SetEnvironmentVariable(name, (string)_variables[name]);
            }
        }

        // The app on the host, its touches typed from here; each step waits for its screen (at most a minute).
        public class App : MarshalByRefObject
        {
            /// <summary>
            /// Lines queued here are read by the host through Touches, in order. CompleteAdding
            /// makes its ReadLine return null.
            /// </summary>
            private readonly BlockingCollection<string> _touches = new BlockingCollection<string>();
            private AndroidHost.Host _host;
            private UsbPlug[] _plugs;
            private HandsetSimulator _handset;
            private Thread _main;

            public string Started { get; private set; }

            // Starts the app on a thread of its own (the app names its main thread) with the devices plugged in, the
            // P5000i licensed by the simulator's own call; accepts the EULA and waits for the microscope to be picked by
            // its selector (the only one). Says what it reached; each Resolve throws when its service is not registered.
            public void Start()
            {
                // Start must not use _host or _plugs before the app's thread has set them; Run
                // then blocks that thread until "quit".
                var hostStarted = new ManualResetEventSlim();
                _main = new Thread(() =>
                {
                    var app = typeof(UIApp).Assembly;
                    _host = new AndroidHost.Host(app, Path.Combine(Path.GetDirectoryName(new Uri(app.CodeBase).LocalPath), "Resources"));
                    _host.Start();
                    // Written before the app reads its settings. Start checks below that both
                    // values took effect.
                    var preferences = new ContextWrapper().GetSharedPreferences("FCMSettings", FileCreationMode.Private);
                    preferences.Edit().PutBoolean("SCFBinaryMsgStream.IsTraceLoggingEnabled_Global", false).PutInt("TCPDeviceStream.SendSleepMS", 25)
                        .PutString("PacuDeviceHost.IPAddress", "127.0.0.1").Commit();
                    var microscope = new P5000iSimulator();
                    foreach (var licence in new[] { P5000iSimulator.FCMobileLicence, P5000iSimulator.PassFailLicence, P5000iSimulator.USBVideoLicence })
                        microscope.SetLicenceActivated(licence, true);
                    // OPMConnected gives the handset its power meter module, which Handset expects
                    // as a second device app.
                    _handset = new HandsetSimulator { OPMConnected = true };
                    _handset.SetLicenceActivated(HandsetSimulator.FCMobileLicence, true);
                    _handset.SetLicenceActivated(HandsetSimulator.USBVideoLicence, true);
                    _plugs = AndroidHost.Devices.PlugIn(microscope, _handset);
                    hostStarted.Set();
                    _host.Run(new Touches(_touches));
                });
                _main.Start();
                hostStarted.Wait();
                // Any timeout below returns with this value, which the Fact compares.
                Started = "not started";
                if (!WaitFor(Showing<EulaActivity>))
                    return;
                _touches.Add("tap acceptBtn");
                var application = EVTARA.FIT.FiberChek.Mobile.Application.Current;
                if (!WaitFor(() => Showing<DevicesActivity>() && application.IsStartupFinished))
                    return;
                var container = application.Container;
                container.Resolve<IMPCSelector>();
                container.Resolve<IDeviceManager2>();
                container.Resolve<ITabManager>();
                container.Resolve<IFCMobileUISettings>();
                if (SCFBinaryMsgStream.IsTraceLoggingEnabled_Global || TCPDeviceStream.SendSleepMS != 25)
                    return;
                Started = "DevicesActivity";
                // The P5000i row turning Activated is the selector picking it. A timeout here does
                // not change Started.
                WaitFor(() => Row("MP-60") >= 0 && Row("FBP-P5000i") >= 0 && DeviceList.GetChildAt(Row("FBP-P5000i")).Activated);
            }

            // Picks the device (by its name, or the listed one) in the drawer's list; says the tab and the title then shown.
            public string Pick(object device, string tab)
            {
                _touches.Add("tap toolbar");
                // Row is read when the touch is queued, so the device must already be listed, else
                // the touch names row -1.
                _touches.Add("item listView " + Row(device));
                // The OPM tab's title follows the picked meter once it is selected.
                Func<string> title = () => ((DevicesActivity)_host.Activities.Last()).SupportActionBar.Title;
                // A device is given either by name or as an IDevice, whose DisplayName the OPM
                // title must match.
                WaitFor(() => ShownTab == tab && (tab != "OPM" || title() == (device as string ?? ((IDevice)device).DisplayName)));
                return ShownTab + " " + title();
            }

            // Taps the device's settings button in the drawer; says the screen reached, then goes back.
            public string OpenSetup(string device)
            {
                _touches.Add("tap toolbar");
                _touches.Add("tap settingsBtn " + Row(device));
                WaitFor(() => !Showing<DevicesActivity>());
                var reached = _host.Activities.Last().GetType().Name;
                _touches.Add("back");
                WaitFor(Showing<DevicesActivity>);
                return reached;
            }

            // Opens the microscope's setup from the drawer, its Firmware page, and taps Update, then the status dialog's OK;
            // says the microscope's firmware version before, the dialog's message, the version the microscope reports once it
            // is back from its restart (found anew) and the version of the image the app carries.
            public string UpdateFirmware(string device)
            {
                // Resolved anew on each call: after its restart the microscope is a new object,
                // which is how the wait below sees it back. Single throws while it is absent, and
                // WaitFor treats that as not ready.
                Func<SCFMicroscope> microscope = () => Container.Resolve<IMicroscopeSelector>().AvailableMicroscopes.OfType<SCFMicroscope>()
                    .Single(m => m.DisplayName == device);
                var flashed = microscope();
                var before = flashed.CurrentFirmware;
                _touches.Add("tap toolbar");
                _touches.Add("tap settingsBtn " + Row(device));
                WaitFor(Showing<MicDeviceSetupActivity>);
                // Row 1 of masterList is the Firmware page.
                _touches.Add("item masterList 1");
                _touches.Add("tap updateFirmwareBtn");
                Func<TextView> message = () => ActivityThread.ShowingDialogs.Last().FindViewById<TextView>(Android.Resource.Id.Message);
                // Compared through Localize so the text matches in whichever language an earlier
                // test left.
                WaitFor(() => message().Text != "Writing Firmware".Localize());
                var said = message().Text == "Firmware Success".Localize() ? "success" : message().Text;
                _touches.Add("tap android:Button1");
                WaitFor(() => Showing<DevicesActivity>() && Row(device) >= 0 && microscope() != flashed);
                return before + ": " + said + ", " + microscope().CurrentFirmware + " = " + FirmwareResources.Dolphin.Version;
            }

            // Opens the microscope's setup from the drawer, its Optical Settings page, removes the second of its two active
            // settings, then taps Add and the dialog's Cancel; says whether Remove and Add are on, adds the setting back and goes back.
            public string CancelAddOpticalSetting(string device)
            {
                _touches.Add("tap toolbar");
                _touches.Add("tap settingsBtn " + Row(device));
                WaitFor(Showing<MicDeviceSetupActivity>);
                _touches.Add("item masterList 2");
                // The list is looked up on each call, since the page is built after the touch.
                Func<ListView> active = () => (ListView)Find(Resource.Id.activeListView);
                // The microscope starts with two active settings; removing the second leaves the
                // one Remove must then refuse.
                WaitFor(() => active().ChildCount == 2);
                _touches.Add("item activeListView 1");
                _touches.Add("tap removeBtn");
                WaitFor(() => active().ChildCount == 1);
                _touches.Add("tap addBtn");
                WaitFor(() => ActivityThread.ShowingDialogs.Any());
                _touches.Add("tap android:Button2");
                WaitFor(() => !ActivityThread.ShowingDialogs.Any());
                string said = null;
                // The buttons are read on the UI thread, which owns the views.
                UIApp.InvokeOnUIThread(() => said = "Remove " + (Find(Resource.Id.removeBtn).Enabled ? "on" : "off") + ", Add " + (Find(Resource.Id.addBtn).Enabled ? "on" : "off"));
                // The setting is added back (first entry of the Add dialog) so the microscope
                // again has two, as other tests expect.
                _touches.Add("tap addBtn");
                WaitFor(() => ActivityThread.ShowingDialogs.Any());
                _touches.Add("item android:List 0");
                WaitFor(() => active().ChildCount == 2);
                // Back twice: the page, then the setup, returning to DevicesActivity.
                _touches.Add("back");
                _touches.Add("back");
                WaitFor(Showing<DevicesActivity>);
                return said;
            }

            // Tests the fiber in the microscope view and saves the report as fiber1; says the profile store's profile and the
            // reports of that name in the archive folder, then goes back.
            public string TestAndSave()
            {
                Func<IQuickTestWorkflow> workflow = () => (IQuickTestWorkflow)Container.Resolve<IInspectionWorkflowManager>().SelectedWorkflow;
                Pick("FBP-P5000i", "Microscope");
                WaitFor(() => workflow().TestFiber.CanExecute);
                _touches.Add("tap Live_testBtn");
                WaitFor(() => workflow().IsInspected);
                _touches.Add("tap Inspected_saveBtn");
                WaitFor(() => ActivityThread.ShowingDialogs.Any());
                _touches.Add("type FileNameField fiber1");
                _touches.Add("tap android:Button1");
                WaitFor(Showing<ReportViewerActivity>);
                var downloads = Android.OS.Environment.GetExternalStoragePublicDirectory(Android.OS.Environment.DirectoryDownloads).AbsolutePath;
                // Paths are given relative to Downloads; the + 1 drops the separator. For example,
                // "…/Download/EVTARA/FiberChekMOBILE/…/fiber1.html" becomes
                // "EVTARA/FiberChekMOBILE/…/fiber1.html".
                var saved = Directory.GetFiles(ArchiveFolder, "fiber1.html", SearchOption.AllDirectories).Select(r => r.Substring(downloads.Length + 1));
                _touches.Add("back");
                WaitFor(Showing<DevicesActivity>);
                // Single throws unless the store holds exactly one profile. It is outside WaitFor,
                // so that throw fails the test.
                var profile = Container.Resolve<IProfileStore>().GetProfiles().Single();
                return profile.Name + (profile.IsReadOnly ? " read-only" : "") + (profile.Metadata.IsActive[MicroscopeType.P5000i] ? " active; " : "; ")
                    + string.Join(", ", saved);
            }

            // Puts three files into the archive folder, opens the archive from the drawer, ticks its first two rows and deletes
            // them; says how many rows and files went, then goes back.
            public string DeleteTwoFromArchive()
            {
                Directory.CreateDirectory(ArchiveFolder);
                foreach (var name in new[] { "seed1.html", "seed1.png", "seed2.html" })
                    File.WriteAllText(Path.Combine(ArchiveFolder, name), name);
                // Files under a StrataSync folder are left out of the count, so only archive files
                // are compared.
                Func<int> files = () => Directory.GetFiles(ArchiveFolder, "*", SearchOption.AllDirectories).Count(f => !f.Contains("/StrataSync/"));
                int filesBefore = files();
                _touches.Add("tap toolbar");
                _touches.Add("item menuItemsList 0");
                // At least three, since reports saved by other tests may be listed as well.
                WaitFor(() => Showing<ArchiveActivity>() && ArchiveList.Count >= 3);
                int rowsBefore = ArchiveList.Count;
                _touches.Add("item ListView 0");
                _touches.Add("item ListView 1");
                _touches.Add("menu ArchiveMenu_DeleteSelected");
                WaitFor(() => ActivityThread.ShowingDialogs.Any());
                _touches.Add("tap android:Button1");
                // The files are counted once the rows drop, with no separate wait for the disk.
                WaitFor(() => ArchiveList.Count < rowsBefore);
                var deleted = (rowsBefore - ArchiveList.Count) + " rows, " + (filesBefore - files()) + " files deleted";
                _touches.Add("back");
                WaitFor(Showing<DevicesActivity>);
                return deleted;
            }

            // Settings > Language: Deutsch (the list's first row) picked and confirmed; says the drawer's title then.
            public string PickDeutsch()
            {
                OpenSettingsPage(0);
                WaitFor(() => Find(Resource.Id.UseSystemSettingsChkBx) != null);
                _touches.Add("tap UseSystemSettingsChkBx");
                WaitFor(() => Find(Resource.Id.LanguageListView)?.Enabled == true);
                _touches.Add("item LanguageListView 0");
                WaitFor(() => ActivityThread.ShowingDialogs.Any());
                _touches.Add("tap android:Button1");
                string title = null;
                // Assigned inside the wait so the last title read is returned even after a
                // timeout.
                WaitFor(() => (title = (Find(Resource.Id.textView) as TextView)?.Text) == "Geräte");
                // Back until DevicesActivity, and no further once no activity is left.
                while (!Showing<DevicesActivity>() && _host.Activities.Any())
                {
                    _touches.Add("back");
                    WaitFor(Showing<DevicesActivity>);
                }
                return title;
            }

            // Settings > User Info (the list's fifth row): its last field typed, then back twice; says the stored Operator ID.
            public string TypeLastUserInfoField()
            {
                OpenSettingsPage(4);
                WaitFor(() => Find(Resource.Id.OperatorIDTxtBx) != null);
                _touches.Add("type OperatorIDTxtBx OP-7");
                _touches.Add("back");
                _touches.Add("back");
                string stored = null;
                WaitFor(() => Showing<DevicesActivity>() && (stored = Container.Resolve<IUserInfoStore>().GetUserInfo().OperatorID) == "OP-7");
                return stored;
            }

            // Picks the handset in the drawer once it is listed with its microscope and meter; says how the app lists it, what its setup's
            // information page reads, the fiber its microscope's view pans to and whether it comes into focus; then picks the
            // meter's own row and the handset's again, saying the tab and title each shows.
            public string Handset()
            {
                IDevice listed = null;
                var devices = Container.Resolve<IDiscovery<IDevice>>();
                // More than one device app means both the microscope and the meter are listed, not
                // just the first found.
                if (!WaitFor(() => (listed = ListedHandset) != null && listed.DeviceApps.Count > 1))
                    return "not listed";
                // The override hands the single Orca device to DeviceInfoSetup's constructor.
                // Single throws unless exactly one is available.
                var info = Container.Resolve<DeviceInfoSetup>(new DependencyOverride<object>(Container.Resolve<IOrcaDeviceManager>().AvailableDevices.Single()));
                info.Load();
                // The second wait runs only if the pick showed the microscope tab.
                if (Pick(listed, "Microscope") != "Microscope FiberChekMOBILE" || !WaitFor(() => Container.Resolve<IMicroscopeSelector>().SelectedMicroscope
                    == listed.DeviceApps.Select(a => ((IActualDevice)a).ActualDevice).OfType<SCFMicroscope>().FirstOrDefault()))
                    return "not picked";
                var controls = Container.Resolve<ILiveMicroscopeControls>();
                var focus = Container.Resolve<IFocusMetricsSource>();
                // The microscope view makes its workflow active; live frames come with the handset's focus quality (0 to 1):
                // far from focus at first, then focused.
                bool live = WaitFor(() => info.IsLoaded && controls.AutoPanX.CanExecute && focus.CurrentFocusQuality > 0 && focus.CurrentFocusQuality < 0.25);
                controls.AutoPanX.ExecuteNow(1);
                controls.RunAutoFocus.ExecuteNow();
                bool focused = WaitFor(() => focus.CurrentFocusQuality > 0.75);
                var opm = listed.DeviceApps.Select(a => ((IActualDevice)a).ActualDevice).OfType<EVTARA.FIT.FiberChek.Application.OPM.IOPMDevice>().FirstOrDefault();
                opm?.StartReadings.Execute();
                // The meter's reading must come within 0.1 of the simulator's input power.
                bool reading = opm != null && WaitFor(() => Math.Abs(opm.CurrentReadingValues.Reading - _handset.InputPowerDBm) < 0.1);
                // string.Format's arguments are evaluated left to right, so both Picks run after
                // everything else is read. Picking the handset last leaves its microscope selected
                // again.
                return string.Format("{0} {1}, {2} {3} {4}%, fiber {5}, {6}, {7}, {8}, {9}", listed.DisplayName, string.Join(" ", listed.DeviceApps.Select(a => a.AppType).OrderBy(t => t)),
                    info.SerialNumber, info.DeviceID, info.BatteryLevelPercent, _handset.FiberUnderView, live && focused ? "focused" : "not focused",
                    reading ? "reads " + opm.CurrentReadingValues.Wavelength + " nm" : "no reading",
                    Pick(devices.GetAvailableItems().First(d => ((IActualDevice)d).ActualDevice == opm), "OPM"), Pick(listed, "Microscope"));
            }

            // Sends the company to the handset, opens the handset's setup from the drawer and its User Info page; says the company
            // that page shows once it reads it (else what it shows after a minute), then goes back.
            public string HandsetUserInfo(string company)
            {
                IDevice listed = null;
                WaitFor(() => (listed = ListedHandset) != null);
                ((IOrcaDevice)((IActualDevice)listed).ActualDevice).SetUserInfoFieldValue(UserInfoFieldID.Company, company);
                _touches.Add("tap toolbar");
                _touches.Add("tap settingsBtn " + Row(listed));
                WaitFor(Showing<OrcaDeviceSetupActivity>);
                // Row 5 of the Orca setup's masterList is User Info.
                _touches.Add("item masterList 5");
                Func<TextView> field = () => (TextView)Find(Resource.Id.companyET);
                WaitFor(() => field().Text == company);
                // Null if the page never showed the field.
                var shown = field()?.Text;
                _touches.Add("back");
                _touches.Add("back");
                WaitFor(Showing<DevicesActivity>);
                return shown;
            }

            // Plugs in the Wi-Fi adapter with a microscope, licensed by its own call, in its port A; says how the app lists that
            // microscope once reached, then unplugs the adapter and waits for it and the devices behind it to go.
            public string BehindAdapter()
            {
                var microscope = new P5000iSimulator(serialNumber: "512346");
                foreach (var licence in new[] { P5000iSimulator.FCMobileLicence, P5000iSimulator.PassFailLicence, P5000iSimulator.USBVideoLicence })
                    microscope.SetLicenceActivated(licence, true);
                // Counted before plugging in, so the wait after unplugging returns to this count.
                int rows = DeviceList.ChildCount;
                var plugs = AndroidHost.Devices.PlugInWifi(microscope);
                SCFMicroscope reached = null;
                WaitFor(() => (reached = Container.Resolve<IDiscovery<IDevice>>().GetAvailableItems().OfType<IActualDevice>()
                    .Select(d => d.ActualDevice).OfType<SCFMicroscope>().FirstOrDefault(m => m.SerialNumber == "512346")) != null);
                // Checked only when the microscope was reached at all.
                bool inDrawer = reached != null && WaitFor(() => Enumerable.Range(0, DeviceList.ChildCount)
                    .Any(i => ((IActualDevice)((DevicesListViewRow)DeviceList.GetChildAt(i)).DataItem)?.ActualDevice == reached));
                foreach (var plug in plugs)
                    plug.Dispose();
                WaitFor(() => DeviceList.ChildCount == rows);
                return reached == null ? "not reached" : string.Format("{0} {1} {2}, {3}", reached.DisplayName, reached.SerialNumber,
                    reached.ConnectionType.HasFlag(EVTARA.FIT.Communication.ConnectionType.TCP) ? "TCP" : "not TCP", inDrawer ? "in the drawer" : "not in the drawer");
            }

            // The devices unplugged and gone from the app's list (none of their threads runs when the domain ends), then quit.
            public void Quit()
            {
                foreach (var plug in _plugs)
                    plug.Dispose();
                // Every device must be gone from the list before "quit", so none of the plugs'
                // threads outlives the domain.
                WaitFor(() => DeviceList.ChildCount == 0);
                _touches.Add("quit");
                // At most a minute. CompleteAdding then lets a still-waiting ReadLine return null.
                _main.Join(TimeSpan.FromMinutes(1));
                _touches.CompleteAdding();
            }

            // Opens Settings from the drawer and, once its list shows (its first page picked), the page of that row.
            private void OpenSettingsPage(int row)
            {
                _touches.Add("tap toolbar");
                _touches.Add("tap fcmSettingsBtn");
                // Position 0 checked means the settings list is shown; a row touch queued earlier
                // could be lost.
                WaitFor(() => (Find(Resource.Id.masterList) as ListView)?.CheckedItemPosition == 0);
                _touches.Add("item masterList " + row);
            }

            private Android.Views.View Find(int id)
            {
                return _host.Activities.LastOrDefault()?.FindViewById(id);
            }

            private bool Showing<TActivity>()
            {
                return _host.Activities.LastOrDefault() is TActivity;
            }

            private IUnityContainer Container
            {
                get { return EVTARA.FIT.FiberChek.Mobile.Application.Current.Container; }
            }

            private string ArchiveFolder
            {
                get { return Container.Resolve<IReporting>().Folder; }
            }

            private ListView ArchiveList
            {
                get { return _host.Activities.Last().FindViewById<ListView>(Resource.Id.ListView); }
            }

            private string ShownTab
            {
                // TabType values start one above the tab index: tab 0 is TabType value 1.
                get { return ((TabType)(_host.Activities.Last().FindViewById<FCMTabBar>(Resource.Id.tabBar).SelectedTabIndex + 1)).ToString(); }
            }

            private Android.Widget.ListView DeviceList
            {
                get { return _host.Activities.Last().FindViewById<Android.Widget.ListView>(Resource.Id.listView); }
            }

            // The handset as the app lists it, null until it is listed.
            private IDevice ListedHandset
            {
                get { return Container.Resolve<IDiscovery<IDevice>>().GetAvailableItems().FirstOrDefault(d => ((IActualDevice)d).ActualDevice is IOrcaDevice); }
            }

            // The row of the drawer's device list that shows the device, -1 for none.
            private int Row(object device)
            {
                var list = DeviceList;
                // A string matches a row by DisplayName, and any other object matches only the
                // same DataItem. DefaultIfEmpty(-1) gives -1 when no row matches.
                return Enumerable.Range(0, list.ChildCount).Where(i => (((DevicesListViewRow)list.GetChildAt(i)).DataItem as IDevice)?.DisplayName == device as string
                    || ((DevicesListViewRow)list.GetChildAt(i)).DataItem == device)
                    .DefaultIfEmpty(-1).First();
            }

            // A screen read from this thread may be half built: not ready yet.
            private static bool WaitFor(Func<bool> ready)
            {
                // A check that throws counts as not ready. The check runs every 100 ms for up to a
                // minute, about 600 tries, then false.
                var watch = Stopwatch.StartNew();
                while (watch.Elapsed < TimeSpan.FromMinutes(1))
                {
                    try
                    {
                        if (ready())
                            return true;
                    }
                    catch (Exception)
                    {
                    }
                    Thread.Sleep(100);
                }
                return false;
            }
        }

        // The typed touches, one line each as the tests give them.
        class Touches : TextReader
        {
            private readonly BlockingCollection<string> _lines;

            public Touches(BlockingCollection<string> lines)
            {
                _lines = lines;
            }

            public override string ReadLine()
            {
                string line;
                // Blocks until a touch is queued. After CompleteAdding with nothing left it gives
                // null, which ends the host's input.
                return _lines.TryTake(out line, Timeout.Infinite) ? line : null;
            }
        }
    }
}
