/*
 * Backs the StrataSync setup page: editing the server type or base URL, logging in and out through
 * the StrataSync manager, and posting an account quote request. The base URL is edited without its
 * https scheme. Each edit is trimmed, validated into an error string exposed through
 * IDataErrorInfo, and cross-checked against the server type so the two stay in step. CommitChanges
 * writes the URL back with https added and reconfigures the StrataSync API. Login depends on that
 * commit having succeeded, so it refuses to run while the URL is invalid.
 */
namespace EVTARA.FIT.FiberChek.Application.Setup
{
    using System;
    using System.ComponentModel;
    using System.IO;
	using System.Net;

    using EVTARA.FIT.Applications;
    using EVTARA.FIT.Applications.Events;
    using EVTARA.FIT.Applications.Setup;
    using EVTARA.FIT.DotNetCommons;
    using EVTARA.FIT.DotNetCommons.Threading;
    using EVTARA.FIT.FiberChek;
    using EVTARA.FIT.FiberChek.Application.StrataSync;
    using EVTARA.FIT.FiberChek.NEW.Settings;
    using EVTARA.FIT.Logging;

    using Newtonsoft.Json;

    public class StrataSyncSetup2 : SetupGroup, IStrataSyncSetup2, IDataErrorInfo
    {
        //
        // Fields
        //

        private IStrataSync _ssSettings;

        /// <summary>
        /// Working values shown on the page; written to _ssSettings only in CommitChanges.
        /// </summary>
        private StrataSyncServerType _serverType;
        private string _baseUrl;
        /// <summary>
        /// Last URL written to settings; CommitChanges compares against it to skip work when
        /// nothing changed.
        /// </summary>
        private string _baseUrlInit;

        private IStrataSyncManager2 _strataSyncMgr;
        private IStrataSyncUser _loggedInUser;

        private INotificationService _noteSvc;
        private IMessageBoxService _msgBoxSvc;

        /// <summary>
        /// Validation message for the base URL; null means the current URL is valid.
        /// </summary>
        private String _error = null;

        //
        // Constructor and initialization
        //

        public StrataSyncSetup2(
            IStrataSync ssSettings,
            IStrataSyncManager2 strataSyncMgr,
            INotificationService noteSvc,
            IMessageBoxService msgBoxSvc,
            IEventScope eventSvc,
            ILoggerFactory loggerFactory)
            : base(
                "StrataSync",
                eventSvc,
                loggerFactory,
                MiscUtils.FullName(EventIDs.Window.SoftwareSetupPreviewClosed),
                MiscUtils.FullName(EventIDs.Window.SoftwareSetupClosed)
            )
        {
            _ssSettings = ssSettings;

            _baseUrl = RemoveHttps(_ssSettings.BaseUrl);
            _baseUrlInit = _baseUrl;

            _serverType = _ssSettings.ServerType;

            _strataSyncMgr = strataSyncMgr;

            _noteSvc = noteSvc;
            _msgBoxSvc = msgBoxSvc;

            // Leaves the logged-in user unfetched until Load is called.
            IsLoaded = false;
        }

        //
        // ILoadable overrides
        //

        public override void Load()
        {
            // Fetches the logged-in user once; repeated Load calls do nothing after IsLoaded is
            // set.
            if (!IsLoaded)
            {
                IsLoading = true;
                IStrataSyncUser user = null;
                PseudoWaitHandle.RunAndWait(() =>
                {
                    user = _strataSyncMgr.GetLoggedInUser();
                });
                // Assigned through the property so a change raises LoggedInUser notification.
                LoggedInUser = user;
                IsLoading = false;

                IsLoaded = true;
            }
        }

        //
        // Properties
        //

        public new string Error
        {
            get
            {
                return _error;
            }
            private set
            {
                if (_error != value)
                {
                    _error = value;
                    NotifyPropertyChanged("Error");
                }
            }
        }

        public StrataSyncServerType ServerType
        {
            get
            {
                return _serverType;
            }
            set
            {
                if (_serverType != value)
                {
                    _serverType = value;
                    // Selecting a known server rewrites the URL. That goes through the BaseUrl
                    // setter, whose derived type then equals the new _serverType, so ServerType is
                    // notified once. Choosing Custom keeps the current URL.
                    if (_serverType == StrataSyncServerType.Default)
                        BaseUrl = "sync-server.example";
                    else if (_serverType == StrataSyncServerType.Europe)
                        BaseUrl = "eu.sync-server.example";
                    NotifyPropertyChanged("ServerType");
                }
            }
        }

        public string BaseUrl
        {
            get
            {
                return _baseUrl;
            }
            set
            {
                if (_baseUrl != value)
                {
                    _baseUrl = value;

                    // A null URL falls back to the default host; any other value is trimmed. The
                    // equality check above runs on the untrimmed value.
                    if (_baseUrl == null)
                        _baseUrl = "sync-server.example";
                    else
                        _baseUrl = _baseUrl.Trim();

                    NotifyPropertyChanged("BaseUrl");

                    // Revalidates on every change, so Error always reflects the current URL.
                    ValidateBaseUrl();

                    StrataSyncServerType derivedServerType = DeriveServerType(_baseUrl);
                    if (derivedServerType != _serverType)
                    {
                        _serverType = derivedServerType;
                        NotifyPropertyChanged("ServerType");
                    }
                }
            }
        }

        public IStrataSyncManager2 StrataSyncMgr
        {
            get
            {
                return _strataSyncMgr;
            }
        }

        public IStrataSyncUser LoggedInUser
        {
            get
            {
                return _loggedInUser;
            }
            private set
            {
                if (_loggedInUser != value)
                {
                    _loggedInUser = value;
                    NotifyPropertyChanged("LoggedInUser");
                }
            }
        }

        //
        // Methods
        //

        public void RefreshLoggedInUser()
        {
            // Queries the manager again without the Load guard or IsLoading flag.
            LoggedInUser = _strataSyncMgr.GetLoggedInUser();
        }

        public void Login()
        {
            // Does nothing while the URL is invalid, because the commit below would skip writing
            // it.
            if (_error != null)
                return;

            // Writes the edited URL to settings and StrataSyncConfig before the login is
            // attempted.
            CommitChanges();

            IsLoading = true;
            LoginResult loginResult = _strataSyncMgr.PerformLogin();
            // A network error only produces a message; the token check below still runs.
            if (loginResult.NetworkError)
            {
                string msg = "LoginFailedNetworkError".Localize();
                _msgBoxSvc.Show(msg, "", MessageBoxResponse.None, MessageBoxType.Normal);
            }
            // The user is re-read only when the login returned a non-empty access token.
            if (!MiscUtils.IsNullOrEmpty(loginResult.AccessToken))
                LoggedInUser = _strataSyncMgr.GetLoggedInUser();
            IsLoading = false;
        }

        public void Logout()
        {
            // LoggedInUser is cleared only when the manager reports success; otherwise the current
            // user stays shown.
            if (_strataSyncMgr.Logout())
                LoggedInUser = null;
            else
                _msgBoxSvc.Show("Failed to log out!".Localize(), "", MessageBoxResponse.None, MessageBoxType.Normal);
        }

        public void SendAccountRequest(IQuoteRequestModel model)
        {
            // The model is sent as indented JSON in a plain-text body.
            string jsonModel = JsonConvert.SerializeObject(model, Formatting.Indented);

            bool requestResult = false;
            // The busy notification is posted before the request and dismissed below whatever the
            // outcome.
            BusyItem busyNote = _noteSvc.PostBusyItem("StrataSyncSetup.RequestQuote");
            try
            {
                var request = WebRequest.Create("http://quote-service.example/cmdline?cmd=request-ss-quote") as HttpWebRequest;
                request.Method = "POST";
                request.ContentType = "text/plain; charset=utf-8";
                request.KeepAlive = false;
                // Timeout is in milliseconds, so 10000 means 10 seconds.
                request.Timeout = 10000; // Set timeout to 10 seconds.

                using (var streamWriter = new StreamWriter(request.GetRequestStream()))
                {
                    streamWriter.Write(jsonModel);
                }

                var response = request.GetResponse() as HttpWebResponse;
                // Only a 200 response is read; any other status leaves requestResult false.
                if (response != null && response.StatusCode == HttpStatusCode.OK)
                {
                    using (var streamReader = new StreamReader(response.GetResponseStream()))
                    {
                        var result = streamReader.ReadToEnd();
                        Console.WriteLine(result);
                        // Success requires the response body to equal "success", ignoring case;
                        // any other text counts as failure.
                        requestResult = result.EqualsIgnoreCase("success");
                    }
                }
            }
            catch (Exception ex)
            {
                // Any exception is logged and treated as failure, which shows the connection error
                // message below.
                Logger.Error("Exception sending StrataSync quote request.", ex);
            }

            busyNote.Dismiss();
            if (requestResult)
                _msgBoxSvc.Show("Request successfully sent.".Localize());
            else
                _msgBoxSvc.Show("NoInternetConnectionError".Localize(), MessageBoxResponse.None, MessageBoxType.Error);
        }
		
        //
        // IDataErrorInfo
        //
        
		string IDataErrorInfo.this[string columnName]
        {
            get
            {
                // Only BaseUrl carries a validation error; every other column reports none.
                if (columnName == "BaseUrl")
                    return _error;
                return null;
            }
        }

        //
        // SetupGroup overrides
        //

        public override void CommitChanges()
        {
            // Nothing is written while the URL is invalid or unchanged since the last commit.
            if (_error == null && _baseUrl != _baseUrlInit)
            {
                _ssSettings.BaseUrl = AddHttps(_baseUrl);

                StrataSyncConfig.BaseUrl = _ssSettings.BaseUrl;
                StrataSyncAPI.Configure();   // Reset configuration on StrataSyncAPI to use the new base URL.
                // Updating the baseline makes a second commit with the same URL a no-op.
                _baseUrlInit = _baseUrl;

                // The server type is saved only inside this branch, so a server type change is
                // persisted only together with a URL change.
                _ssSettings.ServerType = _serverType;
            }
        }

        //
        // Internal helpers
        //

        private void ValidateBaseUrl()
        {
            try
            {
                // The Uri constructor throws UriFormatException for a malformed string; the result
                // itself is not kept.
                var uri = new Uri(AddHttps(_baseUrl));
                Error = null;
            }
            catch (System.UriFormatException)
            {
                Error = "\"" + _baseUrl + "\" is not a valid URL format.";
            }
        }

        /// <summary>
        /// Matches whole strings exactly and case-sensitively, so "sync-server.example/" or
        /// "Sync-Server.example" yield Custom.
        /// </summary>
        public static StrataSyncServerType DeriveServerType(string url)
        {
            switch (url)
            {
                case "http://sync-server.example":
                case "https://sync-server.example":
                case "sync-server.example":
                    return StrataSyncServerType.Default;

                case "http://eu.sync-server.example":
                case "https://eu.sync-server.example":
                case "eu.sync-server.example":
                    return StrataSyncServerType.Europe;

                default:
                    return StrataSyncServerType.Custom;
            }
        }

        private static string AddHttps(string url)
        {
            if (url != null)
            {
                if (url.StartsWith("http://"))
                    return "https://" + url.Substring(7);
                else if (!url.StartsWith("https://"))
                    return "https://" + url;
            }
            return url;
        }

        private static string RemoveHttps(string url)
        {
            if (url != null && url.StartsWith("https://"))
                return url.Substring(8);
            return url;
        }
    }
}
