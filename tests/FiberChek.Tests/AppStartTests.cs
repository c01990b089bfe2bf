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
using EVTARA.FIT.FiberChek.NEW.Settings;
using EVTARA.FIT.SmartClassFiber;
using Unity;
using Xunit;

namespace FiberChek.Tests
{
    public class AppStartTests
    {
        // The start as the host does it: splash, EULA, its accept button, then the main screen with the services registered
        // and the troubleshooting preferences of an earlier run (device message logging, send delay) applied. Then Settings >
        // Language: Deutsch picked and confirmed turns the screens German (the drawer's title). One start per test run: a
        // second application domain starting the app crashes Mono (in Unity's resolver).
        // It runs in an application domain of its own, as in its own process: other tests set the app's folders, and the app
        // keeps its environment (FCProEnvironment) in the process's variables, which are put back afterwards.
        [Fact]
        public void StartReachesDevicesActivityThroughTheEula()
        {
            var folder = Path.GetDirectoryName(new Uri(typeof(AppStartTests).Assembly.CodeBase).LocalPath);
            var domain = AppDomain.CreateDomain("FiberChekMobile", null, new AppDomainSetup { ApplicationBase = folder });
            var start = (Start)domain.CreateInstanceAndUnwrap(typeof(Start).Assembly.FullName, typeof(Start).FullName);
            var variables = Environment.GetEnvironmentVariables();
            try
            {
                Environment.SetEnvironmentVariable("XDG_DATA_HOME", Path.Combine(Path.GetTempPath(), "fcm-start-" + Guid.NewGuid().ToString("N")));
                Assert.Equal("DevicesActivity", start.Run());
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
                string title = null;
                Func<int, View> find = id => host.Activities.LastOrDefault()?.FindViewById(id);
                var touches = new Touches(
                    (Func<bool>)(() => host.Activities.LastOrDefault() is EulaActivity), "tap acceptBtn",
                    (Func<bool>)(() => reached = host.Activities.LastOrDefault() is DevicesActivity), "tap toolbar",
                    (Func<bool>)(() => true), "tap fcmSettingsBtn",
                    (Func<bool>)(() => (find(Resource.Id.masterList) as ListView)?.CheckedItemPosition == 0), "item masterList 0",
                    (Func<bool>)(() => find(Resource.Id.UseSystemSettingsChkBx) != null), "tap UseSystemSettingsChkBx",
                    (Func<bool>)(() => find(Resource.Id.LanguageListView)?.Enabled == true), "item LanguageListView 0",
                    (Func<bool>)(() => ActivityThread.ShowingDialogs.Count > 0), "tap android:Button1",
                    (Func<bool>)(() => (title = (find(Resource.Id.textView) as TextView)?.Text) == "Geräte"), "quit");
                var preferences = new Android.Content.ContextWrapper().GetSharedPreferences("FCMSettings", Android.Content.FileCreationMode.Private);
                preferences.Edit().PutBoolean("SCFBinaryMsgStream.IsTraceLoggingEnabled_Global", false).PutInt("TCPDeviceStream.SendSleepMS", 25).Commit();
                host.Start();
                host.Run(touches);

                var application = EVTARA.FIT.FiberChek.Mobile.Application.Current;
                if (!reached || !application.IsStartupFinished)
                    return "not started";
                if (SCFBinaryMsgStream.IsTraceLoggingEnabled_Global || TCPDeviceStream.SendSleepMS != 25)
                    return "troubleshooting preferences not applied";
                if (title != "Geräte")
                    return "Deutsch not applied: the drawer's title is " + title;
                // Each throws when its service is not registered.
                var container = application.Container;
                container.Resolve<IMPCSelector>();
                container.Resolve<IDeviceManager2>();
                container.Resolve<ITabManager>();
                container.Resolve<IFCMobileUISettings>();
                return "DevicesActivity";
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
