using System;
using System.Collections.Generic;
using System.Globalization;
using EVTARA.FIT.DotNetCommons;
using EVTARA.FIT.USBPowerMeter;

namespace EVTARA.FIT.SmartClassFiber
{
    /// <summary>
    /// Power meter readings stored on the handset ('P' message): a header and one record a line,
    /// tab-separated as <see cref="OPMRecord.ToString"/> writes them (time stamp, wavelength, frequency, reading, units).
    /// </summary>
    public class StoredOPMData
    {
        private List<OPMRecord> _records = new List<OPMRecord>();

        public UInt32 Version { get; set; }
        public UInt32 MaxRecordLen { get; set; }
        public UInt32 NumRecords { get; set; }

        public IEnumerable<OPMRecord> Records
        {
            get { return _records; }
        }

        public void ParseRecords(IEnumerable<string> lines)
        {
            _records.Clear();
            foreach (string line in lines)
            {
                string[] fields = line.Split('\t');
                DateTime timeStamp;
                if (fields.Length < 5 || !DateTime.TryParse(fields[0], CultureInfo.InvariantCulture, DateTimeStyles.None, out timeStamp))
                {
                    continue;
                }

                _records.Add(new OPMRecord(timeStamp, fields[3].TryParseDouble(double.NaN), fields[4].Trim(), double.NaN, double.NaN,
                    fields[1].TryParseInt(), fields[2].TryParseInt(), false, null, null));
            }
        }
    }
}
