/*
 * Supplies device location and reverse-geocoded addresses on Android. LocationService wraps an
 * IPlatformLocationService such as DroidLocationService, passing through its last known fix and
 * pausing or resuming it, and turns coordinates into an address through AddressInfoAPI, retrying
 * against the China server for points near (35,105). MapRestResponse copies a RestSharp response
 * and parses its JSON body, and its generic form converts each result entry to T.
 * DroidLocationService and FCLocationManager both subscribe to Android LocationManager updates
 * from the best fine-accuracy provider, keep the newest fix and raise an event, with FCLocation as
 * the flat copy FCLocationManager hands out and compares. CalibrationChooser splits calibrations
 * into inactive and active lists and writes list positions back into their metadata.
 */
using System;
using System.Collections.Generic;
namespace EVTARA.FIT.FiberChek.Application.LocationService
{
	using EVTARA.FIT.DotNetCommons;
	using Logging;
	
	/// <summary>
	/// Platform-neutral facade: location state comes from the injected platform service, while
	/// address lookup is done here through static helpers that share no state with it.
	/// </summary>
	public class LocationService : ILocationService
	{
		/// <summary>
		/// Set once in the constructor; no null check, so every member that uses it throws when
		/// built with null.
		/// </summary>
		private IPlatformLocationService _platformService = null;
		
		public LocationService(IPlatformLocationService platformService)
		{
			_platformService = platformService;
		}
	
		public bool IsPaused { get; private set; }
	
		public Location LastKnownLocation
		{
			get { return _platformService.LastKnownLocation; }
		}

		public IPlatformLocationService PlatformService
		{
			get { return _platformService; }
		}
	
		/// <summary>
		/// Returns null when both lookups fail; callers cannot tell a network error from an empty
		/// or non-OK answer.
		/// </summary>
		public string GetAddress(Location location, int timeoutMS)
		{
			var address = GetAddress(location, false, timeoutMS);
			
			// The second request only runs when the first produced null and the point lies inside
			// the circle IsInChina tests, so a point outside it costs one request and one timeout
			// at most.
			if (address == null && IsInChina(location))
				address = GetAddress(location, true, timeoutMS);
			
			return address;
		}

		/// <summary>
		/// IsPaused makes Pause and Resume idempotent: a second Pause does not call Stop again, and
		/// Resume does nothing unless Pause ran first, since IsPaused starts false.
		/// </summary>
		public void Pause()
		{
			if (!IsPaused)
			{
				_platformService.Stop();
				IsPaused = true;
			}
		}

		public void Resume()
		{
			if (IsPaused)
			{
				_platformService.Start();
				IsPaused = false;
			}
		}
		
		/// <summary>
		/// Any exception from the request, parsing or reading the result is caught and logged as a
		/// warning and yields null, so this never throws to GetAddress.
		/// </summary>
		private static string GetAddress(Location loc, bool useChinaServer, int timeout)
		{
			string address = null;

			try
			{
				// Invariant culture keeps the decimal point a dot, e.g. 47.5 and -122.25 become
				// "47.5,-122.25" even where the current culture writes commas.
				MapRestResponse<AddressResponse> response = AddressInfoAPI.GetAddress(string.Format(System.Globalization.CultureInfo.InvariantCulture, "{0},{1}", loc.Latitude, loc.Longitude), useChinaServer, timeout);
				// Both the HTTP status and the status field in the JSON body must be OK;
				// ApiResponse is null when the body failed to parse, so this line then throws and
				// the catch below returns null.
				if (response.StatusCode != System.Net.HttpStatusCode.OK || !response.ApiResponse.Status.EqualsIgnoreCase("OK"))
				{
					LogFailedResponse(response, useChinaServer);
					return null;
				}

				address = response.SingleResult.Address;
			}
			catch (Exception ex)
			{
				address = null;
				Logger.Warn("Failed to get address", ex);
			}

			return address;
		}
		
		/// <summary>
		/// Takes the non-generic base so any MapRestResponse can be passed; when the body was not
		/// parsed it logs and tracks nothing.
		/// </summary>
		private static void LogFailedResponse(MapRestResponse response, bool useChinaServer)
		{
			if (response.ApiResponse != null)
			{
				var status = response.ApiResponse.Status;
				var error = response.ApiResponse.ErrorMessage;

				Logger.Warn("Maps api call failed. Status: {0}, Error: {1}, ChinaServer: {2}", status, error, useChinaServer);

				// The same status, error and server flag go to the analytics event, with the bool
				// written via ToInvariantString.
				var eventProperties = new Dictionary<string, string>() { { "status", status }, { "error", error }, { "chinaServer", useChinaServer.ToInvariantString() } };
				EVTARA.FIT.Analytics.ActivityMonitor.Instance.TrackEvent("Error", "Get Address", eventProperties, false);
			}
		}

		/// <summary>
		/// A flat circle in degree space, not a geodesic distance: the point counts when its
		/// squared offset from (35,105) is at most 1186, a radius of about 34.4 degrees; null
		/// returns false.
		/// </summary>
		private static bool IsInChina(Location loc)
		{
			if (loc != null)
			{
				var chinaLat = 35;
				var chinaLng = 105;
				var radiusSquared = 1186;
				// E.g. latitude 39.9, longitude 116.4 gives 4.9² + 11.4² = 24.01 + 129.96 =
				// 153.97, within 1186, so true.
				if(Math.Pow(chinaLat - loc.Latitude, 2) + Math.Pow(chinaLng - loc.Longitude, 2) <= radiusSquared)
					return true;
			}

			return false;
		}

		
		// **** private fields ****
    	
		private static ILogger Logger = LoggingService.GetLogger("LocationService");
	}
}
namespace EVTARA.FIT.FiberChek.Application.LocationService
{
	using Newtonsoft.Json;
	using Newtonsoft.Json.Linq;
	
	public class MapApiResponseBody
	{			
		/// <summary>
		/// No JsonProperty here; Json.NET matches property names case-insensitively by default, so
		/// a "results" key still fills it.
		/// </summary>
		public JArray Results { get; set; }
		
		[JsonProperty(PropertyName = "status")]
		public string Status { get; set; }
		
		[JsonProperty(PropertyName = "error_message")]
		public string ErrorMessage { get; set; }
	}
}
namespace EVTARA.FIT.FiberChek.Application.LocationService
{
	using System;
	using System.Collections.Generic;
	using System.Linq;
	using System.Net;
	using Newtonsoft.Json;
	using Newtonsoft.Json.Linq;
	using RestSharp;
	using Logging;
	
	/// <summary>
	/// Wraps a RestSharp response so callers get the raw HTTP fields plus the parsed map API body
	/// in one object.
	/// </summary>
	public class MapRestResponse : RestResponse
	{	
		public MapRestResponse() { }
		
		public MapRestResponse(IRestResponse other)
		{
			this.Content = other.Content;
	        this.ContentEncoding = other.ContentEncoding;
	        this.ContentLength = other.ContentLength;
	        this.ContentType = other.ContentType;
	        this.Cookies = other.Cookies;
	        this.ErrorException = other.ErrorException;
	        this.ErrorMessage = other.ErrorMessage;	    
	        this.Headers = other.Headers;
	        this.RawBytes = other.RawBytes;
	        this.Request = other.Request;
	        this.ResponseStatus = other.ResponseStatus;
	        this.ResponseUri = other.ResponseUri;
	        this.Server = other.Server;
	        this.StatusCode = other.StatusCode;
	        this.StatusDescription = other.StatusDescription;
		
			// A parse failure is stored rather than thrown, leaving ApiResponse null; callers must
			// check ApiResponse before use.
			if (this.Content != null)
			{
				try { ApiResponse = JsonConvert.DeserializeObject<MapApiResponseBody>(this.Content); }
				catch (Exception ex) { ResponseBodyJsonException = ex; }
			}
		}

		public MapApiResponseBody ApiResponse { get; private set; }
		
		public Exception ResponseBodyJsonException { get; private set; }
	}
	
	/// <summary>
	/// Adds typed results on top of the parsed body; Results is never null, empty when the body or
	/// its results array is missing.
	/// </summary>
	public class MapRestResponse<T> : MapRestResponse
	{
		public MapRestResponse(IRestResponse other) : base(other)
		{
			// initialize result list
		    Results = new List<T>();
		
			// using api results create indiviual results
		    if (ApiResponse != null && ApiResponse.Results != null)
		    {
		    	try
	            {
		            // Each element is cast to JObject; a non-object element or a failed ToObject
		            // stops the loop, keeps the items converted so far and records the exception.
		            foreach (JObject addrObj in ApiResponse.Results)
		                Results.Add(addrObj.ToObject<T>());
	            }
	            catch (Exception ex)
	            {
	            	ResultJsonException = ex;
	            }
		    }
		    
		    if (Results != null)
		    	SingleResult = Results.FirstOrDefault();
		}
		
		public IList<T> Results { get; private set; }
		
		public Exception ResultJsonException { get; private set; }
		
		public T SingleResult { get; private set; }
	}
}
namespace EVTARA.FIT.FiberChek.Application.LocationService
{
	using System;
	using System.Linq;
	using Android.App;
	using Android.Content;
	using Android.Locations;
	using Android.OS;
	using DotNetCommons.Threading;
	using Logging;

	/// <summary>
	/// Serves as both the platform service and its own Android listener, so Start and Stop register
	/// and unregister this same instance.
	/// </summary>
	public class DroidLocationService : Java.Lang.Object, IPlatformLocationService, ILocationListener
	{
		private LocationManager _locMgr;
		
		public DroidLocationService()
		{
			// get a reference to the location manager service
			_locMgr = (LocationManager) Application.Context.GetSystemService(Context.LocationService);
		}
		
        /// <summary>
        /// Asks for fine accuracy at medium power among enabled providers only; returns null when
        /// none fits, which Start treats as no location.
        /// </summary>
        private string getBestProvider()
        {
            var locationCriteria = new Criteria();
            locationCriteria.Accuracy = Accuracy.Fine;
            locationCriteria.PowerRequirement = Power.Medium;
            return _locMgr.GetBestProvider(locationCriteria, enabledOnly: true);
        }
        
        /// <summary>
        /// Android gives milliseconds since 1970; the epoch is shifted to local time before they
        /// are added, so the result is a local DateTime.
        /// </summary>
        private static Location ToLocation(Android.Locations.Location loc)
        {
        	var timeZone = TimeZone.CurrentTimeZone;
			DateTime epoc = timeZone.ToLocalTime(new DateTime(1970, 1, 1, 0, 0, 0));
			DateTime time = epoc.AddMilliseconds(loc.Time);
        
        	return new Location(loc.Latitude, loc.Longitude, loc.Altitude, loc.Accuracy, time);
        }
		
		#region IPlatformLocationService
		
		public IntPtr Handle()
		{
			return base.Handle;
		}
		
		/// <summary>
		/// Each provider is queried separately and any exception counts as disabled, so one failing
		/// query cannot hide another enabled provider; true if any is enabled.
		/// </summary>
		public bool IsPlatformServiceEnabled
		{
			get 
			{
                bool networkEnabled = false, gpsEnabled = false, passiveEnabled = false;
                
                try { gpsEnabled = _locMgr.IsProviderEnabled(LocationManager.GpsProvider); }
                catch (Exception) { }
                
                try { networkEnabled = _locMgr.IsProviderEnabled(LocationManager.NetworkProvider); }
                catch (Exception) { }
                
                try { passiveEnabled = _locMgr.IsProviderEnabled(LocationManager.PassiveProvider); }
                catch (Exception) { }

                return (networkEnabled | gpsEnabled | passiveEnabled); 
			}
		}
		
        public Location LastKnownLocation { get; private set; }
        
        public event EventHandler45<Location> LocationChanged;
        
        /// <summary>
        /// _isStarted guards against registering the listener twice; when no provider is found it
        /// stays false, so a later Start tries again.
        /// </summary>
        public void Start()
        {
			if (!_isStarted)
    		{
				var locationProvider = getBestProvider();
                if (locationProvider != null)
                {
                	// Updates at most every 2000 ms and only after at least 10 m of movement.
                	_locMgr.RequestLocationUpdates(locationProvider, 2000, 10, this);
                    _isStarted = true;

                    // get last known location
                    ThreadPoolHelper.Enqueue(() =>
                    {
                    	// The cached fix is read on a pool thread; the null test runs once there,
                    	// before any provider is queried, so a fix already present is kept.
                    	if (this.LastKnownLocation == null)
						{
							var loc = _locMgr.GetLastKnownLocation(locationProvider);
							if (loc != null)
							{
								this.LastKnownLocation = ToLocation(loc);
								return;
							}
							
							var providers = _locMgr.GetProviders(enabledOnly: true);
							// Every enabled provider is tried without breaking out, so the last
							// one in the list with a cached fix is the one kept.
							foreach(var provider in providers)
							{
								loc = _locMgr.GetLastKnownLocation(provider);
								if (loc != null)
									this.LastKnownLocation = ToLocation(loc);
							}
						}
                    });
                }
                else
                {
                    Logger.Debug("No location providers available");
                }
    		}
        }

        /// <summary>
        /// Unregisters only if Start registered; otherwise nothing is removed.
        /// </summary>
        public void Stop()
        {
			if (_isStarted)
    		{
				_locMgr.RemoveUpdates(this);
                _isStarted = false;
    	    }
        }
		
		#endregion

		#region ILocationListener

        /// <summary>
        /// Both the raw Android fix and its converted form are stored before subscribers are told,
        /// so a handler reading LastKnownLocation sees the new value.
        /// </summary>
        public void OnLocationChanged(Android.Locations.Location location)
        {
            _lastLocation = location;
            
            this.LastKnownLocation = ToLocation(_lastLocation);
            
            Logger.Debug("OnLocationChanged: {0},{1},{2}", _lastLocation.Latitude, _lastLocation.Longitude, _lastLocation.Altitude);
            
            if (LocationChanged != null)
                LocationChanged(this, this.LastKnownLocation);
        }
        
        public void OnProviderDisabled(string provider)
        {
            Logger.Trace("OnProviderDisabled: {0}", provider);
        }
        
        public void OnProviderEnabled(string provider)
        {
            Logger.Trace("OnProviderEnabled: {0}", provider);
        }
        
        public void OnStatusChanged(string provider, Availability status, Bundle extras)
        {
            Console.WriteLine("OnStatusChanged: provider = {0}, status = {1}, extras = {2}", provider, status, extras);
        	
        	// HACK: fixes problem of location not updating once provider becomes available
        	Stop();
        	// Start calls getBestProvider again, so the restart can switch to the provider that
        	// just changed status.
        	Start();
        }

		#endregion
		
		// **** private fields ****

		private Android.Locations.Location _lastLocation;
		private bool _isStarted;
	
		private static ILogger Logger = LoggingService.GetLogger("LocationService");
	}
}
namespace EVTARA.FIT.FiberChek.Application.LocationService
{
	using Newtonsoft.Json;
	
	/// <summary>
	/// Plain settable type with a parameterless constructor, so it can be built and filled by a
	/// serializer; Time holds whatever long the creator passes.
	/// </summary>
	public class FCLocation
	{
		public FCLocation()
		{ }
	
		public FCLocation(double latitute, double longitude, double altitude, float accuracy, long time)
		{
			Latitude = latitute;
			Longitude = longitude;
			Altitude = altitude;
			Accuracy = accuracy;
			Time = time;
		}

		/// <summary>
		/// Null in gives null out; Time is taken from Timestamp.Ticks and Accuracy is narrowed to
		/// float.
		/// </summary>
		public static FCLocation FromLocation(Location location)
		{
			FCLocation loc = null;

			if (location != null)
				loc = new FCLocation(location.Latitude, location.Longitude, location.Altitude, (float)location.Accuracy, location.Timestamp.Ticks);
			
			return loc;
		}

		public double Latitude { get; set; }
		
		public double Longitude { get; set; }
		
		public double Altitude { get; set; }
		
		public float Accuracy { get; set; }
		
		public long Time { get; set; }
	}
}
namespace EVTARA.FIT.FiberChek.Application.LocationService
{
	//	This wraps the Android LocationManager.
	//	Details about the LocationManager can be found at:
	//	http://developer.android.com/reference/android/location/LocationManager.html

	using System;
	using Android.Content;
	using Android.Locations;
	using Android.OS;
	using Logging;

	/// <summary>
	/// Unlike DroidLocationService it tracks no started state and does not store the newest fix
	/// publicly; each fix reaches callers only through LocationUpdated.
	/// </summary>
	public class FCLocationManager : Java.Lang.Object, ILocationListener
	{
	    /// <summary>
	    /// Threshold that IsBetterLocation compares against the difference of two FCLocation.Time
	    /// values.
	    /// </summary>
	    private static long WAIT_BEFORE_UPDATE = 120000;
	    private static float MINIMUM_METERS = 5f;
	    private static int TIMEOUT = 5000;
	    private static ILogger LOGGER = LoggingService.GetLogger("FCLocationManager");

		//	This is the android Manager object that handles all the
		//	location logic we care about. We keep it protected, so we
		//	can check in Mocked testing
		protected LocationManager locMgr;

		public FCLocationManager(Context context)
		{
            LOGGER.Debug("Created new FCLocationManager");
			locMgr = (LocationManager) context.GetSystemService(Context.LocationService);
		}
		
		public LocationManager LocMgr { get { return locMgr; } }

        private string getBestProvider()
        {
            var locationCriteria = new Criteria();
            locationCriteria.Accuracy = Accuracy.Fine;
            locationCriteria.PowerRequirement = Power.Medium;
            return locMgr.GetBestProvider(locationCriteria, enabledOnly: true);
        }

	    //	Tell android we want to listen for updates to the location service
	    public void StartLocationUpdates() {
            LOGGER.Debug("FCLocationManager:StartLocationUpdates");
            var locationProvider = getBestProvider();
            if (locationProvider != null) {
	            // Updates at most every 2000 ms and after at least 1 m of movement; calling this
	            // twice registers the same listener again.
	            locMgr.RequestLocationUpdates(locationProvider, 2000, 1, this);
	        } else {
                LOGGER.Debug("No location providers available");
	        }
	    }
	    
	    private Location _lastLocation;

        public event EventHandler<LocationUpdatedEventArgs> LocationUpdated;

	    //	Tell android we don't want to listen for updates to the location service
	    public void StopLocationUpdates() {
            LOGGER.Debug("FCLocationManager:StopLocationUpdates");
	        locMgr.RemoveUpdates(this);
	    }

	    //	Return true/false depending on whether we can use any of the location services
	    //	(3g, locators, gps)
	    public bool AreLocationServicesEnabled() {
            LOGGER.Debug("FCLocationManager:AreLocationServicesEnabled");
            bool networkEnabled = false, gpsEnabled = false, passiveEnabled = false;
            try {
                gpsEnabled = LocMgr.IsProviderEnabled(LocationManager.GpsProvider);
            } catch (Exception) {
            }
            try {
                networkEnabled = LocMgr.IsProviderEnabled(LocationManager.NetworkProvider);
            } catch (Exception) {
            }
            try {
                passiveEnabled = LocMgr.IsProviderEnabled(LocationManager.PassiveProvider);
            } catch (Exception) {
            }

            return (networkEnabled | gpsEnabled | passiveEnabled);
	    }

	    //	We can call this if LocationsUpdated returns with nothing, to see if we have
	    //	a cached location. Cached meaning the last known location (maybe from another app).
	    public FCLocation CheckForCachedLocation() {
            // Only the best provider's cache is read, with no fallback to other providers; null
            // when no provider fits or it has no cached fix.
            LOGGER.Debug("FCLocationManager:CheckForCachedLocation");
            var locationProvider = getBestProvider();
            if (locationProvider == null)
                return null;
	        var location = LocMgr.GetLastKnownLocation (locationProvider);
            if (location == null)
                return null;
            return FCLocation.FromLocation(new Location (location.Latitude, location.Longitude, location.Altitude, location.Accuracy, new DateTime(location.Time)));
	    }

	    //	Determines whether one Location reading is better than the current Location fix
	    public bool IsBetterLocation(FCLocation location, FCLocation currentBestLocation) {
            // Time decides first: a difference beyond WAIT_BEFORE_UPDATE either way settles the
            // answer, otherwise accuracy decides. A null current best returns true even when the
            // new location is null; a null new location with a non-null current best returns
            // false.
            LOGGER.Debug("FCLocationManager:IsBetterLocation");
            if (currentBestLocation == null) {
	            // A new location is always better than no location
	            return true;
	        }
	
	        if (location != null) {
		        // Check whether the new location fix is newer or older
		        long timeDelta = location.Time - currentBestLocation.Time;
		        bool isSignificantlyNewer = timeDelta > WAIT_BEFORE_UPDATE;
		        bool isSignificantlyOlder = timeDelta < -WAIT_BEFORE_UPDATE;
		        bool isNewer = timeDelta > 0;

		        // If it's been more than two minutes since the current location,
		        // use the new location. because the user has likely moved.
		        if (isSignificantlyNewer) {
		            return true;
		        } else if (isSignificantlyOlder) {
		        	// If the new location is more than two minutes older, it must be worse
		        	return false;
		        }
		
		        // Check whether the new location fix is more or less accurate
		        int accuracyDelta = (int) (location.Accuracy - currentBestLocation.Accuracy);
		        // The accuracy difference is truncated to int first, so a difference of -0.5
		        // becomes 0 and counts as neither more nor less accurate.
		        bool isLessAccurate = accuracyDelta > 0;
		        bool isMoreAccurate = accuracyDelta < 0;
		        // E.g. new accuracy 230.7 against 10 gives 220, significantly less accurate, so a
		        // newer fix is still rejected; 30.7 against 10 gives 20 and a newer fix is
		        // accepted.
		        bool isSignificantlyLessAccurate = accuracyDelta > 200;
		
		        // Determine location quality using a combination of timeliness and accuracy
		        if (isMoreAccurate) {
		        	// If it's more accurate, use the new location
		            return true;
		        } else if (isNewer && !isLessAccurate) {
		        	// If it's just newer and not less accurate, use the new location
		            return true;
		        } else if (isNewer && !isSignificantlyLessAccurate) {
		        	// if it's newer and not significantly less accurate, use the new location
		            return true;
		        }
	        }
	        return false;
	    }

        //**************************
        // ILocationListener methods
        //**************************

        //	Called automatically when the platform picks up the first LocationUpdate
        public void OnLocationChanged (Android.Locations.Location location)
        {
            // The fix is converted before raising the event, and the event arguments convert it
            // again to FCLocation.
            _lastLocation = new Location(location.Latitude, location.Longitude, location.Altitude, location.Accuracy, new DateTime(location.Time));
            LOGGER.Debug("OnLocationChanged: {0},{1},{2}", _lastLocation.Latitude, _lastLocation.Longitude, _lastLocation.Altitude);
            if (LocationUpdated != null) {
                LocationUpdated (this, new LocationUpdatedEventArgs (_lastLocation));
            }
        }

        public void OnProviderDisabled (string provider)
        {
        }

        public void OnProviderEnabled (string provider)
        {
        }

        public void OnStatusChanged (string provider, Availability status, Bundle extras)
        {
        }
    }

    /// <summary>
    /// Converts at construction, so Location is null when the source Location was null.
    /// </summary>
    public class LocationUpdatedEventArgs : EventArgs {
        FCLocation _location;

        public LocationUpdatedEventArgs(Location location) {
            _location = FCLocation.FromLocation(location);
        }
        public FCLocation Location {
            get { return _location; }
        }
    }
}
namespace EVTARA.FIT.FiberChek.Application.Inspection
{
	using System;
	using System.Collections.Generic;
	using System.Linq;
	using FiberChek.Calibrations;
	using Applications;
	using Unity;

	/// <summary>
	/// Left holds inactive and right active calibrations; InjectionConstructor makes Unity use the
	/// parameterless constructor.
	/// </summary>
	public class CalibrationChooser : LeftRightChooser<Calibration>, ICalibrationChooser
	{
		[InjectionConstructor]
		public CalibrationChooser() : base(null, null)
		{
		}
		
		// Build collections by filtering on IsActive
		// Ownership of ordering passes to caller
		// All calibs passed as param to avoid dependency on specific implementation in constructor injection
		public void RebuildCollections(IEnumerable<Calibration> calibrations)
		{
			// Each calibration goes to exactly one side by IsActive, each side ordered by
			// SortIndex with Name breaking ties.
			var left = from c in calibrations where !c.Metadata.IsActive orderby c.Metadata.SortIndex, c.Name select c;
			var right = from c in calibrations where c.Metadata.IsActive orderby c.Metadata.SortIndex, c.Name select c;
			ResetCollections(left, right);
		}
		
		// Assume our left and right collections are properly ordered,
		// and set each item's respective IsActive and SortIndex properties
		// accordingly - so those are in sync (like view model in sync with model)
		public void ApplyIndicesAndActiveFlags()
		{
			// Writes positions back, e.g. a right list holding SortIndex 5 then 9 becomes 0 and 1,
			// so indices stay contiguous from zero on each side after items move.
			for (int i = 0; i < _leftItems.Count; i++)
			{
				_leftItems[i].Metadata.SortIndex = i;
				_leftItems[i].Metadata.IsActive = false;
			}
			
			// Same for the right list, whose items are all marked active whatever flag they had
			// before.
			for (int i = 0; i < _rightItems.Count; i++)
			{
				_rightItems[i].Metadata.SortIndex = i;
				_rightItems[i].Metadata.IsActive = true;
			}
		}
	}
}
