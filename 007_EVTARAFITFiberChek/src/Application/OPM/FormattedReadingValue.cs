/*
 * Turns a power meter reading into display strings for reading, units, wavelength and frequency,
 * plus an optional pass flag taken from the reading's AuxInfo. The single-argument constructor
 * shows the reading in dB or dBm with three decimals. The PowerUnits constructor converts to
 * milliwatts when mW is requested, rescales to W, µW, nW or pW, and formats through
 * FormatValidReading. FormatReading applies the same conversion to other values using the units
 * stored by that constructor, and Source keeps the wrapped reading.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;

using EVTARA.FIT.USBPowerMeter;

namespace EVTARA.FIT.FiberChek.Application.OPM
{
    /// <summary>
    /// Represents a formatted <see cref="IReadingValues"/>.
    /// </summary>
    public class FormattedReadingValue
    {
        /// <summary>
        /// Set only by the PowerUnits constructor; the other constructors leave the enum's default
        /// value, which FormatReading then uses.
        /// </summary>
        private PowerUnits _actualUnits;

        public FormattedReadingValue(IReadingValues source)
        {
            // Valid readings use three decimals, e.g. -12.3456 becomes "-12.346"; Unknown shows
            // "???" and any other type shows its enum name.
            if (source.ReadingType == ReadingValueType.Valid)
            {
                this.Reading = source.Reading.ToString("f3", CultureInfo.InvariantCulture);
            }
            else if (source.ReadingType == ReadingValueType.Unknown)
            {
                this.Reading = "???";
            }
            else
            {
                this.Reading = source.ReadingType.ToString();
            }

            this.Units = (source.IsRefMode) ? "dB" : "dBm";

            this.Wavelength = source.Wavelength.ToString(CultureInfo.InvariantCulture);
            // Every frequency is shown in Hz here, e.g. 2000 becomes "2000 Hz", unlike the kHz
            // cases of the PowerUnits constructor.
            this.Frequency = string.Format(CultureInfo.InvariantCulture, "{0:f0} Hz", source.Frequency);
            this.Source = source;

            // Passes stays null when AuxInfo has no "Passes" entry, so callers can tell a missing
            // verdict from false.
            if (source.AuxInfo.HasProperty("Passes"))
            {
                Passes = source.AuxInfo.GetBool("Passes");
            }
        }

        /// <summary>
        /// Gets the source item wrapped by this instance.
        /// </summary>
        public IReadingValues Source
        {
            get;
            private set;
        }

        /// <summary>
        /// Leaves every string empty and gives Source a new ReadingValues so Source is not null;
        /// Passes stays null and IsAutoDetected false.
        /// </summary>
        public FormattedReadingValue()
        {
            this.Wavelength = this.Frequency = this.Units = this.Reading = string.Empty;
            this.Source = new ReadingValues();
        }

        public FormattedReadingValue(IReadingValues source, PowerUnits units)
        {
            _actualUnits = units;
            this.Units = units.ToString();
            // Disabled readings show "----" but keep Units as the requested unit name; Unknown and
            // the other non-valid types clear Units instead.
            if (source.ReadingType == ReadingValueType.Disabled)
            {
                this.Reading = "----";
            }
            else if (source.ReadingType == ReadingValueType.Valid)
            {
                // For mW the dB value becomes milliwatts and is rescaled, e.g. -25 gives about
                // 0.0031623 mW, then 3.1623 µW, shown as "3.16" with Units "µW".
                double reading = ConvertRawPowerReading(source.Reading, units);
                if (units == PowerUnits.mW)
                {
                    string scaledUnits;
                    GetScaledWatts(reading, out reading, out scaledUnits);
                    this.Units = scaledUnits;
                }

                this.Reading = FormatValidReading(reading);
            }
            else
            {
                if (source.ReadingType == ReadingValueType.Unknown)
                {
                    this.Reading = "???";
                }
                else
                {
                    this.Reading = source.ReadingType.ToString();
                }

                this.Units = string.Empty;
            }

            // Frequencies other than 0, 270, 1000 and 2000 match no case and leave Frequency null;
            // 1000 becomes "1 kHz" and 2000 "2 kHz".
            switch (source.Frequency)
            {
                case 0:
                    this.Frequency = string.Empty;
                    break;
                case 270:
                    this.Frequency = string.Format(CultureInfo.InvariantCulture, "{0:f0} Hz", source.Frequency);
                    break;
                case 1000:
                case 2000:
                    this.Frequency = string.Format(CultureInfo.InvariantCulture, "{0:f0} kHz", source.Frequency / 1000);
                    break;
            }

            // Runs after the switch, so "Auto" replaces any frequency text whenever the reading is
            // auto-wavelength, whatever its type.
            if (source.IsAutoWavelength)
            {
                this.Frequency = "Auto";
            }

            if (source.ReadingType == ReadingValueType.Disabled)
            {
                this.Wavelength = "----";
            }
            else
            {
                // This constructor formats the wavelength with the installed UI culture, while the
                // first one uses the invariant culture.
                this.Wavelength = source.Wavelength.ToString(CultureInfo.InstalledUICulture);
            }

            // True only for auto-wavelength readings that are not disabled, even though Frequency
            // shows "Auto" for disabled ones too.
            this.IsAutoDetected = source.ReadingType != ReadingValueType.Disabled && source.IsAutoWavelength;
            this.Source = source;

            if (source.AuxInfo.HasProperty("Passes"))
            {
                Passes = source.AuxInfo.GetBool("Passes");
            }
        }

        public string Reading
        {
            get;
            private set;
        }

        public string Units
        {
            get;
            private set;
        }

        public string Wavelength
        {
            get;
            private set;
        }

        /// <summary>
        /// Gets the frequency in Hz/kHz
        /// </summary>
        public string Frequency
        {
            get;
            private set;
        }

        public bool IsAutoDetected
        {
            get;
            private set;
        }

        public bool? Passes
        {
            get;
            private set;
        }

        /// <summary>
        /// Returns a formatted string of the power reading given a format string.
        /// </summary>
        public string FormatReading(double value, string formatString)
        {
            // The value is taken in the same scale as Source.Reading and converted with the stored
            // units; for mW the new unit name is discarded, so the result can be in a different
            // scale from Units, e.g. Units "µW" while the value scales to nW.
            value = ConvertRawPowerReading(value, _actualUnits);
            if (_actualUnits == PowerUnits.mW)
            {
                string scaledUnits;
                GetScaledWatts(value, out value, out scaledUnits);
            }

            // Which branch runs depends on Source's ReadingType, not on the value; an Unknown
            // reading returns "Unknown" here rather than "???".
            if (this.Source.ReadingType == ReadingValueType.Valid)
            {
                return value.ToString(formatString, CultureInfo.InvariantCulture);
            }
            else if (this.Source.ReadingType == ReadingValueType.Disabled)
            {
                return "----";
            }
            else
            {
                return this.Source.ReadingType.ToString();
            }
        }

        /// <summary>
        /// Magnitudes of 100 or more get one decimal and the rest two, e.g. 123.456 gives "123.5"
        /// and -99.994 gives "-99.99".
        /// </summary>
        protected virtual string FormatValidReading(double value)
        {
            if (Math.Abs(value) >= 100)
            {
                return value.ToString(
                    "f1", CultureInfo.InvariantCulture);
            }
            else
            {
                return value.ToString(
                    "f2", CultureInfo.InvariantCulture);
            }
        }

        /// <summary>
        /// Scales watts by a factor of ten to the nearest 3rd power.  Units
        /// are updated as defined by the SI system (ex. returns 'mW' instead of 'W/1000').
        /// </summary>
        /// <param name="readingmW">Value in milliwatts</param>
        /// <param name="readingScaled">Double that gets set to the scaled power readingValue</param>
        /// <param name="units">
        /// Output value that contains the correct units based on the scaled value
        /// </param>
        [SuppressMessage("Microsoft.Design", "CA1720:IdentifiersShouldNotContainTypeNames", MessageId = "double", Justification = "double is a frequently used name in FIT.")]
        [SuppressMessage("Microsoft.Design", "CA1720:IdentifiersShouldNotContainTypeNames", MessageId = "float", Justification = "Double and float are frequently used names in FIT.")]
        internal static void GetScaledWatts(double readingmW, out double readingScaled, out string units)
        {
            // Below 1 mW the value is multiplied by 1000 at most three times, so 0.0000000005 mW
            // ends as 0.5 pW; zero and negative inputs go through every step and end in pW. From
            // 100 mW up it becomes W, e.g. 250 mW gives 0.25 W; values in [1, 100) stay in mW.
            readingScaled = readingmW;
            units = "mW";  // default result
            if (readingScaled < 1)
            {
                readingScaled *= 1000;
                units = "µW";
                if (readingScaled < 1)
                {
                    readingScaled *= 1000;
                    units = "nW";
                    if (readingScaled < 1)
                    {
                        readingScaled *= 1000;
                        units = "pW";
                    }
                }
            }
            else if (readingScaled >= 100)
            {
                readingScaled /= 1000;
                units = "W";
            }
        }

        /// <summary>
        /// Converts the OPM power reading to mW when mW units are requested
        /// </summary>
        [SuppressMessage("Microsoft.Design", "CA1720:IdentifiersShouldNotContainTypeNames", MessageId = "double", Justification = "Double is a frequently used name in FIT.")]
        [SuppressMessage("Design", "CA1720:IdentifiersShouldNotContainTypeNames", Justification = "Double and float are frequently used names in FIT.")]
        internal static double ConvertRawPowerReading(double value, PowerUnits units)
        {
            // Only mW triggers the dB-to-milliwatt formula 10^(value/10), e.g. 3 gives about 1.995
            // mW; all other units return the value unchanged.
            if (units > PowerUnits.dB && units == PowerUnits.mW)
            {
                value = Math.Pow(10, value / 10.0d);
            }

            return value;
        }
    }
}
