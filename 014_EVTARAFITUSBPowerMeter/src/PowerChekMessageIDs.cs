/*
 * Command bytes for the PowerChek firmware, covering readings, tip storage, reference and
 * low-limit settings, product and Bluetooth info, and frozen and stored reading events. Several
 * codes clash with DeviceMessageIDs: 0x29 is AddTip here but SetPermMode there, and 0x80 is
 * GetBluetoothStatus here but GetSerialNumber there.
 */
namespace EVTARA.FIT.USBPowerMeter
{
    /// <summary>
    /// Statically defined enum class defined in the PowerChek firmware.
    /// </summary>
    static class PowerChekMessageIDs
    {
        /// <summary>
        /// This is the same byte as DeviceMessageIDs.GetReadingValues_Resp, and no separate request
        /// code is defined here.
        /// </summary>
        public const byte GetReadingValues = 0x11;
    
        public const byte SetSelectedTip = 0x27;

        public const byte GetSelectedTip = 0x28;

        /// <summary>
        /// Only the tip add, delete and list codes and the PCBA serial, BT module and Bluetooth
        /// status queries have a _Resp constant, and each one equals its request byte.
        /// </summary>
        public const byte AddTip = 0x29;
        public const byte AddTip_Resp = 0x29;

        public const byte DeleteTip = 0x30;
        public const byte DeleteTip_Resp = 0x30;

        public const byte GetDeviceTips = 0x31;
        public const byte GetDeviceTips_Resp = 0x31;

        public const byte SetWaveRef = 0x45;
        public const byte GetWaveRef = 0x46;
        public const byte SetLowLimit = 0x47;
        public const byte GetLowLimit = 0x48;

        public const byte GetManufacturingDate = 0x74;

        public const byte GetProductInfo = 0x76;

        public const byte GetPCBASerialNumber = 0x78;
        public const byte GetPCBASerialNumber_Resp = 0x78;

        public const byte GetBTModuleInfo = 0x79;
        public const byte GetBTModuleInfo_Resp = 0x79;

        public const byte GetBluetoothStatus = 0x80;
        public const byte GetBluetoothStatus_Resp = 0x80;

        public const byte BluetoothName = 0x87;

        public const byte PowerChekScreenCal = 0xB2;

        public const byte BluetoothEnableModule = 0xAB;
        public const byte Echo = 0xAC;
        public const byte Reset = 0xAD;

        public const byte SetPowerUnits = 0x41;

        public const byte GetReadingsFrozenState = 0xC0;
        public const byte SetReadingsFrozenState = 0xC1;
        public const byte FreezeReadingEvent = 0xC2;
        public const byte StoredValueEvent = 0xC3;

        public const byte BluetoothHeartbeat = 0xB3;
    }
}
