/*
 * Carries the settings for sending Analytics data: destination, tracking and client identity,
 * application and display details, retry and connectivity-check timing, queue limit and storage
 * locations. The constructor fills in defaults. CopyFrom can then lay values from a property map,
 * such as a remote settings file, over those defaults. It changes only the keys that the map holds
 * with the expected type.
 */
using System;
using System.Threading;
using EVTARA.FIT.SST;

namespace EVTARA.FIT.Analytics
{
    /// <summary>
    /// Configuration info to be sent to Analytics.
    /// </summary>
    public class AnalyticsConfig
    {
        /// <summary>
        /// Instantiate a config object with some reasonable default values.
        /// </summary>
        public AnalyticsConfig()
        {
            // Takes the name of the current thread's UI culture, such as "en-US".
            this.UserLanguage = Thread.CurrentThread.CurrentUICulture.Name;
            this.Destination = new Uri("http://www.google-analytics.com/collect");
            this.FailedSendRetryMaxCount = 2;
            this.FailedSendRetryInterval = 5000; // 5 seconds
            // 5 * 60 * 1000 works out to 300000 milliseconds, and FailedSendRetryInterval above
            // uses the same millisecond unit.
            this.CheckInternetInterval = 5 * 60 * 1000; // 5 minutes
            // The default is int.MaxValue (2147483647), so a smaller limit has to come from the
            // setter or from CopyFrom.
            this.QueueLengthLimit = int.MaxValue;
        }

        /// <summary>
        /// URL to send Analytics data to.
        /// </summary>
        public Uri Destination
        {
            get;
            set;
        }

        /// <summary>
        /// URL that contains information about the Destination to use.  Defaults to null (ie. will ignore).
        /// </summary>
        public Uri ConfigUrl
        {
            get;
            set;
        }

        public string TrackingID
        {
            get;
            set;
        }

        /// <summary>
        /// The constructor does not set this, so it stays Guid.Empty until it is assigned or read
        /// from a map.
        /// </summary>
        public Guid ClientID
        {
            get;
            set;
        }

        public string ApplicationName
        {
            get;
            set;
        }

        public string ApplicationVersion
        {
            get;
            set;
        }

        public string UserLanguage
        {
            get;
            set;
        }

        public int ScreenWidth
        {
            get;
            set;
        }

        public int ScreenHeight
        {
            get;
            set;
        }

        public int FailedSendRetryMaxCount
        {
            get;
            set;
        }

        public int FailedSendRetryInterval
        {
            get;
            set;
        }

        public int CheckInternetInterval
        {
            get;
            set;
        }

        public int QueueLengthLimit
        {
            get;
            set;
        }

        public string BacklogStorageFile
        {
            get;
            set;
        }

        public string StorageFolder
        {
            get;
            set;
        }

        public bool IsInternalMachine
        {
            get;
            set;
        }

        public string UserAgent
        {
            get;
            set;
        }

        /// <summary>
        /// Each setting is copied only when the map reports a value of the matching type under that
        /// key, and missing keys keep their current values. ConfigUrl, UserLanguage, ScreenWidth,
        /// ScreenHeight, StorageFolder and UserAgent are never read from the map, so they keep
        /// whatever the caller set.
        /// </summary>
        public void CopyFrom(IPropertyMap map)
        {
            // Support these settings being in remote file
            if (map.CanGetString("Destination")) this.Destination = new Uri(map.GetString("Destination"));
            if (map.CanGetInt("FailedSendRetryMaxCount")) this.FailedSendRetryMaxCount = map.GetInt("FailedSendRetryMaxCount");
            if (map.CanGetInt("FailedSendRetryInterval")) this.FailedSendRetryInterval = map.GetInt("FailedSendRetryInterval");
            if (map.CanGetInt("CheckInternetInterval")) this.CheckInternetInterval = map.GetInt("CheckInternetInterval");
            if (map.CanGetString("TrackingID")) this.TrackingID = map.GetString("TrackingID");
            // Guid.Parse throws FormatException on malformed text, and new Uri for Destination
            // throws on a bad URL. The assignments run in order, so a throw leaves the settings
            // before it already changed and the ones after it untouched.
            if (map.CanGetString("ClientID")) this.ClientID = Guid.Parse(map.GetString("ClientID"));
            if (map.CanGetString("ApplicationName")) this.ApplicationName = map.GetString("ApplicationName");
            if (map.CanGetString("ApplicationVersion")) this.ApplicationVersion = map.GetString("ApplicationVersion");
            if (map.CanGetString("BacklogStorageFile")) this.BacklogStorageFile = map.GetString("BacklogStorageFile");
            if (map.CanGetBool("IsInternalMachine")) this.IsInternalMachine = map.GetBool("IsInternalMachine");
            // Running the defaulting constructor first and then CopyFrom gives remote values
            // precedence over the built-in defaults.
            if (map.CanGetInt("QueueLengthLimit")) this.QueueLengthLimit = map.GetInt("QueueLengthLimit");
        }
    }
}
