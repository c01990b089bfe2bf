/*
 * Converts meter values to and from raw byte buffers and stores one optical power meter reading
 * with several ways to persist it. OPMMessageUtils reads and writes 16-bit integers high byte
 * first, and decimals as three bytes: a sign flag, the whole part and the hundredths. OPMRecord is
 * filled either by its field constructor or by one of two readers. The SerializationInfo reader is
 * versioned, and the BinaryReaderEx reader must read fields in exactly the order FASTSerialize
 * writes them. SerializeAsFC2XML only writes, emitting a subset of fields as XML elements.
 */
using EVTARA.FIT.DotNetCommons;
using EVTARA.FIT.DotNetCommons.Collections;
using EVTARA.FIT.SST.FFOS;
using System;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Formatters.Binary;
using System.Text;
using System.Globalization;
using System.Xml;

namespace EVTARA.FIT.USBPowerMeter
{
    #region Common Utility Functions

    internal static class OPMMessageUtils
    {
        /// <summary>
        /// Only the exact value 1 counts as true; 0, 2 or any other byte gives false.
        /// </summary>
        public static bool ReadBool(byte val)
        {
            return val == 1;
        }

        /// <summary>
        /// Reads the byte at index as the high half, so bytes 0x01, 0x02 give 258; the cast to
        /// Int16 makes a high byte of 0x80 or more negative.
        /// </summary>
        public static Int16 ReadInt16(byte[] data, int index)
        {
            return (Int16)((data[index] << 8) + data[index + 1]);
        }

        /// <summary>
        /// BitConverter follows machine byte order, so on a little-endian machine b[1] is the high
        /// byte and the result is written high byte first, matching ReadInt16.
        /// </summary>
        public static void WriteInt16(Int16 s, byte[] data, int index)
        {   
            byte[] b = BitConverter.GetBytes(s);            
            data[index] = b[1];
            data[index + 1] = b[0];
        }

        /// <summary>
        /// Three bytes hold the sign (0 means positive), the whole part and the hundredths; bytes
        /// 1, 12, 5 format to "-12.05" and parse to -12.05. The invariant culture keeps the dot as
        /// decimal separator on any locale.
        /// </summary>
        public static double ReadDouble(byte[] data, int index)
        {
            String d = String.Format(CultureInfo.InvariantCulture, "{0}{1}.{2:D2}",
                                     (data[index] == 0 ? "" : "-"),
                                     data[index + 1],
                                     data[index + 2]);

            return Convert.ToDouble(d, CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// Scales to hundredths and truncates toward zero: -12.057 becomes -1205, so the flag byte
        /// is 1, left is 12 and right is 5, which ReadDouble turns back into -12.05. Whole parts
        /// only round-trip below 256, because each part is cast to a byte.
        /// </summary>
        public static void WriteDouble(double d, byte[] data, int index)
        {
            bool negative = false;
            int tmp = (int)(d * 100);

            if (tmp < 0)
            {
                negative = true;
                tmp *= -1;
            }

            byte left = (byte)(tmp / 100);
            byte right = (byte)(tmp % 100);

            data[index] = negative ? (byte)1 : (byte)0;
            data[index + 1] = left;
            data[index + 2] = right;
        }
    }

    #endregion

    /// <summary>
    /// One reading with its wavelength, frequency, mode flags, reference, limit and device
    /// identity; CurVersion is written with the ISerializable form so that newer streams can be
    /// refused.
    /// </summary>
    [Serializable]
    public class OPMRecord : IReadingValues, ISerializable, IFASTSerializable
    {
        public static readonly Version CurVersion = new Version("1.0");

        #region Public Properties

        public double Reading { get; private set; }
        
        public int Wavelength { get; private set; }

        public int Frequency { get; private set; }

        public bool IsAutoWavelength { get; private set; }

        public bool IsRefMode { get; private set; }

        public bool IsWattsMode { get; private set; }

        public bool IsThresholdExceeded { get; private set; }

        public ReadingValueType ReadingType { get; private set; }

        public double ResistorValue { get; private set; }

        public double Temperature { get; private set; }

        public IPropertyBag AuxInfo { get; private set; }        

        public DateTime TimeStamp { get; private set; }

        public String Units { get; private set; }

        public double Reference { get; private set; }

        public double Limit { get; private set; }

        public String Model { get; private set; }

        public String DeviceId { get; private set; }                

        public string Notes { get; set; }        

        /// <summary>
        /// Returns null when MiscUtils.IsNaN reports Limit as NaN; otherwise the reading passes
        /// only when strictly above Limit, so a reading equal to the limit fails.
        /// </summary>
        public bool? Pass
        {
            get
            {
                if (!MiscUtils.IsNaN(Limit))
                    return Reading > Limit;
            
                return null;
            }
                
        }

        #endregion

        #region Locals
        
        /// <summary>
        /// Starts at CurVersion, is replaced by the stored version on deserialization and is
        /// written back unchanged by GetObjectData.
        /// </summary>
        Version version = CurVersion;
        
        #endregion


        /// <summary>
        /// Leaves all readings at their defaults but gives AuxInfo an empty bag so callers can add
        /// properties without a null check.
        /// </summary>
        public OPMRecord()
        {
          AuxInfo = new PropertyBag();
        }

        /// <summary>
        /// IsRefMode is set when Units equals "DB" ignoring case. IsThresholdExceeded is true when
        /// the reading is below the limit. ResistorValue and Temperature are always zero here.
        /// </summary>
        public OPMRecord(DateTime timeStamp, double reading, string units, double reference, double limit, int wave, int freq, bool autoMode, string model, string devId, ReadingValueType readingType = ReadingValueType.Unknown)
        {
            TimeStamp = timeStamp;
            Wavelength = wave;
            Frequency = freq;
            Reading = reading;
            Units = units;
            IsAutoWavelength = autoMode;
            IsRefMode = String.Compare(Units, "DB", true) == 0;
            IsThresholdExceeded = Reading < limit;
            ResistorValue = 0;
            Temperature = 0;
            ReadingType = readingType;
            Reference = reference;
            Model = model;
            DeviceId = devId;
            Limit = limit;

            AuxInfo = new PropertyBag();
        }

        public override string ToString()
        {            
            return String.Format("{0}\t{1}\t{2}\t{3}\t{4}", TimeStamp, Wavelength, Frequency, Reading, Units);
        }

        #region ISerializer 

        /// <summary>
        /// A stored version higher than CurVersion throws before any field is read, with the
        /// current and incompatible versions in the exception's Data; equal or lower versions are
        /// read field by field by name.
        /// </summary>
        protected OPMRecord(SerializationInfo info, StreamingContext context)
        {
            version = info.GetValue("Version", typeof(Version)) as Version;

            if (version > CurVersion)
            {
                Exception ex = new Exception("IncompatibleFormatVersion");
                ex.Data["FormattedType"] = typeof(OPMRecord);
                ex.Data["CurrentVersion"] = CurVersion;
                ex.Data["IncompatibleVersion"] = version;
                throw ex;
            }

            Reading = info.GetDouble("Reading");
            Wavelength = info.GetInt32("Wavelength");
            Frequency = info.GetInt32("Frequency");
            IsAutoWavelength = info.GetBoolean("IsAutoWavelength");
            IsRefMode = info.GetBoolean("IsRefMode");
            IsThresholdExceeded = info.GetBoolean("IsThresholdExceeded");
            ReadingType = (ReadingValueType)info.GetInt32("ReadingType");
            ResistorValue = info.GetDouble("ResistorValue");
            Temperature = info.GetDouble("Temperature");
            AuxInfo = info.GetValue("AuxInfo", typeof(IPropertyBag)) as IPropertyBag;
            TimeStamp = info.GetDateTime("TimeStamp");
            Units = info.GetString("Units");
            Reference = info.GetDouble("Reference");
            Limit = info.GetDouble("Limit");
            Model = info.GetString("Model");
            DeviceId = info.GetString("DeviceId");
		    Notes = info.GetString("Notes");
        }

        /// <summary>
        /// Writes the same names the deserialization constructor reads; a renamed or missing key
        /// makes that constructor fail on lookup.
        /// </summary>
        public void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            info.AddValue("Version", version);
            info.AddValue("Reading", Reading);
            info.AddValue("Wavelength", Wavelength);
            info.AddValue("Frequency", Frequency);
            info.AddValue("IsAutoWavelength", IsAutoWavelength);
            info.AddValue("IsRefMode", IsRefMode);
            info.AddValue("IsThresholdExceeded", IsThresholdExceeded);
            info.AddValue("ReadingType", (int)ReadingType);
            info.AddValue("ResistorValue", ResistorValue);
            info.AddValue("Temperature", Temperature);
            info.AddValue("AuxInfo", AuxInfo);
            info.AddValue("TimeStamp", TimeStamp);
            info.AddValue("Units", Units);
            info.AddValue("Reference", Reference);
            info.AddValue("Limit", Limit);
            info.AddValue("Model", Model);
            info.AddValue("DeviceId", DeviceId);
            info.AddValue("Notes", Notes);
        }

        /// <summary>
        /// Writes one PowerMeterReading element and omits Units, ResistorValue, Temperature and
        /// AuxInfo. The F2 numbers follow the current culture. A null Pass is written as an empty
        /// string, and "u" prints TimeStamp in sortable form without converting it to UTC.
        /// </summary>
        public void SerializeAsFC2XML(XmlWriter xmlWriter)
        {
            xmlWriter.WriteStartElement("PowerMeterReading");
            xmlWriter.WriteElementString("Reading", Reading.ToString("F2"));
            xmlWriter.WriteElementString("Wavelength", Wavelength.ToString());
            xmlWriter.WriteElementString("Frequency", Frequency.ToString());
            xmlWriter.WriteElementString("DeviceId", DeviceId);
            xmlWriter.WriteElementString("IsAutoWavelength", IsAutoWavelength.ToString());
            xmlWriter.WriteElementString("IsRefMode", IsRefMode.ToString());
            xmlWriter.WriteElementString("IsThresholdExceeded", IsThresholdExceeded.ToString());
            xmlWriter.WriteElementString("Limit", Limit.ToString("F2"));
            xmlWriter.WriteElementString("Model", Model);
            xmlWriter.WriteElementString("Notes", Notes);
            xmlWriter.WriteElementString("Pass", Pass.ToString());
            xmlWriter.WriteElementString("ReadingType", ReadingType.ToString());
            xmlWriter.WriteElementString("Reference", Reference.ToString("F2"));
            xmlWriter.WriteElementString("TimeStamp", TimeStamp.ToString("u"));
            xmlWriter.WriteEndElement();
        }

        /// <summary>
        /// Reads fields in the order FASTSerialize writes them, with no version check. A true flag
        /// means no AuxInfo was stored, so an empty PropertyBag is created; a stored bag must be a
        /// PropertyBag or the cast throws.
        /// </summary>
        public OPMRecord(BinaryReaderEx reader)
        {
            Reading = reader.ReadDouble();
            Wavelength = reader.ReadInt32();
            Frequency = reader.ReadInt32();
            IsAutoWavelength = reader.ReadBoolean();
            IsRefMode = reader.ReadBoolean();
            IsThresholdExceeded = reader.ReadBoolean();
            ReadingType = (ReadingValueType)reader.ReadInt32();
            ResistorValue = reader.ReadDouble();
            Temperature = reader.ReadDouble();
            // The flag is true for "no data", not "has data", as FASTSerialize writes it.
            Boolean isNull = reader.ReadBoolean();

            if (!isNull)
            {
                AuxInfo = (PropertyBag)new BinaryFormatter() { Binder = new MappedSerializationBinder() }.Deserialize(reader.BaseStream);
            }
            else
                AuxInfo = new PropertyBag();
            
            TimeStamp = reader.ReadDateTime();
            Units = reader.ReadString();
            Reference = reader.ReadDouble();
            Limit = reader.ReadDouble();
            Model = reader.ReadString();
            DeviceId = reader.ReadString();
            Notes = reader.ReadString();
        }
 
        /// <summary>
        /// Writes no version, so any change to field order or type here must be mirrored in the
        /// BinaryReaderEx constructor.
        /// </summary>
        public void FASTSerialize(BinaryWriterEx writer)
        {
            writer.Write(Reading);
            writer.Write(Wavelength);
            writer.Write(Frequency);
            writer.Write(IsAutoWavelength);
            writer.Write(IsRefMode);
            writer.Write(IsThresholdExceeded);
            writer.Write((int)ReadingType);
            writer.Write(ResistorValue);
            writer.Write(Temperature);

            // A null bag and an empty bag both write only the flag, so either one reads back as a
            // new empty PropertyBag.
            bool isNull = AuxInfo == null || AuxInfo.PropertyCount == 0;
            writer.Write(isNull);

            if (!isNull)
            {
                // AuxInfo goes straight into the underlying stream between the flag and TimeStamp,
                // so the reader must consume exactly this object before reading on.
                new BinaryFormatter().Serialize(writer.BaseStream, AuxInfo);
            }

            writer.Write(TimeStamp);
            writer.Write(Units);
            writer.Write(Reference);
            writer.Write(Limit);
            writer.Write(Model);
            writer.Write(DeviceId);
            writer.Write(Notes);
        }

        #endregion
    }

    /// <summary>
    /// Plain holder for the address, controller ID and firmware version and build strings, with no
    /// checks on the values.
    /// </summary>
    public class PowerChekBTModuleInfo
    {
        public String DeviceAddress { get; set; }
        public String ControllerID { get; set; }
        public String FirmwareVersion { get; set; }
        public String FirmwareBuild { get; set; }
    }
    
}
