using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using Android.App;
using Android.Content;
using Android.Hardware.Usb;
using Android.Views;
using Android.Widget;
using EVTARA.FIT.FiberChek.Application;
using EVTARA.FIT.FiberChek.Application.Workflow;
using EVTARA.FIT.FiberChek.Microscopes;
using EVTARA.FIT.FiberChek.Mobile;
using EVTARA.FIT.FiberChek.Mobile.ArchiveView;
using EVTARA.FIT.FiberChek.NEW.Settings;
using EVTARA.FIT.FiberChek.Profiles;
using EVTARA.FIT.SmartClassFiber;
using EVTARA.FIT.Stubs.Devices;
using Unity;
using Xunit;

namespace FiberChek.Tests
{
    public class AppStartTests
    {
        // The start as the host does it: splash, EULA, its accept button, then the main screen with the services registered
        // and the troubleshooting preferences of an earlier run (device message logging, send delay) applied. Being a fresh
        // install, it goes on with a licensed P5000i: the store starts from the default profile, and the microscope view's
        // Test and Save archive the report in the archive folder, shown by ReportViewerActivity.
        [Fact]
        public void StartReachesDevicesActivityThroughTheEulaAndAFreshInstallArchivesItsTest()
        {
            Assert.Equal("DevicesActivity; Default read-only active; EVTARA/FiberChekMOBILE/Archives/P5000i_FBP-P5000i/fiber1.html",
                Session.Value[0]);
        }

        // The archive as the drawer opens it on that report and two more files: two rows ticked, Delete asked and answered
        // Yes, leave one row and one file.
        [Fact]
        public void ArchiveDeletesTheSelectedFiles()
        {
            Assert.Equal("1 row, 1 file", Session.Value[1]);
        }

        // Settings > Language: Deutsch picked and confirmed turns the screens German (the drawer's title).
        [Fact]
        public void DeutschTranslatesTheScreens()
        {
            Assert.Equal("Geräte", Session.Value[2]);
        }

        // One run of the app for the tests above (Mono fails to start it again in a second domain of the same process). It
        // runs in an application domain of its own, as in its own process: other tests set the app's folders, and the app
        // keeps its environment (FCProEnvironment) in the process's variables, which are put back afterwards.
        static readonly Lazy<string[]> Session = new Lazy<string[]>(() =>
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
            // Starts the app on this thread on a fresh data folder with a licensed P5000i plugged in: tests and saves a report,
            // opens the archive on it and two more files and deletes two, then picks Deutsch. Says what it reached, which
            // services its container resolves, the profile store and the reports saved; what is left in the archive's list
            // and on the disk; the drawer's title.
            public string[] Run()
            {
                var app = typeof(UIApp).Assembly;
                var host = new AndroidHost.Host(app, Path.Combine(Path.GetDirectoryName(new Uri(app.CodeBase).LocalPath), "Resources"));
                bool reached = false;
                ListView list = null;
                string title = null, saved = null, dir = null;
                Func<bool> next = () => true;
                Func<int, View> find = id => host.Activities.LastOrDefault()?.FindViewById(id);
                Func<IUnityContainer> container = () => EVTARA.FIT.FiberChek.Mobile.Application.Current.Container;
                Func<IQuickTestWorkflow> workflow = () => (IQuickTestWorkflow)container().Resolve<IInspectionWorkflowManager>().SelectedWorkflow;
                var downloads = Android.OS.Environment.GetExternalStoragePublicDirectory(Android.OS.Environment.DirectoryDownloads).AbsolutePath;
                // The reports saved so far; then two more files beside them for the archive.
                Func<bool> archived = () =>
                {
                    dir = container().Resolve<IReporting>().Folder;
                    saved = string.Join(", ", Directory.GetFiles(dir, "*.html", SearchOption.AllDirectories).Select(r => r.Substring(downloads.Length + 1)));
                    foreach (var name in new[] { "fiber2.html", "fiber2.png" })
                        File.WriteAllText(Path.Combine(dir, name), name);
                    return true;
                };
                var touches = new Touches(
                    (Func<bool>)(() => host.Activities.LastOrDefault() is EulaActivity), "tap acceptBtn",
                    (Func<bool>)(() => reached = host.Activities.LastOrDefault() is DevicesActivity), "tap tabBar_micBtn",
                    (Func<bool>)(() => workflow().TestFiber.CanExecute), "tap Live_testBtn",
                    (Func<bool>)(() => workflow().IsInspected), "tap Inspected_saveBtn",
                    (Func<bool>)(() => ActivityThread.ShowingDialogs.Any()), "type FileNameField fiber1",
                    next, "tap android:Button1",
                    (Func<bool>)(() => host.Activities.LastOrDefault() is ReportViewerActivity && archived()), "back",
                    (Func<bool>)(() => host.Activities.LastOrDefault() is DevicesActivity), "tap toolbar",
                    next, "item menuItemsList 0",
                    (Func<bool>)(() => host.Activities.LastOrDefault() is ArchiveActivity
                        && (list = host.Activities.Last().FindViewById<ListView>(Resource.Id.ListView)).Count == 3), "item ListView 0",
                    next, "item ListView 1",
                    next, "menu ArchiveMenu_DeleteSelected",
                    (Func<bool>)(() => ActivityThread.ShowingDialogs.Count > 0), "tap android:Button1",
                    (Func<bool>)(() => list.Count < 3), "back",
                    (Func<bool>)(() => host.Activities.LastOrDefault() is DevicesActivity), "tap toolbar",
                    next, "tap fcmSettingsBtn",
                    (Func<bool>)(() => (find(Resource.Id.masterList) as ListView)?.CheckedItemPosition == 0), "item masterList 0",
                    (Func<bool>)(() => find(Resource.Id.UseSystemSettingsChkBx) != null), "tap UseSystemSettingsChkBx",
                    (Func<bool>)(() => find(Resource.Id.LanguageListView)?.Enabled == true), "item LanguageListView 0",
                    (Func<bool>)(() => ActivityThread.ShowingDialogs.Count > 0), "tap android:Button1",
                    (Func<bool>)(() => (title = (find(Resource.Id.textView) as TextView)?.Text) == "Geräte"), "quit");
                var preferences = new ContextWrapper().GetSharedPreferences("FCMSettings", FileCreationMode.Private);
                preferences.Edit().PutBoolean("SCFBinaryMsgStream.IsTraceLoggingEnabled_Global", false).PutInt("TCPDeviceStream.SendSleepMS", 25).Commit();
                host.Start();
                var mic = new P5000iSimulator();
                foreach (var licence in new[] { P5000iSimulator.FCMobileLicence, P5000iSimulator.PassFailLicence, P5000iSimulator.USBVideoLicence })
                    mic.SetLicenceActivated(licence, true);
                new UsbPlug((UsbManager)Android.App.Application.Context.GetSystemService(Context.UsbService), mic, "/dev/bus/usb/001/002", 1003, 24857, true, 16384);
                host.Run(touches);

                var archive = list == null ? "no archive" : list.Count + " row, " + Directory.GetFiles(dir, "fiber*", SearchOption.AllDirectories).Length + " file";
                var application = EVTARA.FIT.FiberChek.Mobile.Application.Current;
                if (!reached || !application.IsStartupFinished)
                    return new[] { "not started", archive, title };
                if (SCFBinaryMsgStream.IsTraceLoggingEnabled_Global || TCPDeviceStream.SendSleepMS != 25)
                    return new[] { "troubleshooting preferences not applied", archive, title };
                // Each throws when its service is not registered.
                container().Resolve<IMPCSelector>();
                container().Resolve<IDeviceManager2>();
                container().Resolve<ITabManager>();
                container().Resolve<IFCMobileUISettings>();
                var profile = container().Resolve<IProfileStore>().GetProfiles().Single();
                return new[] { "DevicesActivity; " + profile.Name + (profile.IsReadOnly ? " read-only" : "")
                    + (profile.Metadata.IsActive[MicroscopeType.P5000i] ? " active; " : "; ") + saved, archive, title };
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
