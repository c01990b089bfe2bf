using System;

using EVTARA.FIT.Applications;
using EVTARA.FIT.Applications.Commanding;
using EVTARA.FIT.Applications.Events;

namespace EVTARA.FIT.FiberChek.Application.OPM
{
    /// <summary>
    /// Interface for object that supports the logging of OPM readings
    /// to a file.
    /// </summary>
    public interface IReadingsLogger
    {
        /// <summary>
        /// Gets the associated device manager, so we can use its list of wavelengths
        /// when logging.
        /// </summary>
        IOPMDeviceManager DeviceManager { get; }
        /// <summary>
        /// Logs the current reading provided an appropriate output file can be found.
        /// </summary>
        ICATCommand LogCurrentReading { get; }
        /// <summary>
        /// Gets/sets the full file path for the reading log.
        /// </summary>
        string LogFilePath { get; set; }
        /// <summary>
        /// Gets/sets the directory name only of the log file.
        /// </summary>
        string LogFileDirectory { get; set; }
        /// <summary>
        /// Gets/sets the file name only of the log file.
        /// </summary>
        string LogFileBaseName { get; set; }
        /// <summary>
        /// Gets/sets the notes for the current log.  The value of this is reset
        /// whenever the path or file name is changed.
        /// </summary>
        string CurrentLogNotes { get; set; }
        /// <summary>
        /// Gets an event to which clients can subscribe to receive notification when 
        /// a reading is logged.
        /// </summary>
        IEvent<ReadingsLoggedEventArgs> ReadingsLogged { get; }

        bool IsAutoLoggingEnabled { get; }
        ICATCommand<bool> SetIsAutoLoggingEnabled { get; }
        bool IsAutoLoggingRunning { get; }
        ICATCommand StartAutoLogging { get; }
        ICATCommand StopAutoLogging { get; }
        TimeSpan AutoLoggingInterval { get; set; }
    }
}
