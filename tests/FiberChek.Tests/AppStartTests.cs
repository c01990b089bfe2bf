using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using Android.App;
using Android.Views;
using Android.Widget;
using EVTARA.FIT.FiberChek.Application;
using EVTARA.FIT.FiberChek.Mobile;
using EVTARA.FIT.FiberChek.Mobile.ArchiveView;
using EVTARA.FIT.FiberChek.NEW.Settings;
using EVTARA.FIT.SmartClassFiber;
using Unity;
using Xunit;

namespace FiberChek.Tests
{
    public class AppStartTests
    {
        // The start as the host does it: splash, EULA, its accept button, then the main screen with the services registered
        // and the troubleshooting preferences of an earlier run (device message logging, send delay) applied.
        [Fact]
        public void StartReachesDevicesActivityThroughTheEula()
        {
            Assert.Equal("DevicesActivity", Session.Value[0]);
        }

        // The archive as the drawer opens it on three files: two rows ticked, Delete asked and answered Yes, leave one row
        // and one file.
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
            // Starts the app on this thread on three files in the downloads' archive folder (which the app takes as its
            // archive folder), opens the archive and deletes two; says what it reached and which services its container
            // resolves, then what is left in the archive's list and on the disk.
            public string[] Run()
            {
                var dir = Path.Combine(Android.OS.Environment.GetExternalStoragePublicDirectory(Android.OS.Environment.DirectoryDownloads).AbsolutePath, "EVTARA", "FiberChekMOBILE", "Archives");
                Directory.CreateDirectory(dir);
                foreach (var name in new[] { "fiber1.html", "fiber1.png", "fiber2.html" })
                    File.WriteAllText(Path.Combine(dir, name), name);
                var app = typeof(UIApp).Assembly;
                var host = new AndroidHost.Host(app, Path.Combine(Path.GetDirectoryName(new Uri(app.CodeBase).LocalPath), "Resources"));
                bool reached = false;
                ListView list = null;
                string title = null;
                Func<bool> next = () => true;
                Func<int, View> find = id => host.Activities.LastOrDefault()?.FindViewById(id);
                var touches = new Touches(
                    (Func<bool>)(() => host.Activities.LastOrDefault() is EulaActivity), "tap acceptBtn",
                    (Func<bool>)(() => reached = host.Activities.LastOrDefault() is DevicesActivity), "tap toolbar",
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
                var preferences = new Android.Content.ContextWrapper().GetSharedPreferences("FCMSettings", Android.Content.FileCreationMode.Private);
                preferences.Edit().PutBoolean("SCFBinaryMsgStream.IsTraceLoggingEnabled_Global", false).PutInt("TCPDeviceStream.SendSleepMS", 25).Commit();
                host.Start();
                host.Run(touches);

                var archive = list == null ? "no archive" : list.Count + " row, " + Directory.GetFiles(dir).Length + " file";
                var application = EVTARA.FIT.FiberChek.Mobile.Application.Current;
                if (!reached || !application.IsStartupFinished)
                    return new[] { "not started", archive, title };
                if (SCFBinaryMsgStream.IsTraceLoggingEnabled_Global || TCPDeviceStream.SendSleepMS != 25)
                    return new[] { "troubleshooting preferences not applied", archive, title };
                // Each throws when its service is not registered.
                var container = application.Container;
                container.Resolve<IMPCSelector>();
                container.Resolve<IDeviceManager2>();
                container.Resolve<ITabManager>();
                container.Resolve<IFCMobileUISettings>();
                return new[] { "DevicesActivity", archive, title };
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
