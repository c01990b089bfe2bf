/*
 * Byte codes for the OPM firmware command set, covering readings, wavelength management,
 * thresholds, calibration, device info, unlocking and stored values. Most requests use the same
 * byte as their matching response (for example, SetAutoWaveMode and SetAutoWaveMode_Resp are both
 * 0x22), so a byte alone does not tell a request from a reply. Several bytes reappear in
 * PowerChekMessageIDs with other meanings, so a byte has to be read against the table for that
 * device.
 */
namespace EVTARA.FIT.USBPowerMeter
{
    /// <summary>
    /// Statically available enum class defined in device firmware for firmware command set.
    /// </summary>
    static class DeviceMessageIDs
    {
        public const byte BootPowerChek = 0xAA;
        public const byte BootDevice = 0x0A;
        /// <summary>
        /// Only three pairs have a response byte one above the request: GetReadingValues (0x10 to
        /// 0x11), SetWavelength (0x20 to 0x21) and GetFirmwareVer (0x70 to 0x71).
        /// </summary>
        public const byte GetReadingValues = 0x10;
        public const byte GetReadingValues_Resp = 0x11;
        public const byte SetWavelength = 0x20;
        public const byte SetWavelength_Resp = 0x21;
        /// <summary>
        /// GetWavelength, SetWavelength_Resp and GetWavelength_Resp all equal 0x21, so an incoming
        /// 0x21 cannot be matched to a set or a get by its byte.
        /// </summary>
        public const byte GetWavelength = 0x21;               // value is a single that's the returned wavelength.
        public const byte GetWavelength_Resp = 0x21;
        public const byte SetAutoWaveMode = 0x22;
        public const byte SetAutoWaveMode_Resp = 0x22;
        public const byte AddWavelength = 0x23;               // 0x23 adds device wavelength, all args in one message
        public const byte AddWavelength_Resp = 0x23;
        public const byte DelWavelength = 0x24;               // 0x24 deletes a device wavelength, arg is wavelength
        public const byte DelWavelength_Resp = 0x24;
        public const byte GetDeviceWavlengths = 0x26;             // 0x26 gets the user/device wavelengths, wavelengths returned in a byte array of 20 shorts
        public const byte GetDeviceWavlengths_Resp = 0x26;
        public const byte SetPermMode = 0x29;
        public const byte SetPermMode_Resp = 0x29;
        /// <summary>
        /// The button codes exist only as responses, with no request code defined for them.
        /// </summary>
        public const byte ButtonRelease_Resp = 0x30;
        public const byte ButtonPress_Resp = 0x31;
        public const byte SetThreshold = 0x40;
        public const byte GetThreshold = 0x41;
        public const byte GetThreshold_Resp = 0x41;
        public const byte SetDBMode = 0x42;
        public const byte SetReference = 0x43;
        /// <summary>
        /// The calibration codes run from 0x50 to 0x5F. The eight value stores take 0x51 to 0x58
        /// and the three wavelength stores take 0x5A to 0x5C, which leaves 0x59 unassigned.
        /// </summary>
        public const byte EnterCalibrationMode = 0x50;
        public const byte StoreFirstValue = 0x51;
        public const byte StoreSecondValue = 0x52;
        public const byte StoreThirdValue = 0x53;
        public const byte StoreFourthValue = 0x54;
        public const byte StoreFifthValue = 0x55;
        public const byte StoreSixthValue = 0x56;
        public const byte StoreSeventhValue = 0x57;
        public const byte StoreEightValue = 0x58;
        public const byte StoreFirstWavValue = 0x5A;
        public const byte StoreSecondWavValue = 0x5B;
        public const byte StoreThirdWavValue = 0x5C;
        public const byte HPWavCal = 0x5D;
        public const byte EndCalibration = 0x5E;
        public const byte CalSavedToEEProm = 0x5F;
        /// <summary>
        /// These three codes are private, so no code outside DeviceMessageIDs can refer to them.
        /// </summary>
        private const byte Store1490WaveValue = 0x60;
        private const byte Store1625WaveValue = 0x61;
        private const byte GetAttenuatorResult_Resp = 0x62;
        public const byte GetFirmwareVer = 0x70;
        public const byte GetFirmwareVer_Resp = 0x71;
        public const byte GetDeviceType = 0x72;
        public const byte GetDeviceType_Resp = 0x72;
        public const byte PowerLevel = 0x73;
        /// <summary>
        /// ChallengeResponse.BuildResponse uses the first four bytes of a GetUnlockChallenge reply
        /// and the serial number given to SetSerialNo to build the seven bytes meant for Unlock.
        /// </summary>
        public const byte GetSerialNumber = 0x80;
        public const byte GetSerialNumber_Resp = 0x80;
        public const byte GetUnlockChallenge = 0x81;
        public const byte GetUnlockChallenge_Resp = 0x81;
        public const byte Unlock = 0x82;
        public const byte Unlock_Resp = 0x82;
        public const byte SetSerialNumber = 0x83;
        public const byte SetSerialNumber_Resp = 0x83;
        public const byte GetStoredValueCount = 0x84;
        public const byte GetStoredValueCount_Resp = 0x84;
        public const byte ClearStoredValues = 0x85;
        public const byte ClearStoredValues_Resp = 0x85;
        public const byte GetStoredValue = 0x86;
        public const byte GetStoredValue_Resp = 0x86;
        /// <summary>
        /// RequestCalValues and ResistorCalValuesPart1 share 0x90. The calibration parts run from
        /// 0x90 to 0x98 with no gaps.
        /// </summary>
        public const byte RequestCalValues = 0x90;
        public const byte ResistorCalValuesPart1 = 0x90;
        public const byte ResistorCalValuesPart2 = 0x91;
        public const byte ResistorCalValuesPart3 = 0x92;
        public const byte ResistorCalValuesPart4 = 0x93;
        public const byte WavelengthCalValuesPart1 = 0x94;
        public const byte WavelengthCalValuesPart2 = 0x95;
        public const byte WavelengthCalValuesPart3 = 0x96;
        public const byte WavelengthCalValuesPart4 = 0x97;
        public const byte WavelengthCalValuesPart5 = 0x98;
    };
}
