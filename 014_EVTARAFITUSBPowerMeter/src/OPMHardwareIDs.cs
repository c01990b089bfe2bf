/*
 * Declares fixed HardwareID lists for the PowerChek and Minnow device families, plus a combined
 * list, all built once in the static constructor.
 */
using System.Linq;
using EVTARA.FIT.Devices;
using EVTARA.FIT.DotNetCommons.Collections;

namespace EVTARA.FIT.USBPowerMeter
{
    public static class OPMHardwareIDs
    {
        public static readonly ReadOnlyArray<HardwareID> PowerChek;
        public static readonly ReadOnlyArray<HardwareID> Minnow;
        public static readonly ReadOnlyArray<HardwareID> All;

        static OPMHardwareIDs()
        {
            PowerChek = new ReadOnlyArray<HardwareID>(new HardwareID[]
                { new HardwareID(5518, 8226)}, true);
           
            Minnow = new ReadOnlyArray<HardwareID>(new HardwareID[]
                { new HardwareID(1003, 8211), new HardwareID(1003,12269)}, true);

            // PowerChek entries come first and Minnow entries follow, giving three entries in all.
            All = new ReadOnlyArray<HardwareID>(PowerChek.Concat(Minnow), true);
        }
    }
}
