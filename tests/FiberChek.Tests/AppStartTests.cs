using System;
using System.Collections;
using System.Collections.Concurrent;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using EVTARA.FIT.FiberChek.Application;
using EVTARA.FIT.FiberChek.Mobile;
using EVTARA.FIT.FiberChek.Mobile.UI;
using EVTARA.FIT.FiberChek.NEW.Settings;
using EVTARA.FIT.Stubs.Devices;
using Unity;
using Xunit;

namespace FiberChek.Tests
{
    public class AppStartTests : IClassFixture<AppStartTests.Phone>
    {
        private readonly App _app;

        public AppStartTests(Phone phone)
        {
            _app = phone.App;
        }

        // The start as the host does it: splash, EULA, its accept button, then the main screen with the services registered.
        [Fact]
        public void StartReachesDevicesActivityThroughTheEula()
        {
            Assert.Equal("DevicesActivity", _app.Started);
        }

        // Job 1: with the P5000i (licensed) and the MP-60 plugged in, the device picked in the drawer shows its tab and title.
        [Fact]
        public void PickingADeviceShowsItsTab()
        {
            Assert.Equal("OPM MP-60", _app.Pick("MP-60", "OPM"));
            Assert.Equal("Microscope FiberChekMOBILE", _app.Pick("FBP-P5000i", "Microscope"));
        }

        // Jobs 20 and 23: a device row's settings button opens that device's setup.
        [Fact]
        public void SettingsButtonOpensTheDeviceSetup()
        {
            Assert.Equal("MicDeviceSetupActivity", _app.OpenSetup("FBP-P5000i"));
        }

        // The app, started once for these tests in an application domain of its own, as in its own process: other tests set
        // the app's folders, and the app keeps its environment (FCProEnvironment) in the process's variables, which are put
        // back afterwards. (Mono runs the app's container in one such domain per process, not in a second one.)
        public class Phone : IDisposable
        {
            private readonly IDictionary _variables = Environment.GetEnvironmentVariables();
            private readonly AppDomain _domain;

            public Phone()
            {
                Environment.SetEnvironmentVariable("XDG_DATA_HOME", Path.Combine(Path.GetTempPath(), "fcm-start-" + Guid.NewGuid().ToString("N")));
                var folder = Path.GetDirectoryName(new Uri(typeof(AppStartTests).Assembly.CodeBase).LocalPath);
                _domain = AppDomain.CreateDomain("FiberChekMobile", null, new AppDomainSetup { ApplicationBase = folder });
                App = (App)_domain.CreateInstanceAndUnwrap(typeof(App).Assembly.FullName, typeof(App).FullName);
                App.Start();
            }

            public App App { get; private set; }

            public void Dispose()
            {
                App.Quit();
                AppDomain.Unload(_domain);
                foreach (string name in Environment.GetEnvironmentVariables().Keys)
                    Environment.SetEnvironmentVariable(name, (string)_variables[name]);
            }
        }

        // The app on the host, its touches typed from here; each step waits for its screen (at most a minute).
        public class App : MarshalByRefObject
        {
            private readonly BlockingCollection<string> _touches = new BlockingCollection<string>();
            private AndroidHost.Host _host;
            private UsbPlug[] _plugs;
            private Thread _main;

            public string Started { get; private set; }

            // Starts the app on a thread of its own (the app names its main thread) with the devices plugged in, the
            // P5000i licensed by the simulator's own call; accepts the EULA and waits for the microscope to be picked by
            // its selector (the only one). Says what it reached; each Resolve throws when its service is not registered.
            public void Start()
            {
                var hostStarted = new ManualResetEventSlim();
                _main = new Thread(() =>
                {
                    var app = typeof(UIApp).Assembly;
                    _host = new AndroidHost.Host(app, Path.Combine(Path.GetDirectoryName(new Uri(app.CodeBase).LocalPath), "Resources"));
                    _host.Start();
                    var microscope = new P5000iSimulator();
                    microscope.SetLicenceActivated(P5000iSimulator.FCMobileLicence, true);
                    _plugs = AndroidHost.Devices.PlugIn(microscope);
                    hostStarted.Set();
                    _host.Run(new Touches(_touches));
                });
                _main.Start();
                hostStarted.Wait();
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
                Started = "DevicesActivity";
                WaitFor(() => Row("MP-60") >= 0 && Row("FBP-P5000i") >= 0 && DeviceList.GetChildAt(Row("FBP-P5000i")).Activated);
            }

            // Picks the device in the drawer's list; says the tab and the title then shown.
            public string Pick(string device, string tab)
            {
                _touches.Add("tap toolbar");
                _touches.Add("item listView " + Row(device));
                WaitFor(() => ShownTab == tab);
                return ShownTab + " " + ((DevicesActivity)_host.Activities.Last()).SupportActionBar.Title;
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

            // The devices unplugged and gone from the app's list (none of their threads runs when the domain ends), then quit.
            public void Quit()
            {
                foreach (var plug in _plugs)
                    plug.Dispose();
                WaitFor(() => DeviceList.ChildCount == 0);
                _touches.Add("quit");
                _main.Join(TimeSpan.FromMinutes(1));
                _touches.CompleteAdding();
            }

            private bool Showing<TActivity>()
            {
                return _host.Activities.LastOrDefault() is TActivity;
            }

            private string ShownTab
            {
                get { return ((TabType)(_host.Activities.Last().FindViewById<FCMTabBar>(Resource.Id.tabBar).SelectedTabIndex + 1)).ToString(); }
            }

            private Android.Widget.ListView DeviceList
            {
                get { return _host.Activities.Last().FindViewById<Android.Widget.ListView>(Resource.Id.listView); }
            }

            // The row of the drawer's device list that shows the device, -1 for none.
            private int Row(string device)
            {
                var list = DeviceList;
                return Enumerable.Range(0, list.ChildCount).Where(i => (((DevicesListViewRow)list.GetChildAt(i)).DataItem as IDevice)?.DisplayName == device)
                    .DefaultIfEmpty(-1).First();
            }

            // A screen read from this thread may be half built: not ready yet.
            private static bool WaitFor(Func<bool> ready)
            {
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
                return _lines.TryTake(out line, Timeout.Infinite) ? line : null;
            }
        }
    }
}
