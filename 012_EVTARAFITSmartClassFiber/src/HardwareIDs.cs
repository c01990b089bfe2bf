/*
 * Groups fixed hardware identifiers into named read-only sets, one per device family. A combined
 * set joins every family. All arrays are built once, when the type is first initialized.
 */
using System.Linq;
using EVTARA.FIT.DotNetCommons.Collections;
using EVTARA.FIT.Devices;

namespace EVTARA.FIT.SmartClassFiber
{
    public static class HardwareIDs
    {
        /// <summary>
        /// Dolphin's two entries and Orca's first take only two numbers. Every other entry also
        /// passes the string "MI_00".
        /// </summary>
        public static readonly ReadOnlyArray<HardwareID> Dolphin = new ReadOnlyArray<HardwareID>(new HardwareID[] { new HardwareID(1003, 24857), new HardwareID(5518, 8193) }, true);
        public static readonly ReadOnlyArray<HardwareID> Orca = new ReadOnlyArray<HardwareID>(new HardwareID[] { new HardwareID(5518, 8208), new HardwareID(5518, 8209, "MI_00") }, true);
        public static readonly ReadOnlyArray<HardwareID> Sturgeon = new ReadOnlyArray<HardwareID>(new HardwareID[] { new HardwareID(5518, 8210, "MI_00") }, true);
        public static readonly ReadOnlyArray<HardwareID> Tantor = new ReadOnlyArray<HardwareID>(new HardwareID[] { new HardwareID(5518, 8194, "MI_00") }, true);
        public static readonly ReadOnlyArray<HardwareID> Pacu = new ReadOnlyArray<HardwareID>(new HardwareID[] { new HardwareID(5518, 8195, "MI_00") }, true);
        public static readonly ReadOnlyArray<HardwareID> Sidewinder = new ReadOnlyArray<HardwareID>(new HardwareID[] { new HardwareID(5518, 8196, "MI_00") }, true);
        public static readonly ReadOnlyArray<HardwareID> Argus = new ReadOnlyArray<HardwareID>(new HardwareID[] { new HardwareID(5518, 8211, "MI_00") }, true);

        /// <summary>
        /// Must stay below the family fields. Static readonly initializers run in textual order, so
        /// placed earlier, Concat would receive null arrays and throw. The joined order follows the
        /// declarations, starting with Dolphin's two entries.
        /// </summary>
        public static readonly ReadOnlyArray<HardwareID> All = new ReadOnlyArray<HardwareID>(Dolphin.Concat(Orca).Concat(Sturgeon).Concat(Tantor).Concat(Pacu).Concat(Sidewinder).Concat(Argus), true);
    }
}
