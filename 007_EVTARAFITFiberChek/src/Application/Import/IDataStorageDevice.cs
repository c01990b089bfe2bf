using System;
using System.Linq;

namespace EVTARA.FIT.FiberChek.Application.Import
{
    /// <summary>
    /// Interface for data storage device associated with import workflow.
    /// </summary>
    /// <remarks>
    /// This interface was created as there are data storage devices that
    /// exist as both physical (i.e. ORCA) or logical (i.e. OPM) devices.
    /// Some export workflows must be aware of physical devices; others
    /// can be device type specific.
    /// </remarks>
    public interface IDataStorageDevice
    {

        /// <summary>
        /// Returns the specific device type key; used to build
        /// a mapping from device type to workflow.
        /// </summary>
        Type SpecificDeviceTypeKey { get; }

        /// <summary>
        /// Gets the "actual" device instance; for ORCA this is the
        /// physical device; for OPM this is the OPM device itself.
        /// </summary>
        object ActualDevice { get; }

        string DisplayName { get; }
    }
}
