using System;

namespace EVTARA.FIT.USBPowerMeter
{
    /// <summary>
    /// Reads half precision (16-bit IEEE 754) numbers, as the PowerChek stores the tip offsets.
    /// </summary>
    internal static class Half
    {
        /// <summary>
        /// The half precision number in two bytes (little-endian) at the index.
        /// </summary>
        public static double ToHalf(byte[] value, int startIndex)
        {
            int bits = BitConverter.ToUInt16(value, startIndex);
            int exponent = (bits >> 10) & 0x1F;
            int mantissa = bits & 0x3FF;
            double magnitude;
            if (exponent == 0)
                magnitude = mantissa * Math.Pow(2, -24);
            else if (exponent == 0x1F)
                magnitude = mantissa == 0 ? double.PositiveInfinity : double.NaN;
            else
                magnitude = (1 + mantissa / 1024.0) * Math.Pow(2, exponent - 15);
            return (bits & 0x8000) != 0 ? -magnitude : magnitude;
        }
    }
}
