/*
 * Holds inspection limits: two whole-fiber maximums and a list of per-zone limit sets, created
 * empty so zones can be added at once.
 */
using System.Collections.Generic;
using System.Xml.Serialization;

namespace EVTARA.FIT.SmartClassFiber
{
    public class SCFInspectionCriteria
    {
        public SCFInspectionCriteria()
        {
            Zones = new List<SCFInspectionZone>();
        }

        public double MaxCoreSaturationPercent { get; set; }
        public double MaxEpoxyRingGap { get; set; }
        public IList<SCFInspectionZone> Zones { get; private set; }
    }
}
