namespace EVTARA.FIT.USBPowerMeter
{
    /// <summary>
    /// Enumeration of possible device types discoverable from the USBPowerMeter.
    /// </summary>
    public enum DeviceType
    {
        Unknown = 0,
        MP_60,
        VP_60,
        Baracuda,
        Remora,
        MP_80,
        VP_80,
        BaracudaHP,
        RemoraHP,
        HP3_60,
        HP3_80,
        ORCA,
        OLP87,
        PowerChek,
        CarolinaRefOPM,
        ELBCP,
        PortMaster,
        NETAA,
        PC_11A_Rev_C
    }
}
