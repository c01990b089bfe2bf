/*
 * Adds an extension that records a report save on an ActivityMonitor under "Inspection"/"Save
 * Report", with a label built from the layout, the format and any extra properties.
 */
using System.Collections.Generic;
using EVTARA.FIT.DotNetCommons;
using EVTARA.FIT.FiberChek;

namespace EVTARA.FIT.Analytics
{
    public static class ActivityMonitorExtensions
    {
        public static void TrackSaveReport(this ActivityMonitor actMon, ReportLayout layout, int fiberCount, ReportFormat format, IDictionary<string, string> props = null)
        {
            var eventProps = new Dictionary<string, string>();
            eventProps.Add("layout", layout.ToString());
            // The fiber count is recorded only for the NFibers layout; for any other layout
            // fiberCount is ignored.
            if (layout == ReportLayout.NFibers)
            {
                eventProps.Add("count", fiberCount.ToInvariantString());
            }
            eventProps.Add("format", format.ToString());

            if (props != null)
            {
                foreach (var kvp in props)
                {
                    // Dictionary.Add throws on a repeated key, so caller properties must not reuse
                    // "layout", "format", or "count" when count was added.
                    eventProps.Add(kvp.Key, kvp.Value);
                }
            }

            actMon.TrackEvent("Inspection", "Save Report", ActivityMonitor.GetKVPLabelString(eventProps));
        }
    }
}
