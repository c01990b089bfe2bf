namespace EVTARA.FIT.SmartClassFiber
{
    /// <summary>
    /// A calibration (tip) stored on the device in a memory slot, as read with the "CAL n PARAM" commands.
    /// </summary>
    public class StoredCalibration
    {
        public int MemorySlot { get; set; }
        public bool Active { get; set; }
        public string Name { get; set; }
        public int SortIndex { get; set; }
        public double UMPP { get; set; }
        public double LowMagExpLive { get; set; }
        public double LowMagExpStill { get; set; }
        public double HighMagExpLive { get; set; }
        public double HighMagExpStill { get; set; }
        public int SupportedFibers { get; set; }
        public double MinFocus { get; set; }
        public double NominalFocus { get; set; }
        public bool DynamicMPP { get; set; }
        public int AutoFocusOffset { get; set; }
    }
}
