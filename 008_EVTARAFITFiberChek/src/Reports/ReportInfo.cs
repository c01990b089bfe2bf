/*
 * Plain settable holder for everything a report generator reads: device and user info, output file
 * and format, timestamp, JSON and GPS text, edition flags, PDF password, project name, and whether
 * to embed user info.
 */
using System;
using EVTARA.FIT.Devices;
using EVTARA.FIT.FiberChek.Database;

namespace EVTARA.FIT.FiberChek.Reports
{
    public class ReportInfo : IReportInfo
    {
        public IDeviceInfo DeviceInfo { get; set; }

        public IUserInfo UserInfo { get; set; }

        public string FileName { get; set; }

        public ReportFormat Format { get; set; }

        /// <summary>
        /// Null, like DateTime.MinValue, is written as "--" for DateTested.
        /// </summary>
        public DateTime? Timestamp { get; set; }

        public string JSONData { get; set; }

        public string GPSData { get; set; }

        public Version FCProAppVersion { get; set; }

        public bool IsATTEdition { get; set; }

        public bool IsBTEdition { get; set; }

        public string PDFPassword { get; set; }

        public string ProjectName { get; set; }

        public bool IncludeFCProUserInfo { get; set; }

        public ReportInfo()
        { }
    }
}
