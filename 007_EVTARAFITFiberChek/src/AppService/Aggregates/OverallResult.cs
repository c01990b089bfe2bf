using System.Collections.Generic;
using System.Globalization;

namespace EVTARA.FIT.FiberChek.AppService.Aggregates
{
    /// <summary>
    /// The result of a group of inspected fibers: it passes when none of them failed.
    /// </summary>
    public class OverallResult
    {
        public OverallResult(int passedCount, int failedCount)
        {
            PassedCount = passedCount;
            FailedCount = failedCount;
        }

        public int PassedCount { get; private set; }

        public int FailedCount { get; private set; }

        /// <summary>
        /// "pass" or "fail", as the metadata of a report holds it.
        /// </summary>
        public string Result()
        {
            return FailedCount == 0 ? "pass" : "fail";
        }

        /// <summary>
        /// The counts, e.g. "3 passed, 1 failed".
        /// </summary>
        public string DetailedResult()
        {
            var parts = new List<string>();
            if (PassedCount > 0 || FailedCount == 0)
            {
                parts.Add(PassedCount.ToString(CultureInfo.InvariantCulture) + " passed");
            }
            if (FailedCount > 0)
            {
                parts.Add(FailedCount.ToString(CultureInfo.InvariantCulture) + " failed");
            }
            return string.Join(", ", parts);
        }
    }
}
