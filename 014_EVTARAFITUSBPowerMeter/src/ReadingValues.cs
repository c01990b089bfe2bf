using System;
using System.Diagnostics.CodeAnalysis;
using System.Runtime.Serialization;
using EVTARA.FIT.DotNetCommons.Collections;

namespace EVTARA.FIT.USBPowerMeter
{

    /// <summary>
    /// Class to encapsulate a measurement.
    /// </summary>
    [Serializable]
    public class ReadingValues : ISerializable, IReadingValues
    {
        public static readonly Version CurVersion = new Version("1.2");
        private Version version = CurVersion;

        public ReadingValues()
        {
            ReadingType = ReadingValueType.Invalid;
            AuxInfo = new PropertyBag();
        }

        [SuppressMessage("Microsoft.Design", "CA1062:Validate arguments of public methods", MessageId = "0")]
        public ReadingValues(IReadingValues source, double newValue, bool isRefMode, bool isWattsMode)
        {
            Frequency = source.Frequency;
            IsAutoWavelength = source.IsAutoWavelength;
            IsRefMode = isRefMode;
            IsWattsMode = isWattsMode;
            IsThresholdExceeded = source.IsThresholdExceeded;
            Reading = newValue;
            ResistorValue = source.ResistorValue;
            Temperature = source.Temperature;
            Wavelength = source.Wavelength;
            ReadingType = source.ReadingType;

            PropertyBag bag = new PropertyBag();
            bag.CopyFrom(source.AuxInfo);
            AuxInfo = bag;
        }

        private void DetermineReadingType(double deviceVersion, DeviceType deviceType)
        {
            ReadingType = ReadingValueType.Valid;

            if (IsAutoWavelength && Frequency == 0)
            {
                ReadingType = ReadingValueType.Invalid;
                return;
            }

            if(deviceType == DeviceType.MP_60 || deviceType == DeviceType.MP_80)
            {
                if (IsHighPowerDevice(deviceType))
                {
                    if (Reading >= 23.0)
                        ReadingType = ReadingValueType.High;
                    else if ((Wavelength <= 1100 && Reading < -40.0) ||
                        (Wavelength > 1100 && Reading < -45.0))
                        ReadingType = ReadingValueType.Low;
                }
                else
                {
                    if (Reading >= 10.0)
                        ReadingType = ReadingValueType.High;
                    else if ((Wavelength <= 1100 && Reading < -55.0) ||
                        (Wavelength > 1100 && Reading < -60.0))
                        ReadingType = ReadingValueType.Low;
                }
            }
            else
            {
                if (Reading >= 99)
                    ReadingType = ReadingValueType.High;
                else if (Reading <= -99)
                    ReadingType = ReadingValueType.Low;
            }
        }

        /// <summary>
        /// Translate info from any type for values to a ReadingValueType.
        /// The purpose of this is to share the logic that determines what the
        /// reading type is based on reading value and other properties, in
        /// subclasses of ReadingValues.
        /// </summary>
        public static ReadingValueType DetermineReadingType(IReadingValues values, DeviceType deviceType)
        {
            ReadingValueType retVal = ReadingValueType.Valid;

            if(values.IsAutoWavelength)
            {
                if(values.Frequency == 0)
                {
                    retVal = ReadingValueType.Invalid;
                    return retVal;
                }
                else if(deviceType == DeviceType.PowerChek && values.Wavelength == -1)
                {
                    retVal = ReadingValueType.Invalid;
                    return retVal;
                }
            }

            if (deviceType == DeviceType.MP_60 || deviceType == DeviceType.MP_80)
            {
                if (IsHighPowerDevice(deviceType))
                {
                    if (values.Reading >= 23)
                        retVal = ReadingValueType.High;
                    else if ((values.Wavelength <= 1100 && values.Reading < -40.0) ||
                        (values.Wavelength > 1100 && values.Reading < -45.0))
                        retVal = ReadingValueType.Low;
                }
                else
                {
                    if (values.Reading >= 10)
                        retVal = ReadingValueType.High;
                    else if ((values.Wavelength <= 1100 && values.Reading < -55.0) ||
                        (values.Wavelength > 1100 && values.Reading < -60.0))
                        retVal = ReadingValueType.Low;
                }
            }
            else
            {
                if (values.Reading >= 99)
                    retVal = ReadingValueType.High;
                else if (values.Reading <= -99)
                    retVal = ReadingValueType.Low;
            }

            return retVal;
        }

        private static bool IsHighPowerDevice(DeviceType deviceType)
        {
            return (deviceType >= DeviceType.MP_80 && deviceType <= DeviceType.RemoraHP) || (deviceType == DeviceType.HP3_80);
        }

        /// <summary>
        /// The measured reading in dBm.
        /// </summary>
        public double Reading { get; internal set; }
        /// <summary>
        /// The frequency of the laser. (0, if auto-wavelength isn't enabled).
        /// </summary>
        public int Frequency { get; internal set; }
        /// <summary>
        /// The wavelength of the laser. (0, if auto-wavelength is enabled, -1 for a reference calibration).
        /// </summary>
        public int Wavelength { get; internal set; }
        /// <summary>
        /// Whether the device was in calibration mode when the value was measured.
        /// </summary>
        public bool IsRefMode { get; internal set; }
        /// <summary>
        /// Whether we're in Watts mode or not.
        /// </summary>
        public bool IsWattsMode { get; internal set; }
        /// <summary>
        /// Whether the device was in auto-wavelength mode when the value was measured.
        /// </summary>
        public bool IsAutoWavelength { get; internal set; }
        /// <summary>
        /// Whether the threshold had been exceeded when the value was measured; otherwise false.
        /// </summary>
        public bool IsThresholdExceeded { get; internal set; }
        /// <summary>
        /// The temperature of the device at time of measurement.
        /// </summary>
        public double Temperature { get; internal set; }
        /// <summary>
        /// The transimpedance resistor value. The actual value is the returned value divided by 1000.
        /// </summary>
        public double ResistorValue { get; internal set; }
        /// <summary>
        /// The determined reading type, based on the reading conditions.
        /// </summary>
        public ReadingValueType ReadingType { get; internal set; }
        /// <summary>
        /// Any auxilary information that the device supports as string name/value pairs.
        /// </summary>
        public IPropertyBag AuxInfo { get; private set; }

        #region Serialization

        /// <summary>
        /// Deserialization constructor.
        /// </summary>
        [SuppressMessage("Microsoft.Design", "CA1062:Validate arguments of public methods", MessageId = "0", Justification = "Standard implementation of ISerializable")]
        [SuppressMessage("Usage", "CA2238:Implementations of ISerializable must have serialization constructor", MessageId = "ReadingValues.#ctor(System.Runtime.Serialization.SerializationInfo,System.Runtime.Serialization.StreamingContext)", Justification = "Serialization ctor below")]
        protected ReadingValues(SerializationInfo info, StreamingContext context)
            : this()
        {
            version = info.GetValue("Version", typeof(System.Version)) as System.Version;
            if (version > CurVersion)
            {
                var ex = new Exception("IncompatibleFormatVersion");
                ex.Data["FormattedType"] = typeof(ReadingValues);
                ex.Data["CurrentVersion"] = CurVersion;
                ex.Data["IncompatibleVersion"] = version;
                throw ex;
            }

            Reading = info.GetDouble("Reading");
            Frequency = info.GetInt32("Frequency");
            Wavelength = info.GetInt32("Wavelength");
            IsRefMode = info.GetBoolean("IsRefMode");
            IsAutoWavelength = info.GetBoolean("IsAutoWavelength");
            IsThresholdExceeded = info.GetBoolean("IsThresholdExceeded");
            Temperature = info.GetDouble("Temperature");
            ResistorValue = info.GetDouble("ResistorValue");
            ReadingType = (ReadingValueType)info.GetInt32("ReadingType");

            if(version >= new Version("1.1"))
            {
                AuxInfo = info.GetValue("AuxInfo", typeof(PropertyBag)) as IPropertyBag;
            }
            else
            {
                AuxInfo = new PropertyBag();
            }
            if(version >= new Version("1.2"))
            {
                IsWattsMode = info.GetBoolean("IsWattsMode");
            }
        }

        /// <summary>
        /// Copies the members of the class into a serialization bin.
        /// </summary>
        public void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            info.AddValue("Version", version);
            info.AddValue("Reading", Reading);
            info.AddValue("Frequency", Frequency);
            info.AddValue("Wavelength", Wavelength);
            info.AddValue("IsRefMode", IsRefMode);
            info.AddValue("IsWattsMode", IsWattsMode);
            info.AddValue("IsAutoWavelength", IsAutoWavelength);
            info.AddValue("IsThresholdExceeded", IsThresholdExceeded);
            info.AddValue("Temperature", Temperature);
            info.AddValue("ResistorValue", ResistorValue);
            info.AddValue("ReadingType", (int)ReadingType);
            info.AddValue("AuxInfo", AuxInfo);
        }

        #endregion
    }
}
