using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using Android.App;
using Android.Content;
using Android.Hardware.Usb;
using EVTARA.FIT.FiberChek.Application;
using EVTARA.FIT.FiberChek.Application.Workflow;
using EVTARA.FIT.FiberChek.Microscopes;
using EVTARA.FIT.FiberChek.Mobile;
using EVTARA.FIT.FiberChek.NEW.Settings;
using EVTARA.FIT.FiberChek.Profiles;
using EVTARA.FIT.Stubs.Devices;
using Unity;
using Xunit;

namespace FiberChek.Tests
{
    public class AppStartTests
    {
        // The start as the host does it: splash, EULA, its accept button, then the main screen with the services registered.
        // Being a fresh install, it goes on with a licensed P5000i: the store starts from the default profile, and the
        // microscope view's Test and Save archive the report in the archive folder, shown by ReportViewerActivity.
        // It runs in an application domain of its own, as in its own process: other tests set the app's folders, and the app
        // keeps its environment (FCProEnvironment) in the process's variables, which are put back afterwards. (Mono fails
        // to start the app in a second domain once one is unloaded: one start per test run.)
        [Fact]
        public void StartReachesDevicesActivityThroughTheEulaAndAFreshInstallArchivesItsTest()
        {
            var folder = Path.GetDirectoryName(new Uri(typeof(AppStartTests).Assembly.CodeBase).LocalPath);
            var domain = AppDomain.CreateDomain("FiberChekMobile", null, new AppDomainSetup { ApplicationBase = folder });
            var start = (Start)domain.CreateInstanceAndUnwrap(typeof(Start).Assembly.FullName, typeof(Start).FullName);
            var variables = Environment.GetEnvironmentVariables();
            try
            {
                Environment.SetEnvironmentVariable("XDG_DATA_HOME", Path.Combine(Path.GetTempPath(), "fcm-start-" + Guid.NewGuid().ToString("N")));
                Assert.Equal("DevicesActivity; Default read-only active; EVTARA/FiberChekMOBILE/Archives/P5000i_FBP-P5000i/fiber1.html",
                    start.Run());
            }
            finally
            {
                AppDomain.Unload(domain);
                foreach (string name in Environment.GetEnvironmentVariables().Keys)
                    Environment.SetEnvironmentVariable(name, (string)variables[name]);
            }
        }

        class Start : MarshalByRefObject
        {
            // Starts the app on this thread and says what it reached and which services its container resolves.
            public string Run()
            {
                var app = typeof(UIApp).Assembly;
                var host = new AndroidHost.Host(app, Path.Combine(Path.GetDirectoryName(new Uri(app.CodeBase).LocalPath), "Resources"));
                bool reached = false;
                Func<IQuickTestWorkflow> workflow = () => (IQuickTestWorkflow)EVTARA.FIT.FiberChek.Mobile.Application.Current.Container
                    .Resolve<IInspectionWorkflowManager>().SelectedWorkflow;
                var touches = new Touches(
                    (Func<bool>)(() => host.Activities.LastOrDefault() is EulaActivity), "tap acceptBtn",
                    (Func<bool>)(() => reached = host.Activities.LastOrDefault() is DevicesActivity), "tap tabBar_micBtn",
                    (Func<bool>)(() => workflow().TestFiber.CanExecute), "tap Live_testBtn",
                    (Func<bool>)(() => workflow().IsInspected), "tap Inspected_saveBtn",
                    (Func<bool>)(() => ActivityThread.ShowingDialogs.Any()), "type FileNameField fiber1",
                    (Func<bool>)(() => true), "tap android:Button1",
                    (Func<bool>)(() => host.Activities.LastOrDefault() is ReportViewerActivity), "quit");
                host.Start();
                var mic = new P5000iSimulator();
                foreach (var licence in new[] { P5000iSimulator.FCMobileLicence, P5000iSimulator.PassFailLicence, P5000iSimulator.USBVideoLicence })
                    mic.SetLicenceActivated(licence, true);
                new UsbPlug((UsbManager)Android.App.Application.Context.GetSystemService(Context.UsbService), mic, "/dev/bus/usb/001/002", 1003, 24857, true, 16384);
                host.Run(touches);

                var application = EVTARA.FIT.FiberChek.Mobile.Application.Current;
                if (!reached || !application.IsStartupFinished)
                    return "not started";
                // Each throws when its service is not registered.
                var container = application.Container;
                container.Resolve<IMPCSelector>();
                container.Resolve<IDeviceManager2>();
                container.Resolve<ITabManager>();
                container.Resolve<IFCMobileUISettings>();
                var profile = container.Resolve<IProfileStore>().GetProfiles().Single();
                var downloads = Android.OS.Environment.GetExternalStoragePublicDirectory(Android.OS.Environment.DirectoryDownloads).AbsolutePath;
                var reports = Directory.GetFiles(container.Resolve<IReporting>().Folder, "*.html", SearchOption.AllDirectories);
                return "DevicesActivity; " + profile.Name + (profile.IsReadOnly ? " read-only" : "")
                    + (profile.Metadata.IsActive[MicroscopeType.P5000i] ? " active; " : "; ")
                    + string.Join(", ", reports.Select(r => r.Substring(downloads.Length + 1)));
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
