/*
 * Describes the inputs a report is built from, covering source device and user, output file and
 * format, and optional metadata; the OPM variant adds a list of readings.
 */
using System;
using System.Collections;
using System.Collections.Generic;

using EVTARA.FIT.USBPowerMeter;
using EVTARA.FIT.Devices;
using EVTARA.FIT.FiberChek.Database;

namespace EVTARA.FIT.FiberChek.Reports
{
    public interface IReportInfo
    {
        IDeviceInfo DeviceInfo { get; }
        IUserInfo UserInfo { get; }
        string FileName { get; }

        ReportFormat Format { get; }

        /// <summary>
        /// Nullable, so a report may carry no timestamp.
        /// </summary>
        DateTime? Timestamp { get; }
        string JSONData { get; }
        string GPSData { get; }
        Version FCProAppVersion { get; }
        bool IsATTEdition { get; }
        bool IsBTEdition { get; }
        string PDFPassword { get; }
        string ProjectName { get; }
        bool IncludeFCProUserInfo { get; }
    }

    public interface IOpmReportInfo : IReportInfo
    {
        IList<OPMRecord> Readings { get; }
    }
}
