using System;
using System.Linq;

namespace EVTARA.FIT.FiberChek.Application.LocationService
{
    /// <summary>
    /// Interface for the application wrapper around the platform-specific location service
    /// </summary>
    public interface ILocationService
    {
        /// <summary>
        /// Yields the most current location available from the platform wrapper.
        /// </summary>
        Location LastKnownLocation { get; }

        /// <summary>
        /// Yields true if the LocationService is currently paused, i.e. ignoring
        /// notifications from the platform location service.
        /// </summary>
        bool IsPaused { get; }

        /// <summary>
        /// Pause the service, ignoring any location changed notifications from the platform.
        /// </summary>
        void Pause();

        /// <summary>
        /// Resume the service, honoring location change notifications from the platform.
        /// </summary>
        void Resume();

        /// <summary>
        /// Convert the given latitude and longitude into a postal address
        /// </summary>
        /// <param name="location">Latitude and Longitude to convert into an address</param>
        /// <param name="timeoutMS">How long, in milliseconds, to wait before giving up on the conversion request</param>
        string GetAddress(Location location, int timeoutMS);

        /// <summary>
        /// Get the GPS implementation wrapped by this object
        /// </summary>
        IPlatformLocationService PlatformService { get; }
    }
}
