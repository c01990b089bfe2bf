/*
 * Holds one wavelength stored on the meter with its enable flag, reference and limits, as a
 * mutable value. A new instance starts enabled with no low limit. Clone copies every setting, and
 * since all of them are numbers, flags or a string, the copy shares nothing that can change.
 * Equality and the hash both cover the same seven settings, so an instance must not be changed
 * while it is a key in a hash set or dictionary.
 */
using System;

namespace EVTARA.FIT.USBPowerMeter
{
    /// <summary>
    /// A wavelength stored on the power meter, with its reference (for dB readings) and limits.
    /// </summary>
    public class StoredWavelength : IEquatable<StoredWavelength>
    {
        public int Wavelength { get; set; }

        public bool IsEnabled { get; set; }

        public double Reference { get; set; }

        /// <summary>
        /// The lowest passing reading; NaN when there is no limit.
        /// </summary>
        public double LowLimit { get; set; }

        public string LowLimitUnit { get; set; }

        public double HighLimit { get; set; }

        public double WarningLimit { get; set; }

        public StoredWavelength()
        {
            IsEnabled = true;
            // NaN here means no low limit; Equals and GetHashCode still treat two NaN limits as
            // equal.
            LowLimit = double.NaN;
        }

        public StoredWavelength(int wavelength)
            : this()
        {
            Wavelength = wavelength;
        }

        public StoredWavelength Clone()
        {
            return (StoredWavelength)MemberwiseClone();
        }

        /// <summary>
        /// Equality overridden to compare the wavelength and all its settings.
        /// </summary>
        public bool Equals(StoredWavelength other)
        {
            // double.Equals, unlike ==, counts NaN as equal to NaN, so two wavelengths that both
            // have no low limit match; the units compare by string value, and two null units
            // match.
            return other != null && Wavelength == other.Wavelength && IsEnabled == other.IsEnabled
                && Reference.Equals(other.Reference) && LowLimit.Equals(other.LowLimit) && LowLimitUnit == other.LowLimitUnit
                && HighLimit.Equals(other.HighLimit) && WarningLimit.Equals(other.WarningLimit);
        }

        public override bool Equals(object obj)
        {
            return Equals(obj as StoredWavelength);
        }

        public override int GetHashCode()
        {
            unchecked
            {
                // Folds in each setting with the factor 31, in the order Equals checks them;
                // unchecked lets the products wrap on overflow instead of throwing, and a null
                // unit adds 0.
                int hash = Wavelength;
                hash = hash * 31 + IsEnabled.GetHashCode();
                hash = hash * 31 + Reference.GetHashCode();
                hash = hash * 31 + LowLimit.GetHashCode();
                hash = hash * 31 + (LowLimitUnit != null ? LowLimitUnit.GetHashCode() : 0);
                hash = hash * 31 + HighLimit.GetHashCode();
                hash = hash * 31 + WarningLimit.GetHashCode();
                return hash;
            }
        }
    }
}
