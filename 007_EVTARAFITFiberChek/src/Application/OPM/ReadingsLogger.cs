/*
 * Appends the selected meter's reading to a daily CSV file, either on demand through the log
 * command or on a timer while auto logging runs. The directory, base name, interval and auto
 * logging switch all live in the shared OPM settings, and the properties here read and write them
 * directly. The constructor builds commands over the private implementations and registers this
 * logger as the device manager's ReadingsLogger. Each logged line is followed by an event that
 * carries the record, its formatted values and the notes. Auto logging starts only if the enabled
 * setting is on at that moment, and turning the setting off stops the timer.
 */
using System;
using System.Globalization;
using System.IO;
using System.Timers;

using EVTARA.FIT.Applications;
using EVTARA.FIT.Applications.Commanding;
using EVTARA.FIT.Applications.Events;
using EVTARA.FIT.DotNetCommons;
using EVTARA.FIT.FiberChek.NEW.Settings;
using EVTARA.FIT.Logging;
using EVTARA.FIT.USBPowerMeter;

namespace EVTARA.FIT.FiberChek.Application.OPM
{
    /// <summary>
    /// Logs the selected power meter's current reading as a line of a CSV file, one file a day:
    /// &lt;directory&gt;/&lt;base name&gt;_yyyyMMdd.csv, directory and base name from the OPM settings.
    /// </summary>
    public class ReadingsLogger : IReadingsLogger
    {
        /// <summary>
        /// This line is written only as the first line of a file that doesn't exist yet; its seven
        /// columns match, in order, the seven fields joined in LogReading.
        /// </summary>
        private const string Header = "Time,Device,Serial Number,Wavelength (nm),Reading,Units,Notes";

        private IOPM _settings;
        private ILogger _logger;
        private CATActionCommand _logCurrentReadingCmd;
        private CATActionCommand<bool> _setIsAutoLoggingEnabledCmd;
        private CATActionCommand _startAutoLoggingCmd;
        private CATActionCommand _stopAutoLoggingCmd;
        private IRaisableEvent<ReadingsLoggedEventArgs> _readingsLogged;
        private Timer _autoLoggingTimer;

        public ReadingsLogger(IOPMDeviceManager deviceManager, IOPM settings, IEventScope eventScope, ILoggerFactory loggerFactory)
        {
            DeviceManager = deviceManager;
            _settings = settings;
            _logger = loggerFactory.CreateLogger("ReadingsLogger");
            var commandLogger = loggerFactory.CreateLogger("ReadingsLogger.Command");

            _logCurrentReadingCmd = new CATActionCommand(this, "LogCurrentReading", LogReading, commandLogger);
            // Disabling also stops a running timer. Enabling only stores the flag;
            // StartAutoLogging must still be executed.
            _setIsAutoLoggingEnabledCmd = new CATActionCommand<bool>(this, "SetIsAutoLoggingEnabled", enabled =>
            {
                _settings.IsAutoLoggingEnabled = enabled;
                if (!enabled)
                {
                    StopAutoLoggingImpl();
                }
            }, commandLogger);
            _startAutoLoggingCmd = new CATActionCommand(this, "StartAutoLogging", StartAutoLoggingImpl, commandLogger);
            _stopAutoLoggingCmd = new CATActionCommand(this, "StopAutoLogging", StopAutoLoggingImpl, commandLogger);
            _readingsLogged = eventScope.Register<ReadingsLoggedEventArgs>(typeof(IReadingsLogger), EventIDs.Application.OPMReadingsLogged);

            // System.Timers.Timer raises Elapsed on a thread-pool thread and repeats by default,
            // so timed logging runs off the caller's thread at every interval.
            _autoLoggingTimer = new Timer();
            _autoLoggingTimer.Elapsed += (s, e) => LogReading();

            // Links back so the device manager can hand this logger to others.
            deviceManager.ReadingsLogger = this;
        }

        public IOPMDeviceManager DeviceManager { get; private set; }

        public ICATCommand LogCurrentReading
        {
            get { return _logCurrentReadingCmd; }
        }

        public string LogFilePath
        {
            // The date is taken on every read, so logging that runs past midnight moves to a new
            // file; base "OPMLog" in directory "Logs" gives "Logs/OPMLog_<yyyyMMdd>.csv".
            get { return Path.Combine(LogFileDirectory, LogFileBaseName + "_" + DateTime.Now.ToString("yyyyMMdd") + ".csv"); }
            set
            {
                // Splits a full path: "D:\Logs\Run.csv" stores directory "D:\Logs" and base "Run".
                // The extension is dropped, and any date suffix already in the name stays in the
                // base.
                LogFileDirectory = Path.GetDirectoryName(value);
                LogFileBaseName = Path.GetFileNameWithoutExtension(value);
            }
        }

        /// <summary>
        /// The directory of the OPM settings, or the application's data directory when they name none.
        /// </summary>
        public string LogFileDirectory
        {
            // Because of this fallback, the empty-directory check in LogReading fails only when
            // the data directory itself is empty.
            get { return MiscUtils.IsNullOrEmpty(_settings.LogFileDir) ? FCProEnvironment.AppDataDirectory : _settings.LogFileDir; }
            set
            {
                if (_settings.LogFileDir != value)
                {
                    _settings.LogFileDir = value;
                    // Notes are cleared so that notes set for the old file aren't written into the
                    // new one.
                    CurrentLogNotes = null;
                }
            }
        }

        public string LogFileBaseName
        {
            get { return _settings.LogFileBaseName; }
            set
            {
                if (_settings.LogFileBaseName != value)
                {
                    _settings.LogFileBaseName = value;
                    CurrentLogNotes = null;
                }
            }
        }

        /// <summary>
        /// Written as the last column of every logged line until it is changed or cleared; null
        /// logs an empty quoted field.
        /// </summary>
        public string CurrentLogNotes { get; set; }

        public IEvent<ReadingsLoggedEventArgs> ReadingsLogged
        {
            get { return _readingsLogged; }
        }

        public bool IsAutoLoggingEnabled
        {
            get { return _settings.IsAutoLoggingEnabled; }
        }

        public ICATCommand<bool> SetIsAutoLoggingEnabled
        {
            get { return _setIsAutoLoggingEnabledCmd; }
        }

        public bool IsAutoLoggingRunning
        {
            // Reports whether the timer is running, which is separate from IsAutoLoggingEnabled,
            // the stored setting.
            get { return _autoLoggingTimer.Enabled; }
        }

        public ICATCommand StartAutoLogging
        {
            get { return _startAutoLoggingCmd; }
        }

        public ICATCommand StopAutoLogging
        {
            get { return _stopAutoLoggingCmd; }
        }

        public TimeSpan AutoLoggingInterval
        {
            get { return _settings.AutoLoggingInterval; }
            set { _settings.AutoLoggingInterval = value; }
        }

        private void StartAutoLoggingImpl()
        {
            if (IsAutoLoggingEnabled)
            {
                // The interval is read only at start; changing AutoLoggingInterval while running
                // takes effect at the next start. For example, 5 s gives 5000 ms. A zero interval
                // throws when it is assigned.
                _autoLoggingTimer.Interval = AutoLoggingInterval.TotalMilliseconds;
                _autoLoggingTimer.Start();
            }
        }

        private void StopAutoLoggingImpl()
        {
            _autoLoggingTimer.Stop();
        }

        /// <summary>
        /// Appends the selected meter's current reading to today's log; a new file starts with the column names.
        /// Nothing is logged without a meter, a reading or a directory to log to.
        /// </summary>
        private void LogReading()
        {
            var device = DeviceManager.SelectedOPM;
            var directory = LogFileDirectory;
            // Without a meter, a reading or a directory, the call returns quietly: no file is
            // written and no event is raised.
            if (device == null || device.CurrentReadingValues == null || MiscUtils.IsNullOrEmpty(directory))
            {
                return;
            }

            var reading = device.CurrentReadingValues;
            var formatted = new FormattedReadingValue(reading, device.Units);
            var notes = CurrentLogNotes ?? string.Empty;
            // Reference and LowLimit become NaN when the reading's aux info lacks them.
            var record = new OPMRecord(DateTime.Now, reading.Reading, formatted.Units, AuxValue(reading, "Reference"),
                AuxValue(reading, "LowLimit"), reading.Wavelength, reading.Frequency, reading.IsAutoWavelength,
                device.DisplayName, device.SerialNumberString, reading.ReadingType);
            record.Notes = notes;

            var path = LogFilePath;
            // Creating a directory that already exists does nothing, so this is repeated on every
            // log.
            Directory.CreateDirectory(directory);
            // Checked before the writer opens, because append mode creates the file and the header
            // would otherwise never be written.
            bool isNew = !File.Exists(path);
            using (var writer = new StreamWriter(path, true))
            {
                if (isNew)
                {
                    writer.WriteLine(Header);
                }
                // The time uses the invariant culture so it parses the same on every machine;
                // model, ID, reading and notes are quoted because they may contain commas.
                writer.WriteLine(string.Join(",", new[]
                {
                    record.TimeStamp.ToString("yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture), Quote(record.Model), Quote(record.DeviceId),
                    formatted.Wavelength, Quote(formatted.Reading), formatted.Units, Quote(notes)
                }));
            }
            _logger.Debug("Logged reading {0} {1} at {2} nm to {3}", formatted.Reading, formatted.Units, formatted.Wavelength, path);
            // Raised only after the writer is closed, so listeners see the line already in the
            // file.
            _readingsLogged.RaiseEvent(new CATEventArgs<ReadingsLoggedEventArgs>(this, new ReadingsLoggedEventArgs(record, formatted, notes)));
        }

        private static double AuxValue(IReadingValues reading, string name)
        {
            // NaN stands for an absent value instead of an exception.
            return reading.AuxInfo.HasProperty(name) ? reading.AuxInfo.GetDouble(name) : double.NaN;
        }

        private static string Quote(string field)
        {
            // CSV quoting doubles each inner quote: a"b becomes "a""b", and null becomes "".
            return "\"" + (field ?? string.Empty).Replace("\"", "\"\"") + "\"";
        }
    }
}
