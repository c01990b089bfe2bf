/*
 * Sends queued activity hits to their endpoints as HTTP POSTs on a background queue, keeping each
 * hit in a file on disk until the server accepts it. Enqueue writes the hit's file, starts the
 * queue the first time and hands the hit to MessageProc on the queue's worker. MessageProc builds
 * the request with CreateRequestMessage and retries failures. When retries run out it pauses the
 * queue and starts a repeating timer. timer_Tick resumes the queue once a connectivity check
 * succeeds, and Shutdown stops the timer and terminates the queue.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Threading;
using EVTARA.FIT.Logging;
using Timer = System.Timers.Timer;
using EVTARA.FIT.DotNetCommons.Threading;

namespace EVTARA.FIT.Analytics
{
    public partial class HttpRequestManager
    {
        private static ILogger Logger = LoggingService.GetLogger(typeof(HttpRequestManager));
        private static readonly ProductInfoHeaderValue _ClientUserAgent;
        private static readonly ProductInfoHeaderValue _SystemUserAgent;
        private static readonly Random _Random;

        static HttpRequestManager()
        {
            string productName, productVersion;
            GetClientUserAgentInfo(out productName, out productVersion);
            _ClientUserAgent = new ProductInfoHeaderValue(productName, productVersion);
            string systemUserAgent = GetSystemUserAgentString();
            // GetSystemUserAgentString returns an empty string, so this stays null and requests
            // carry only the client product token.
            _SystemUserAgent = string.IsNullOrWhiteSpace(systemUserAgent) ? null : new ProductInfoHeaderValue("(" + systemUserAgent + ")");
            _Random = new Random();
        }

        private int _failedRetryMaxCount = 10;
        private int _failedRetryIntervalMS = 5000;
        private int _checkInternetIntervalMS = 5000;
        private DateTime _lastSendTime = DateTime.MinValue;
        private bool _isSendEnabled = true;

        private ThreadProcQueue<ActivityInfo> _queue;
        private Timer _checkInternetTimer;

        //============================ Constructor & Public Methods ============================
        public HttpRequestManager()
        {
            // MessageProc runs for each dequeued hit, and its bool result is handed back to the
            // queue.
            _queue = new ThreadProcQueue<ActivityInfo>(MessageProc);
            // Exceptions the queue reports are marked handled and logged, so one bad hit is only
            // recorded in the log.
            _queue.ExceptionThrown += (o, e) =>
            {
                e.Handled = true;
                Logger.Error("ThreadProcQueue<ActivityInfo> threw an exception.", e.Exception);
            };
        }

        public ActivityInfo[] GetBacklog()
        {
            // Unprocessed items are returned only while the queue is not running, for example when
            // it is paused for lack of a connection. A running queue yields an empty array.
            if (_queue.State != PauseableThreadState.Running)
            {
                return _queue.GetUnprocessedItems();
            }
            else
            {
                return new ActivityInfo[0];
            }
        }

        //============================ Public Properties ============================

        public int FailedSendRetryMaxCount
        {
            get { return _failedRetryMaxCount; }
            set { _failedRetryMaxCount = value; }
        }

        public int FailedSendRetryInterval
        {
            get { return _failedRetryIntervalMS; }
            set { _failedRetryIntervalMS = value; }
        }

        public int CheckInternetInterval
        {
            get { return _checkInternetIntervalMS; }
            set { _checkInternetIntervalMS = value; }
        }

        public int QueueLengthLimit
        {
            get
            {
                return _queue.LengthLimit;
            }
            set
            {
                _queue.LengthLimit = value;
            }
        }

        public bool IsSendEnabled
        {
            get { return _isSendEnabled; }
            set { _isSendEnabled = value; }
        }

        /// <summary>
        /// UserAgent field override for Http request. Leave this field as null to use default UserAgent values.
        /// </summary>
        public string UserAgent { get; set; }

        /// <summary>
        /// Folder in which queued hits are stored. Leave this field as null to use the current folder.
        /// </summary>
        public string StorageFolder { get; set; }

        //============================ Enqueue & Shutdown ============================

        public void Enqueue(ActivityInfo info, bool writeToFile = true)
        {
            // The file is written only while the queue is below its length limit. Its name is the
            // 16-digit hex form of Timestamp.ToBinary(), which MessageProc rebuilds to delete the
            // file after a successful send. Pass false when no file should be written for the hit.
            if (writeToFile && _queue.Count < _queue.LengthLimit)
            {
                string value = info.ToPersistentString();
                string filename = info.Timestamp.ToBinary().ToString("X16") + ".txt";

                File.WriteAllText(Path.Combine(StorageFolder ?? "", filename), value);
            }

            // The worker starts lazily on the first enqueue while sending is enabled. With sending
            // disabled, hits are still queued but not processed until the queue is started.
            if (_isSendEnabled && _queue.State == PauseableThreadState.NotStarted)
            {
                _queue.Start();
            }

            _queue.Enqueue(info);
        }

        public bool Shutdown(int waitForEmptyTimeout)
        {
            if(_checkInternetTimer != null)
            {
                _checkInternetTimer.Stop();
            }

            bool isEmpty = true;

            // Only a running queue is waited on. A paused or unstarted queue is terminated at
            // once, and the method then returns true even if hits remain.
            if (_queue.State == PauseableThreadState.Running)
            {
                isEmpty = _queue.WaitForQueueEmpty(waitForEmptyTimeout);
            }
            _queue.Terminate();
            return isEmpty;
        }

        public ThreadProcQueue<ActivityInfo> ThreadProcQueue
        {
            get
            {
                return _queue;
            }
        }

        //============================ Private Methods ============================

        private bool MessageProc(ActivityInfo req)
        {
            using (var client = new HttpClient())
            {
                HttpResponseMessage response = null;
                int retryCount = 0;
                // Each pass makes one send attempt. With the defaults of 10 retries and 5000 ms, a
                // hit gets up to 11 attempts and about 50 seconds of sleeping before the queue is
                // paused.
                while (true)
                {
                    try
                    {
                        HttpRequestMessage request = CreateRequestMessage(req);
                        response = client.SendAsync(request).Result;
                    }
                    catch (Exception e)
                    {
                        Exception cause = e;
                        // Blocking on .Result wraps failures in AggregateException. Walking to the
                        // innermost exception logs the real cause, such as a socket or DNS error,
                        // instead of the wrapper.
                        if (e is AggregateException)
                        {
                            while (cause.InnerException != null) { cause = cause.InnerException; }
                        }
                        Logger.Trace("Error sending request. {0}: \"{1}\"", cause.GetType().FullName, cause.Message);
                    }

                    if (response != null)
                    {
                        if (response.IsSuccessStatusCode)
                        {
                            // Success deletes the hit's stored file. A failed delete is only
                            // logged, and the hit still counts as sent.
                            _lastSendTime = DateTime.Now;

                            string filename = req.Timestamp.ToBinary().ToString("X16") + ".txt";
                            string path = Path.Combine(StorageFolder ?? "", filename);

                            if (File.Exists(path))
                            {
                                try
                                {
                                    File.Delete(path);
                                }
                                catch (Exception e)
                                {
                                    Logger.Warn(string.Format("Failed to delete ActivityInfo file \"{0}\"", path), e);
                                }
                            }
                            return true;
                        }
                        else
                        {
                            Logger.Trace("Http request failed: {0} \"{1}\"", response.StatusCode, response.ReasonPhrase);
                            // A 400 response returns true so the hit is dropped instead of
                            // retried. Its stored file is not deleted here.
                            if (response.StatusCode == System.Net.HttpStatusCode.BadRequest) //400
                            {
                                Logger.Warn("\"400 Bad Request\" response from server. Discarding this hit.");
                                return true;
                            }
                        }
                    }

                    //判断重试次数
                    if (retryCount < _failedRetryMaxCount)
                    {
                        retryCount++;
                        Thread.Sleep(_failedRetryIntervalMS);
                    }
                    else
                    {
                        Logger.Debug("Retried and failed {0} times. Probably no internet connection. Pausing queue...", _failedRetryMaxCount);

                        // Returning false after pausing leaves the hit's file on disk. The timer
                        // created here is reused on later pauses and polls every
                        // CheckInternetInterval ms.
                        _queue.Pause();
                        if (_checkInternetTimer == null)
                        {
                            _checkInternetTimer = new Timer(_checkInternetIntervalMS);
                            _checkInternetTimer.Elapsed += new System.Timers.ElapsedEventHandler(timer_Tick);
                        }
                        _checkInternetTimer.Start();
                        return false;
                    }
                }
            }


        }

        /// <summary>
        /// Performs the same pause-and-poll steps as MessageProc, but only after a failed
        /// connectivity check.
        /// </summary>
        private bool CheckInternetBeforeSend()
        {
            if (!IsInternetConnected())
            {
                Logger.Debug("No internet connection. Pausing queue...");

                _queue.Pause();
                if (_checkInternetTimer == null)
                {
                    _checkInternetTimer = new Timer(_checkInternetIntervalMS);
                    _checkInternetTimer.Elapsed += new System.Timers.ElapsedEventHandler(timer_Tick);
                }
                _checkInternetTimer.Start();
                return false;
            }
            else
            {
                return true;
            }
        }

        /// <summary>
        /// System.Timers.Timer repeats by default, so this check runs on every interval until a
        /// check succeeds. Only then is the timer stopped and the queue resumed.
        /// </summary>
        private void timer_Tick(object sender, EventArgs e)
        {
            if (IsInternetConnected())
            {
                Logger.Debug("Internet connection restored. Resuming queue...");
                _checkInternetTimer.Stop();
                _queue.Resume();
            }
        }


        private HttpRequestMessage CreateRequestMessage(ActivityInfo info)
        {
            // Calculate qt parameter (queue time)
            IDictionary<string, string> requestParameter = info.Parameters;
            // Queue time is the number of milliseconds between the hit's Timestamp and now in UTC.
            // A hit stamped 2.5 s earlier sends qt=2500. It is recomputed on every retry, so it
            // grows with each attempt.
            string qt = ((long)(DateTime.Now.ToUniversalTime() - info.Timestamp).TotalMilliseconds).ToString(CultureInfo.InvariantCulture);
            KeyValuePair<string, string> qtParameter = new KeyValuePair<string, string>("qt", qt);
            string queryString = CreateQueryString(requestParameter.Concat(new[] { qtParameter }));

            var request = new HttpRequestMessage(HttpMethod.Post, info.Endpoint);
            // Parameters go in the POST body as a form-style query string, not in the URL.
            request.Content = new StringContent(queryString);

            // A non-blank UserAgent property is added as a raw header value and replaces both
            // default product tokens.
            if (!string.IsNullOrWhiteSpace(UserAgent))
            {
                request.Headers.Add("User-Agent", UserAgent);
            }
            else
            {
                request.Headers.UserAgent.Add(_ClientUserAgent);
                if (_SystemUserAgent != null)
                {
                    request.Headers.UserAgent.Add(_SystemUserAgent);
                }
            }

            // Carries the same hex timestamp that names the hit's stored file.
            request.Headers.Add("x-jdsufit-timestamp-binhex", info.Timestamp.ToBinary().ToString("X16", CultureInfo.InvariantCulture));

            if (info.IsInternalMachine)
            {
                request.Headers.Add("x-jdsufit-isinternalmachine", "true");
            }
            return request;
        }

        private static string CreateQueryString(IEnumerable<KeyValuePair<string, string>> parameters)
        {
            // Values that share a key are concatenated in order into one entry. For example, a=1,
            // a=2, b="x y" becomes "a=12&b=x%20y". Keys are not escaped, but values are escaped
            // with Uri.EscapeDataString.
            var itemGroups = parameters.GroupBy(p => p.Key).Select(p => new
            {
                Key = p.Key,
                Value = string.Join("", p.Select(r => r.Value))
            }).ToArray();

            return string.Join("&", itemGroups.Select(p => p.Key + "=" + Uri.EscapeDataString(p.Value)));
        }

        /// <summary>
        /// URLs are tried in list order, and the first one that responds ends the check with true.
        /// An empty list returns false.
        /// </summary>
        public static bool CheckInternetConnection(IList<Uri> checkUrls, int urlTimeout)
        {
            foreach (var url in checkUrls)
            {
                if (CheckUrlConnection(url, urlTimeout))
                {
                    return true;
                }
            }
            return false;
        }

        private static void GetClientUserAgentInfo(out string productName, out string productVersion)
        {
            productName = "FiberChekMOBILE_Android";
            productVersion = "1.0";
        }

        private static string GetSystemUserAgentString()
        {
            return "";
        }

        //检测网络是否连接可用
        private static bool IsInternetConnected()
        {
            // Checks three public sites with a 3000 ms timeout each, so a fully offline check can
            // take about 9 seconds.
            List<Uri> testUrls = new List<Uri>();
            testUrls.Add(new Uri("http://www.microsoft.com"));
            testUrls.Add(new Uri("http://www.baidu.com"));
            testUrls.Add(new Uri("http://www.google.com"));
            return CheckInternetConnection(testUrls, 3000);
        }
    }
}
