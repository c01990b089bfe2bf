using System.Collections.Generic;
using EVTARA.FIT.USBPowerMeter;


namespace EVTARA.FIT.FiberChek.Reports
{
    public interface IOpmReportInfo : IReportInfo
    {
        /// <summary>
        /// this doesn't include the zero through readings...
        /// </summary>
        IList<OPMRecord> Readings { get; }
    }
}
