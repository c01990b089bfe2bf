/*
 * Collects application telemetry (sessions, events, page and app views, timings, lifecycle and
 * error reports) as ActivityInfo items carrying Analytics Measurement Protocol parameters, and
 * hands them to an HttpRequestManager for sending. Startup must run first. It stores the config,
 * reloads unsent items left on disk, and creates the manager; when a ConfigUrl is set it also
 * starts a background thread that picks the destination, and items are held in a pre-config queue
 * behind a lock until that thread finishes. Each tracking call checks that the monitor is started
 * and enabled, adds the shared parameters and enqueues the item. Static helpers encode a key/value
 * map into one escaped label string and decode it again.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Globalization;
using System.Threading;
using System.Linq;
using System.Text.RegularExpressions;
using EVTARA.FIT.Logging;
using EVTARA.FIT.SST;
using EVTARA.FIT.DotNetCommons.Collections;

namespace EVTARA.FIT.Analytics
{
    /// <summary>
    /// A utility class for sending activity to Google Analytics.
    /// </summary>
    /// <remarks>
    /// 
    /// NOTE: When using this class the application must ensure Shutdown() is 
    /// called before shutting down in case there are pending network activities.
    /// 
    /// For details of the Analytics Measurement Protocol (which the HTTP activity uses) see
    /// https://developers.google.com/analytics/devguides/collection/protocol/v1/parameters
    /// 
    /// </remarks>
    public partial class ActivityMonitor
    {
        private static readonly ILogger Logger = LoggingService.GetLogger(typeof(ActivityMonitor));

        /// <summary>
        /// A globally shared singleton instance of this object.
        /// </summary>
        public static readonly ActivityMonitor Instance = new ActivityMonitor();

        /// <summary>
        /// The field already starts true, so this assignment goes through the setter without
        /// changing anything and logs nothing.
        /// </summary>
        public ActivityMonitor()
        {
            this.IsEnabled = true;
        }

        /// <summary>
        /// Created in Startup and set back to null in Shutdown; QueueCount reports 0 while it is
        /// null.
        /// </summary>
        private HttpRequestManager _httpMgr;
        private AnalyticsConfig _config;
        /// <summary>
        /// Set only at the end of Startup and cleared in Shutdown; CheckState drops every tracking
        /// call while it is false.
        /// </summary>
        private bool _started;
        /// <summary>
        /// While false, Enqueue diverts items into _preConfigQueue instead of the manager;
        /// BackgroundConfigure sets it true once it has drained that queue.
        /// </summary>
        private bool _configured;
        /// <summary>
        /// Only created when the config has a ConfigUrl, because that is the only case in which
        /// _configured starts out false.
        /// </summary>
        private Queue<ActivityInfo> _preConfigQueue;
        private bool _isEnabled = true;
        /// <summary>
        /// Guards _configured and the handoff between the two queues, so that Enqueue cannot add an
        /// item after BackgroundConfigure has drained the pre-config queue.
        /// </summary>
        private object _lock = new object();

        public bool IsEnabled
        {
            get
            {
                return _isEnabled;
            }
            set
            {
                // Logs only on a real change, so setting the same value again produces no log
                // entry.
                if (_isEnabled != value)
                {
                    _isEnabled = value;
                    Logger.Debug("ActivityMonitor " + (_isEnabled ? "enabled" : "disabled"));
                }
            }
        }

        /// <summary>
        /// Throws ArgumentNullException for a null config and InvalidOperationException if the
        /// monitor is already started; calling it again after Shutdown is allowed.
        /// </summary>
        public void Startup(AnalyticsConfig config)
        {
            Logger.Debug("ActivityMonitor Startup");
            if (config == null)
                throw new ArgumentNullException("config");
            if (_started)
                throw new InvalidOperationException("Already started!");

            _config = config;

            // Must come after _config is assigned, because GetBacklog reads the storage paths and
            // the queue limit from it.
            var backlog = this.GetBacklog();

            if (_config.ConfigUrl == null)
            {
                _configured = true;
            }
            else
            {
                _preConfigQueue = new Queue<ActivityInfo>();
                // The config URL is passed as the work item state, and BackgroundConfigure casts
                // it back to Uri.
                ThreadPool.QueueUserWorkItem(this.BackgroundConfigure, _config.ConfigUrl);
            }

            // The manager is built after the background work has been queued, and it takes its
            // retry, connectivity-check, queue-limit, user-agent and storage settings from the
            // config.
            _httpMgr = new HttpRequestManager();
            _httpMgr.FailedSendRetryInterval = _config.FailedSendRetryInterval;
            _httpMgr.FailedSendRetryMaxCount = _config.FailedSendRetryMaxCount;
            _httpMgr.CheckInternetInterval = _config.CheckInternetInterval;
            _httpMgr.QueueLengthLimit = _config.QueueLengthLimit;
            _httpMgr.UserAgent = _config.UserAgent;
            _httpMgr.StorageFolder = _config.StorageFolder;

            // Backlog items are passed with writeToFile false. If configuration is still pending
            // they land in the pre-config queue, and BackgroundConfigure later enqueues those with
            // true.
            foreach (var item in backlog)
            {
                this.Enqueue(item, false);
            }

            // Set last, so any tracking call made while Startup is still running is rejected by
            // CheckState.
            _started = true;
        }

        /// <summary>
        /// Builds the list of items to resend from two places: the single backlog file, whose lines
        /// are read and then deleted, and one .txt file per item in StorageFolder.
        /// </summary>
        private IEnumerable<ActivityInfo> GetBacklog()
        {
            IList<ActivityInfo> result = new List<ActivityInfo>();

            // Legacy: begin support for old backlog storage file
            if (File.Exists(_config.BacklogStorageFile))
            {
                var oldItems = new List<ActivityInfo>();
                // Defaults to an empty array, so if the read fails the loop below parses nothing.
                string[] strArr = new string[0];
                try
                {
                    strArr = File.ReadAllLines(_config.BacklogStorageFile);
                }
                catch (Exception ex)
                {
                    Logger.Error(string.Format(
                        "Failed to read backlog file \"{0}\"", _config.BacklogStorageFile), ex);
                }

                foreach (var str in strArr)
                {
                    try
                    {
                        // Each line is parsed on its own; a line that fails is logged and skipped
                        // without stopping the others.
                        oldItems.Add(ActivityInfo.FromPersistentString(str));
                    }
                    catch (Exception ex)
                    {
                        Logger.Warn("{0} error parsing ActivityInfo from line \"{1}\"", ex.GetType().Name, str);
                    }
                }
                result.AddRange(oldItems);

                // Now delete the file
                try
                {
                    // The file is deleted even if some of its lines failed to parse, and those
                    // lines are lost.
                    File.Delete(_config.BacklogStorageFile);
                }
                catch (Exception ex)
                {
                    Logger.Error(string.Format(
                        "Failed to delete backlog file \"{0}\"", _config.BacklogStorageFile), ex);
                }
            } // Legacy: end support for old backlog storage file

            // http requests leftover
            if (Directory.Exists(_config.StorageFolder))
            {
                var items = new List<ActivityInfo>();
                // Reads only the top-level .txt files in the folder.
                var files = Directory.GetFiles(_config.StorageFolder, "*.txt");
                foreach (var f in files)
                {
                    string itemStr = null;
                    ActivityInfo item = null;
                    try
                    {
                        itemStr = File.ReadAllText(f);
                    }
                    catch (Exception ex)
                    {
                        Logger.Warn(string.Format(
                            "Failed to read ActivityInfo file \"{0}\"", f), ex);
                    }
                    if (itemStr != null)
                    {
                        try
                        {
                            item = ActivityInfo.FromPersistentString(itemStr);
                        }
                        catch (Exception ex)
                        {
                            Logger.Warn("{0} error parsing ActivityInfo from line \"{1}\"", ex.GetType().Name, itemStr);
                        }
                    }
                    // Items older than 7 days are discarded and their files deleted. For example,
                    // an item stamped 8 days ago is removed, while one stamped 6.9 days ago is
                    // kept.
                    if (item != null)
                    {
                        // If this item is more than 7 days old discard rather than attempting to send
                        if ((DateTime.UtcNow - item.Timestamp).TotalDays <= 7.0)
                            items.Add(item);
                        else
                        {
                            try
                            {
                                File.Delete(f);
                            }
                            catch (Exception ex)
                            {
                                Logger.Warn(string.Format(
                                    "Failed to delete ActivityInfo file \"{0}\"", f), ex);
                            }
                        }
                    }
                }

                // Sort by time
                items = items.OrderBy(i => i.Timestamp).ToList();

                // Keep up to QueueLengthLimit of the latest items
                if (items.Count > _config.QueueLengthLimit)
                {
                    // Only take the latest QueueLengthLimit entries
                    var data = new ActivityInfo[_config.QueueLengthLimit];
                    // Keeps the newest QueueLengthLimit items from the list, which is sorted
                    // oldest first. For example, with 12 items and a limit of 10, indices 2 to 11
                    // are copied.
                    items.CopyTo(items.Count - data.Length, data, 0, data.Length);

                    result.AddRange(data);
                }
                else
                {
                    result.AddRange(items);
                }
            }

            // Items from the backlog file come first, in file order, followed by the folder items
            // sorted by timestamp. Only the folder items are trimmed to the limit.
            return result;
        }

        /// <summary>
        /// Does nothing if the monitor was never started. The timeout is passed through to the
        /// manager, and the state is then reset so that Startup can run again.
        /// </summary>
        public void Shutdown(int waitTimeout)
        {
            if (!_started)
                return;

            Logger.Debug("ActivityMonitor Shutdown");
            _httpMgr.Shutdown(waitTimeout);
            _started = false;
            _httpMgr = null;
            _config = null;
        }

        // how many activity items are currently in the queue
        public int QueueCount
        {
            get
            {
                // Counts only the manager's queue; items still held in _preConfigQueue are not
                // included.
                if (_httpMgr != null && _httpMgr.ThreadProcQueue != null) return _httpMgr.ThreadProcQueue.Count;
                else return 0;
            }
        }

        /// <summary>
        /// Record the start of a new session.
        /// </summary>
        /// <remarks>
        /// The server assumes there is always an existing session active.  If you don't call
        /// <seealso cref="StartSession"/> the server will recycle existing sessions.
        /// 
        /// Explicitly starting a new session is only useful in very limited cases, for example
        /// if you are trying to measure start-to-first-event duration.
        /// </remarks>
        public void StartSession()
        {
            Logger.Debug("ActivityMonitor StartSession");
            // Adds sc=start to the shared parameters and nothing more.
            if (!CheckState()) return;
            var info = NewActivityInfo();
            info.SetParam("sc", "start");
            Enqueue(info);
        }

        /// <summary>
        /// Record the end of an existing session.
        /// </summary>
        /// <remarks>
        /// The server assumes there is always an existing session active, and normally only listens for
        /// <seealso cref="StartSession"/>).  But if you really want to you can call <seealso cref="EndSession"/>.
        /// </remarks>
        public void EndSession()
        {
            Logger.Debug("ActivityMonitor EndSession");
            if (!CheckState()) return;
            var info = NewActivityInfo();
            info.SetParam("sc", "end");
            Enqueue(info);
        }

        public void TrackEvent(string category, string action, IDictionary<string, string> labelProps, bool isNonInteractive = false)
        {
            // Converts the map with GetKVPLabelString and passes it on as the label.
            this.TrackEvent(category, action, GetKVPLabelString(labelProps), isNonInteractive);
        }

        public void TrackEvent(string category, string action, string label, bool isNonInteractive = false)
        {
            // Sets t=event. Category, action and label are added only when they are not blank, and
            // ni=1 is added only for non-interactive events.
            Logger.Debug("ActivityMonitor TrackEvent: {0}, {1}, {2}", category, action, label);
            if (!CheckState()) return;
            var info = NewActivityInfo();
            info.SetParam("t", "event");
            if (!string.IsNullOrWhiteSpace(category))
                info.SetParam("ec", category);
            if (!string.IsNullOrWhiteSpace(action))
                info.SetParam("ea", action);
            if (!string.IsNullOrWhiteSpace(label))
                info.SetParam("el", label);
            if (isNonInteractive)
                info.SetParam("ni", "1");
            Enqueue(info);
        }

        public void TrackAppInstall(bool isReinstall = false)
        {
            // Builds the label from a local timestamp (in invariant culture), the OS, the machine
            // description, the hardware with RAM to one decimal place, the application version,
            // and ri of 1 or 0 for a reinstall.
            var dict = new Dictionary<string, string>();
            dict.Add("tss", DateTime.Now.ToString(CultureInfo.InvariantCulture));
            dict.Add("os", ComputerInfo.OS);
            dict.Add("ci", ComputerInfo.Mfg + " " + ComputerInfo.Model + " " + ComputerInfo.EnclosureType);
            dict.Add("hw", ComputerInfo.Processor + " " + ComputerInfo.TotalRAMGB.ToString("f1") + " GB RAM");
            dict.Add("av", _config.ApplicationVersion);
            dict.Add("ri", isReinstall ? "1" : "0");
            this.TrackEvent("ApplicationLifecycle", "Install", ActivityMonitor.GetKVPLabelString(dict));
        }

        public void TrackAppUninstall()
        {
            // Uses the same fields as the install event, without the reinstall flag.
            var dict = new Dictionary<string, string>();
            dict.Add("tss", DateTime.Now.ToString(CultureInfo.InvariantCulture));
            dict.Add("os", ComputerInfo.OS);
            dict.Add("ci", ComputerInfo.Mfg + " " + ComputerInfo.Model + " " + ComputerInfo.EnclosureType);
            dict.Add("hw", ComputerInfo.Processor + " " + ComputerInfo.TotalRAMGB.ToString("f1") + " GB RAM");
            dict.Add("av", _config.ApplicationVersion);
            this.TrackEvent("ApplicationLifecycle", "Uninstall", ActivityMonitor.GetKVPLabelString(dict));
        }

        public void TrackAppUpdate(Version newVersion)
        {
            var dict = new Dictionary<string, string>();
            dict.Add("tss", DateTime.Now.ToString(CultureInfo.InvariantCulture));
            dict.Add("os", ComputerInfo.OS);
            dict.Add("ci", ComputerInfo.Mfg + " " + ComputerInfo.Model + " " + ComputerInfo.EnclosureType);
            dict.Add("hw", ComputerInfo.Processor + " " + ComputerInfo.TotalRAMGB.ToString("f1") + " GB RAM");
            dict.Add("av", _config.ApplicationVersion);
            // Formats the new version with all four components, such as 2.1.0.5.
            dict.Add("av2", newVersion.ToString(4));
            this.TrackEvent("ApplicationLifecycle", "Update", ActivityMonitor.GetKVPLabelString(dict));
        }

        public void TrackException(string message, Exception ex)
        {
            var dict = new Dictionary<string, string>();
            if (!string.IsNullOrWhiteSpace(message))
                dict.Add("msg", message);
            // Version.ToString(4) needs all four components set, but here the exception's full
            // text, stack trace included, is what goes into the label.
            var exStr = ex.ToString();
            dict.Add("ex", exStr);
            this.TrackEvent("Error", "Unhandled Exception", ActivityMonitor.GetKVPLabelString(dict));
        }

        public void TrackCrash(string message, Exception e)
        {
            var dict = new Dictionary<string, string>();
            // Unlike TrackException, msg is always present, as an empty string when message is
            // null, and a null exception is recorded as the text "null".
            dict.Add("msg", message ?? "");
            var exStr = "null";
            if (e != null)
                exStr = e.ToString();
            dict.Add("ex", exStr);
            this.TrackEvent("Error", "Crash", ActivityMonitor.GetKVPLabelString(dict));

            // Stops the monitor after queuing the crash event, so tracking calls made after this
            // are dropped until Startup is called again.
            this.Shutdown(1000);
        }

        public void TrackAppStartup()
        {
            // The empty label is left out by TrackEvent's blank check.
            this.TrackEvent("ApplicationLifecycle", "Startup", "");
        }

        public void TrackPageView(string pageName)
        {
            Logger.Debug("ActivityMonitor TrackPageView: {0}", pageName);
            if (!CheckState()) return;
            var info = NewActivityInfo();
            // Sets t=appview with the page name as cd; a blank name is not filtered out here.
            info.SetParam("t", "appview");
            info.SetParam("cd", pageName);
            Enqueue(info);
        }

        public void TrackTiming(string category, string variable, int timeMS)
        {
            Logger.Debug("ActivityMonitor TrackTiming: {0}, {1}, {2}", category, variable, timeMS);
            if (!CheckState()) return;
            var info = this.NewActivityInfo();
            info.SetParam("t", "timing");
            if (!string.IsNullOrWhiteSpace(category))
                info.SetParam("utc", category);
            if (!string.IsNullOrWhiteSpace(variable))
                info.SetParam("utv", variable);
            // The time is written with invariant culture, so 1500 becomes "1500".
            info.SetParam("utt", timeMS.ToString(CultureInfo.InvariantCulture));
            Enqueue(info);
        }

        private bool CheckState()
        {
            var isEnabled = this.IsEnabled;
            return _started && isEnabled;
        }

        /// <summary>
        /// The Endpoint is copied from the config when the item is created. Items created before
        /// background configuration finishes have it overwritten when the pre-config queue is
        /// drained.
        /// </summary>
        private ActivityInfo NewActivityInfo()
        {
            var info = new ActivityInfo();
            AddSharedParams(info, _config);
            return info;
        }

        private static void AddSharedParams(ActivityInfo info, AnalyticsConfig config)
        {
            info.Endpoint = config.Destination;
            info.IsInternalMachine = config.IsInternalMachine;
            // Every item gets v=1, the tracking id, the client id in GUID "D" format (hyphenated)
            // and aip=1.
            info.SetParam("v", "1");
            info.SetParam("tid", config.TrackingID);
            info.SetParam("cid", config.ClientID.ToString("D"));
            info.SetParam("aip", "1");
            if (!string.IsNullOrWhiteSpace(config.ApplicationName))
                info.SetParam("an", config.ApplicationName);
            if (!string.IsNullOrWhiteSpace(config.ApplicationVersion))
                info.SetParam("av", config.ApplicationVersion);
            if (!string.IsNullOrWhiteSpace(config.UserLanguage))
                info.SetParam("ul", config.UserLanguage);
            // Added when either dimension is positive, so a width of 1920 with an unknown height
            // gives "1920x0".
            if (config.ScreenWidth > 0 || config.ScreenHeight > 0)
                info.SetParam("sr", string.Format(CultureInfo.InvariantCulture, "{0}x{1}", config.ScreenWidth, config.ScreenHeight));
        }

        private void Enqueue(ActivityInfo info, bool writeToFile = true)
        {
            // Reading _configured and adding to a queue happen under one lock, which keeps them
            // atomic with BackgroundConfigure's drain.
            lock (_lock)
            {
                if (!_configured)
                {
                    _preConfigQueue.Enqueue(info);
                    return;
                }

                _httpMgr.Enqueue(info, writeToFile);
            }
        }

        // Runs in background thread
        private void BackgroundConfigure(object arg)
        {
            // Only make one attempt to communicate with config server.
            // If it failed we'll stay with (default) Google Analytics.
            // Note that config server should always be HTTP and not HTTPS,
            // so as to not choke proxy servers...

            // Check the network connection first
            var testEndpoints = new List<Uri>();
            testEndpoints.Add(new Uri("http://www.microsoft.com"));
            testEndpoints.Add(new Uri("http://www.baidu.com"));
            testEndpoints.Add(new Uri("http://www.google.com"));

            // Tries the three hosts with a timeout of 3000. If none of them answers, sending is
            // turned off on the manager and the destination stays as configured, but the pending
            // items are still handed over below.
            if (!HttpRequestManager.CheckInternetConnection(testEndpoints, 3000))
            {
                _httpMgr.IsSendEnabled = false;
            }
            else
            {
                var configUrl = (Uri)arg;
                // A null result leaves the existing Destination in place.
                var destination = GetEndpoint(configUrl);
                if (destination != null)
                {
                    _config.Destination = destination;
                }
            }

            lock (_lock)
            {
                // Drains the queue and then sets _configured inside the same lock. An Enqueue
                // waiting on the lock therefore goes straight to the manager after the earlier
                // items, and nothing is left behind in the pre-config queue.
                while (_preConfigQueue.Count > 0)
                {
                    var info = _preConfigQueue.Dequeue();
                    // Re-targets each held item, because it was built with the destination that
                    // was current before configuration finished.
                    info.Endpoint = _config.Destination;
                    _httpMgr.Enqueue(info, true);
                }
                _configured = true;
            }
        }

        /// <summary>
        /// Convert a map of key/value pairs to the format that we expect in the Event Label.
        /// </summary>
        public static string GetKVPLabelString(IDictionary<string, string> map)
        {
            // Joins each key and value with '_' after escaping, then joins the pairs with '~'. For
            // a map of os=Win_10 and ri=1, the pairs are os_Win\_10 and ri_1, and the outer escape
            // doubles the backslash, giving os_Win\\_10~ri_1.
            var list = new List<string>();
            foreach (var kvp in map)
                list.Add(SmartJoin(new string[] { kvp.Key, kvp.Value }, '_'));
            return SmartJoin(list.ToArray(), '~');
        }

        /// <summary>
        /// Convert a string conforming to our expected Event Label format back into a map of key/value pairs.
        /// </summary>
        public static IDictionary<string, string> ParseKVPLabelString(string label)
        {
            var dict = new Dictionary<string, string>();
            foreach (var item in SmartSplit(label, '~'))
            {
                var kv = SmartSplit(item, '_');
                // Keeps only parts that split into exactly two pieces, so an empty label gives an
                // empty map. A repeated key keeps its last value.
                if (kv.Length == 2)
                    dict[kv[0]] = kv[1];
            }
            return dict;
        }

        internal static string Escape(string input, char charToEscape)
        {
            // Backslashes are doubled before the delimiter is escaped. Doing it the other way
            // round would double the backslashes just added. For example, a\b_c with '_' becomes
            // a\\b\_c, and null is treated as an empty string.
            input = Regex.Replace(input ?? "", @"\\", @"\\");
            input = Regex.Replace(input, charToEscape.ToString(), "\\" + charToEscape.ToString());
            return input;
        }

        internal static string Unescape(string input, char charToEscape)
        {
            // Reverses Escape in the opposite order: an escaped delimiter is restored first, then
            // double backslashes are collapsed. For example, a\\b\_c becomes a\b_c.
            input = Regex.Replace(input, @"\\" + charToEscape, charToEscape.ToString());
            input = Regex.Replace(input, @"\\\\", @"\");
            return input;
        }

        internal static string SmartJoin(string[] array, char delim)
        {
            var escaped = new string[array.Length];
            for (var x = 0; x < array.Length; x++)
            {
                // Null elements are joined as empty strings.
                escaped[x] = Escape(array[x] ?? "", delim);
            }
            return String.Join(delim.ToString(), escaped);
        }

        internal static string[] SmartSplit(string joined, char delim)
        {
            // Splits at a delimiter that has no backslash before it; the first alternative also
            // accepts a delimiter that follows an even run of backslashes. For example, a\_b_c
            // split on '_' gives a\_b and c, which unescape to a_b and c.
            var escapedSplit = Regex.Split(joined, @"(?<=((?<!\\)(\\\\)+(?!\\)))" + delim + "|(?<!\\\\)" + delim);
            var result = new string[escapedSplit.Length];
            for (var x = 0; x < escapedSplit.Length; x++)
            {
                result[x] = Unescape(escapedSplit[x], delim);
            }
            return result;
        }

    }
}
