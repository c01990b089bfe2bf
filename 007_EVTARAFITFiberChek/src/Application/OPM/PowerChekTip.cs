using EVTARA.FIT.USBPowerMeter;

namespace EVTARA.FIT.FiberChek.Application.OPM
{
    /// <summary>
    /// A PowerChek tip being edited in the tips setup: its name and offset, and those it had on the device
    /// (none for a tip added in the setup).
    /// </summary>
    public class PowerChekTip
    {
        public PowerChekTip()
        {
        }

        public PowerChekTip(string name, float offset)
        {
            Name = OriginalName = name;
            Offset = OriginalOffset = offset;
        }

        public PowerChekTip(StoredTip tip)
            : this(tip.Name, tip.Offest)
        {
        }

        public string Name { get; set; }

        public float Offset { get; set; }

        public string OriginalName { get; private set; }

        public float OriginalOffset { get; private set; }

        public bool HasChanges
        {
            get { return Name != OriginalName || Offset != OriginalOffset; }
        }

        public StoredTip ToStoredTip()
        {
            return new StoredTip(Name, Offset);
        }
    }
}
