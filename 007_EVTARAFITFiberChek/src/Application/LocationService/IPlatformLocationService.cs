using System;
using System.Linq;

namespace EVTARA.FIT.FiberChek.Application.LocationService
{
    /// <summary>
    /// Interface hiding location service (i.e. GPS) implementation from the application - these APIs are platform-specific and the
    /// UI code should not need to worry about which platform is being run on to use these services.
    /// </summary>
    public interface IPlatformLocationService
    {
        /// <summary>
        /// Query to determine if the user has GPS set 'on'
        /// </summary>
        bool IsPlatformServiceEnabled { get; }

        /// <summary>
        /// Start service notifications
        /// </summary>
        void Start();

        /// <summary>
        /// Stop service notifications
        /// </summary>
        void Stop();

        /// <summary>
        /// The most current cached location
        /// </summary>
        Location LastKnownLocation { get; }

        /// <summary>
        /// Raised by the service whenever there is a new location available
        /// </summary>
        event EventHandler45<Location> LocationChanged;
    }
}
