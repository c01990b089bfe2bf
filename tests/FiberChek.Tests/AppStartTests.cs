using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using Android.Content;
using Android.Hardware.Usb;
using EVTARA.FIT.Communication.Discovery;
using EVTARA.FIT.FiberChek.Application;
using EVTARA.FIT.FiberChek.Application.ORCA;
using EVTARA.FIT.FiberChek.Application.Workflow;
using EVTARA.FIT.FiberChek.Mobile;
using EVTARA.FIT.FiberChek.NEW.Settings;
using EVTARA.FIT.Stubs.Devices;
using Unity;
using Unity.Resolution;
using Xunit;

namespace FiberChek.Tests
{
    public class AppStartTests
    {
        // The start as the host does it: splash, EULA, its accept button, then the main screen with the services registered.
        // It runs in an application domain of its own, as in its own process: other tests set the app's folders, and the app
        // keeps its environment (FCProEnvironment) in the process's variables, which are put back afterwards. Mono starts
        // the app in one such domain a process: the tests of this class share that start.
        [Fact]
        public void StartReachesDevicesActivityThroughTheEula()
        {
            Assert.Equal("DevicesActivity", Started.Value[0]);
        }

        // A Sidewinder handset plugged in by UsbPlug is found by the app's own discoveries: the device list shows it with
        // its microscope, its setup's information page reads the handset, and with its video licence set by the simulator's
        // own call its microscope's live view pans to the next fiber and focuses.
        [Fact]
        public void PluggedHandsetIsListedWithItsMicroscopeAndSetUp()
        {
            Assert.Equal("Sidewinder Microscope, C1524SW0315 7A0315 87%, fiber 1, focused", Started.Value[1]);
        }

        static readonly Lazy<string[]> Started = new Lazy<string[]>(() =>
        {
            var folder = Path.GetDirectoryName(new Uri(typeof(AppStartTests).Assembly.CodeBase).LocalPath);
            var domain = AppDomain.CreateDomain("FiberChekMobile", null, new AppDomainSetup { ApplicationBase = folder });
            var start = (Start)domain.CreateInstanceAndUnwrap(typeof(Start).Assembly.FullName, typeof(Start).FullName);
            var variables = Environment.GetEnvironmentVariables();
            try
            {
                Environment.SetEnvironmentVariable("XDG_DATA_HOME", Path.Combine(Path.GetTempPath(), "fcm-start-" + Guid.NewGuid().ToString("N")));
                return start.Run();
            }
            finally
            {
                AppDomain.Unload(domain);
                foreach (string name in Environment.GetEnvironmentVariables().Keys)
                    Environment.SetEnvironmentVariable(name, (string)variables[name]);
            }
        });

        class Start : MarshalByRefObject
        {
            // Starts the app on this thread with the handset plugged in; says what it reached and which services its container
            // resolves, and how it shows the handset, which it unplugs (while the app runs, so that the app lets it go).
            public string[] Run()
            {
                var app = typeof(UIApp).Assembly;
                var host = new AndroidHost.Host(app, Path.Combine(Path.GetDirectoryName(new Uri(app.CodeBase).LocalPath), "Resources"));
                bool reached = false;
                string shown = null;
                host.Start();
                var handset = new HandsetSimulator();
                handset.SetLicenceActivated(HandsetSimulator.USBVideoLicence, true);
                var plug = new UsbPlug((UsbManager)Android.App.Application.Context.GetSystemService(Context.UsbService), handset, "/dev/bus/usb/001/004", 5518, 8196, true, 16384);
                var touches = new Touches(
                    (Func<bool>)(() => host.Activities.LastOrDefault() is EulaActivity), "tap acceptBtn",
                    (Func<bool>)(() => (reached = host.Activities.LastOrDefault() is DevicesActivity) && (shown = Shown(handset)) != null), "screen",
                    (Func<bool>)(() => { plug.Dispose(); return Until(() => Listed() == null); }), "quit");
                host.Run(touches);

                var application = EVTARA.FIT.FiberChek.Mobile.Application.Current;
                if (!reached || !application.IsStartupFinished)
                    return new[] { "not started", shown };
                // Each throws when its service is not registered.
                var container = application.Container;
                container.Resolve<IMPCSelector>();
                container.Resolve<IDeviceManager2>();
                container.Resolve<ITabManager>();
                container.Resolve<IFCMobileUISettings>();
                return new[] { "DevicesActivity", shown };
            }

            static string Shown(HandsetSimulator handset)
            {
                IDevice listed = null;
                if (!Until(() => (listed = Listed()) != null && listed.DeviceApps.Count > 0))
                    return "not listed";
                var container = EVTARA.FIT.FiberChek.Mobile.Application.Current.Container;
                var info = container.Resolve<DeviceInfoSetup>(new DependencyOverride<object>(container.Resolve<IOrcaDeviceManager>().AvailableDevices.Single()));
                info.Load();
                var controls = container.Resolve<ILiveMicroscopeControls>();
                var focus = container.Resolve<IFocusMetricsSource>();
                // The microscope screen's workflow made active, as the screen does when the app comes to the front. Live
                // frames come with the handset's focus quality (0 to 1): far from focus at first, then focused.
                container.Resolve<IInspectionWorkflowManager>().SelectedWorkflow.IsActive = true;
                bool live = Until(() => info.IsLoaded && focus.CurrentFocusQuality > 0) && focus.CurrentFocusQuality < 0.25;
                controls.AutoPanX.ExecuteNow(1);
                controls.RunAutoFocus.ExecuteNow();
                bool focused = Until(() => focus.CurrentFocusQuality > 0.75);
                return string.Format("{0} {1}, {2} {3} {4}%, fiber {5}, {6}", listed.DisplayName, string.Join(" ", listed.DeviceApps.Select(a => a.AppType)),
                    info.SerialNumber, info.DeviceID, info.BatteryLevelPercent, handset.FiberUnderView, live && focused ? "focused" : "not focused");
            }

            static IDevice Listed()
            {
                var application = EVTARA.FIT.FiberChek.Mobile.Application.Current;
                return application.IsStartupFinished
                    ? application.Container.Resolve<IDiscovery<IDevice>>().GetAvailableItems().FirstOrDefault(d => d.DisplayName == "Sidewinder")
                    : null;
            }

            static bool Until(Func<bool> done)
            {
                var watch = Stopwatch.StartNew();
                while (!done() && watch.Elapsed < TimeSpan.FromSeconds(20))
                    Thread.Sleep(100);
                return done();
            }
        }

        // Typed touches: each line is given once its screen is showing (or, after a minute, "quit").
        class Touches : TextReader
        {
            private readonly object[] _steps;
            private int _next;

            public Touches(params object[] steps)
            {
                _steps = steps;
            }

            public override string ReadLine()
            {
                if (_next >= _steps.Length)
                    return null;
                var ready = (Func<bool>)_steps[_next];
                var line = (string)_steps[_next + 1];
                _next += 2;
                var watch = Stopwatch.StartNew();
                while (!ready())
                {
                    if (watch.Elapsed > TimeSpan.FromMinutes(1))
                        return "quit";
                    Thread.Sleep(100);
                }
                return line;
            }
        }
    }
}
