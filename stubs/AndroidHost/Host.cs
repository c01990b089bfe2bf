// Stand-in for the Android host: the program that does Android's part for the app (see Host).
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using Android.App;
using Android.Content;
using Android.Content.Res;
using Android.OS;
using Android.Runtime;
using Android.Views;
using Android.Widget;
using EVTARA.FIT.Stubs.Devices;

namespace AndroidHost
{
    /// <summary>
    /// Does what Android does for the app and no more: creates its [Application] and calls OnCreate, starts its
    /// MainLauncher activity and every activity an Intent starts (the one below paused and stopped, a NoHistory one
    /// finished, finished ones destroyed and the one below resumed), runs the main looper on the calling thread, lays the
    /// top window out on the display and prints the screen after each touch and each new activity or dialog. Intents for
    /// other apps are printed. Typed touches are read on another thread and run on the main looper: tap ID [N] (the view
    /// of that id in row N; a tappable view without an id by its type, e.g. tap ArrowButton 1 for the second), type ID
    /// TEXT, done ID (the keyboard's Done on a text field), item ID N, menu ID, back, screen, quit; and location LAT LNG
    /// gives the location providers that fix, as a mock location does on a device; endface FILE puts that end face (a PNG,
    /// by its path or its name beside the device stand-ins) under the plugged microscopes.
    /// </summary>
    public sealed class Host
    {
        private readonly Assembly _app;
        private readonly Screen _screen;
        private readonly List<Activity> _activities = new List<Activity>();
        private Handler _main;
        private bool _refreshPosted;
        private bool _printAsked;
        private Activity _shownActivity;
        private Dialog _shownDialog;

        public Host(Assembly app, string resourcesFolder)
        {
            _app = app;
            var resource = app.GetTypes().Single(t => t.Name == "Resource" && t.DeclaringType == null);
            Resources.Register(resource, resourcesFolder);
            _screen = new Screen(resource);
        }

        /// <summary>The app's activities, the top one last.</summary>
        public IList<Activity> Activities { get { return _activities.AsReadOnly(); } }

        private Activity Top { get { return _activities.LastOrDefault(); } }

        private static Dialog TopDialog { get { return ActivityThread.ShowingDialogs.LastOrDefault(); } }

        /// <summary>On the thread that is to be the main one: the main looper, the Application, the launcher activity's Intent.</summary>
        public void Start()
        {
            Looper.PrepareMainLooper();
            _main = new Handler(Looper.MainLooper);
            ActivityThread.Changed += ScheduleRefresh;
            var type = _app.GetTypes().Single(t => t.IsDefined(typeof(ApplicationAttribute), false));
            var application = (Application)Activator.CreateInstance(type, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic,
                null, new object[] { IntPtr.Zero, JniHandleOwnership.DoNotTransfer }, null);
            application.OnCreate();
            var launcher = _app.GetTypes().Single(t => ActivityAttributeOf(t) != null && ActivityAttributeOf(t).MainLauncher);
            application.StartActivity(new Intent(application, launcher));
        }

        /// <summary>Runs the main looper until quit; the input's lines are posted to it as touches.</summary>
        public void Run(TextReader input)
        {
            new Thread(() =>
            {
                string line;
                while ((line = input.ReadLine()) != null)
                {
                    var command = line;
                    _main.Post(() => Execute(command));
                }
                _main.Post(Quit);
            }) { IsBackground = true, Name = "Input" }.Start();
            Looper.Loop();
        }

        private static ActivityAttribute ActivityAttributeOf(Type type)
        {
            return (ActivityAttribute)Attribute.GetCustomAttribute(type, typeof(ActivityAttribute));
        }

        private void ScheduleRefresh()
        {
            if (_refreshPosted)
                return;
            _refreshPosted = true;
            _main.PostDelayed(Refresh, 50);
        }

        private void Refresh()
        {
            _refreshPosted = false;
            Intent intent;
            while (ActivityThread.StartedActivities.TryDequeue(out intent))
            {
                var type = intent.Component == null ? null : Type.GetType(intent.Component.ClassName);
                if (type == null)
                    Console.WriteLine("Intent leaves the app: " + intent);
                else
                    Launch(type, intent);
            }
            FinishActivities();
            if (Top == null)
            {
                Console.WriteLine("No activity is left: the app is closed.");
                Quit();
                return;
            }
            LayOut();
            if (_printAsked || Top != _shownActivity || TopDialog != _shownDialog)
                _screen.Print(Top, TopDialog);
            _printAsked = false;
            _shownActivity = Top;
            _shownDialog = TopDialog;
        }

        // As Android does before it draws a window: the views of the top activity and dialog are laid out on the display.
        private void LayOut()
        {
            var metrics = new Android.Util.DisplayMetrics();
            new Display().GetRealMetrics(metrics);
            foreach (var window in new[] { Top.Window, TopDialog == null ? null : TopDialog.Window }.Where(w => w != null))
                window.DecorView.Layout(0, 0, metrics.WidthPixels, metrics.HeightPixels);
        }

        private void Launch(Type type, Intent intent)
        {
            var below = Top;
            if (below != null)
                below.PerformPause();
            var activity = (Activity)Activator.CreateInstance(type);
            activity.Intent = intent;
            _activities.Add(activity);
            activity.PerformCreate(null);
            activity.PerformStart();
            activity.PerformResume();
            if (below == null)
                return;
            below.PerformStop();
            var attribute = ActivityAttributeOf(below.GetType());
            if (attribute != null && attribute.NoHistory && !below.IsFinishing)
                below.Finish();
        }

        private void FinishActivities()
        {
            var top = Top;
            var finishing = _activities.Where(a => a.IsFinishing).ToList();
            _activities.RemoveAll(a => a.IsFinishing);
            if (top != null && top.IsFinishing)
            {
                top.PerformPause();
                if (Top != null)
                {
                    Top.PerformStart();
                    Top.PerformResume();
                }
                top.PerformStop();
            }
            foreach (var activity in finishing)
                activity.PerformDestroy();
        }

        private void Quit()
        {
            foreach (var activity in _activities.Where(a => !a.IsFinishing))
                activity.Finish();
            FinishActivities();
            Looper.MainLooper.Quit();
        }

        private void Execute(string line)
        {
            var words = line.Trim().Split(new[] { ' ' }, 3, StringSplitOptions.RemoveEmptyEntries);
            if (words.Length == 0)
                return;
            Console.WriteLine("> " + line.Trim());
            if (Top == null && words[0] != "quit")
            {
                Console.WriteLine("No screen is showing yet.");
                return;
            }
            View view = null;
            int row = 0;
            if (words[0] == "tap" || words[0] == "type" || words[0] == "item" || words[0] == "done")
            {
                if (words[0] == "tap" && words.Length > 2 && !int.TryParse(words[2], out row))
                    row = -1;
                view = words.Length > 1 ? _screen.Find(TopDialog != null ? TopDialog.Window.DecorView : Top.Window.DecorView, words[1], words[0] == "tap" ? row : 0) : null;
                if (view == null || ((words[0] == "type" || words[0] == "done") && !(view is TextView))
                    || (words[0] == "item" && !(words.Length > 2 && int.TryParse(words[2], out row) && row >= 0 && row < Screen.RowCount(view))))
                {
                    Console.WriteLine("No such view or row on this screen.");
                    return;
                }
            }
            switch (words[0])
            {
                case "tap":
                    view.PerformClick();
                    break;
                case "type":
                    view.RequestFocus();
                    ((TextView)view).Text = words.Length > 2 ? words[2] : "";
                    break;
                case "done":
                    ((TextView)view).OnEditorAction(Android.Views.InputMethods.ImeAction.Done);
                    break;
                case "item":
                    ((AdapterView)view).PerformItemClick(((AdapterView)view).GetChildAt(row), row, Screen.AdapterOf(view).GetItemId(row));
                    break;
                case "menu":
                    if (TopDialog != null || Top.OptionsMenu == null || words.Length < 2 || Top.OptionsMenu.FindItem(_screen.IdOf(words[1])) == null)
                    {
                        Console.WriteLine("No such menu item on this screen.");
                        return;
                    }
                    Top.OptionsMenu.PerformIdentifierAction(_screen.IdOf(words[1]), 0);
                    break;
                case "back":
                    if (TopDialog != null)
                        TopDialog.OnBackPressed();
                    else
                        Top.OnBackPressed();
                    break;
                case "screen":
                    break;
                case "location":
                    double lat, lng;
                    if (words.Length != 3 || !double.TryParse(words[1], NumberStyles.Float, CultureInfo.InvariantCulture, out lat)
                        || !double.TryParse(words[2], NumberStyles.Float, CultureInfo.InvariantCulture, out lng))
                    {
                        Console.WriteLine("location LAT LNG: degrees, e.g. location 48.1374 11.5755");
                        return;
                    }
                    var locations = (Android.Locations.LocationManager)Top.GetSystemService(Context.LocationService);
                    foreach (var provider in locations.GetProviders(false))
                        locations.SetTestProviderLocation(provider, new Android.Locations.Location(provider)
                            { Latitude = lat, Longitude = lng, Accuracy = 10, Time = DateTimeOffset.UtcNow.ToUnixTimeMilliseconds() });
                    Console.WriteLine("Location set: " + lat.ToString(CultureInfo.InvariantCulture) + ", " + lng.ToString(CultureInfo.InvariantCulture));
                    return;
                case "endface":
                    var image = words.Length > 1 ? string.Join(" ", words.Skip(1)) : "";
                    if (!File.Exists(image))
                        image = Path.Combine(Path.GetDirectoryName(typeof(P5000iSimulator).Assembly.Location), image);
                    if (!File.Exists(image))
                    {
                        Console.WriteLine("endface FILE: a PNG end face, e.g. endface fiber_endface_core_defect.png");
                        return;
                    }
                    foreach (var microscope in Devices.Microscopes)
                        microscope.ShowEndface(image);
                    Console.WriteLine("End face under the microscopes: " + Path.GetFileName(image));
                    return;
                case "quit":
                    Quit();
                    return;
                default:
                    Console.WriteLine("Commands: tap ID [N] | type ID TEXT | done ID | item ID N | menu ID | back | screen | location LAT LNG | endface FILE | quit");
                    return;
            }
            _printAsked = true;
            ScheduleRefresh();
        }
    }
}
