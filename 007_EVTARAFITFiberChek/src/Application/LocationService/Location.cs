namespace EVTARA.FIT.FiberChek.Application.LocationService
{
	using System;

	/// <summary>
	/// A location fix as the application sees it, whatever the platform service that gave it.
	/// </summary>
	public class Location
	{
		public Location(double latitude, double longitude, double altitude, double accuracy, DateTime timestamp)
		{
			Latitude = latitude;
			Longitude = longitude;
			Altitude = altitude;
			Accuracy = accuracy;
			Timestamp = timestamp;
		}

		public double Latitude { get; private set; }

		public double Longitude { get; private set; }

		public double Altitude { get; private set; }

		/// <summary>
		/// Accuracy of the fix, in metres
		/// </summary>
		public double Accuracy { get; private set; }

		public DateTime Timestamp { get; private set; }
	}
}
