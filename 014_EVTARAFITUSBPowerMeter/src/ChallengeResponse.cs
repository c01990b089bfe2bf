using System;

namespace EVTARA.FIT.USBPowerMeter
{
    /// <summary>
    /// Class to handle unlocking MP-Series devices.
    /// Serial Number is required by OPM device adapter to unlock a device.
    /// Not thread safe - requires outside protection.
    /// </summary>
    class ChallengeResponse
    {
        private static byte[] _SerialNumber;    // when device adapter has unlocked it, it will set this property.

        /// <summary>
        /// Gives this class the deivce serial number so it can build an unlock response.
        /// </summary>
        /// <param name="bytes">The device serial number in bytes.</param>
        public static void SetSerialNo(byte[] bytes)
        {
            _SerialNumber = bytes;
        }

        /// <summary>
        /// Builds the unlock response to the challenge bytes passed to use in "Get Unlock Challenge."
        /// </summary>
        /// <param name="challenge">The bytes returned from issuing a "Get Unlock Challenge" command.</param>
        /// <returns>The bytes that should be passed to the unlock command.</returns>
        public static byte[] BuildResponse(byte[] challenge)
        {
            if (_SerialNumber == null)
            {
                return new byte[7];
            }

            byte[] temp = new byte[4];
            Array.Copy(challenge, 0, temp, 0, 4);

            byte[] data = new byte[7];

            for (int i = 7; i > 0; --i)
            {
                byte tmp = temp[i % 4];
                data[7 - i] = (byte)(tmp ^ _SerialNumber[i - 1]);
            }
            // Swap first byte with last byte
            byte c = data[0];
            data[0] = data[6];
            data[6] = c;

            return data;
        }
    }
}
