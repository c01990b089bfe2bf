/*
 * Holds everything an inspection needs about a fiber: its size and type, how the analysis searches
 * for defects, and the zone criteria it is judged by. A profile can be built from a profile stream
 * or file, from an imported inspection's evaluation and XML, from a device's parsed profile
 * dictionary, or as a default single-mode profile. Every persisted form goes through one binary
 * layout. First comes the rules section (magic number, format version, the scalar fields, the
 * criteria and the property bag), then the metadata. Copying, checksums and .NET serialization all
 * reuse that rules section, so WriteRulesTo and ReadRulesFrom must stay field-for-field in step.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.Serialization;
using System.Security.Cryptography;
using System.Text;
using System.Xml;

using Color = EVTARA.FIT.FiberChek.Graphix.Color;

using EVTARA.FIT.DotNetCommons;
using EVTARA.FIT.DotNetCommons.Collections;
using EVTARA.FIT.FiberChek.Evaluation;
using EVTARA.FIT.FiberChek.Microscopes;
using EVTARA.FIT.SmartClassFiber;

namespace EVTARA.FIT.FiberChek.Profiles
{
    /// <summary>
    /// An inspection profile: the fiber it is for, how the analysis looks for defects and the pass/fail
    /// criteria of its zones. Stored as a profile stream (.pro file), followed by its metadata.
    /// </summary>
    [Serializable]
    public class InspectionProfile : ISerializable, IDisposable
    {
        /// <summary>
        /// The four ASCII bytes are read back as an Int32 in the platform's byte order.
        /// ReadRulesFrom expects this exact value as the first item of the stream.
        /// </summary>
        private static readonly int _ProfileMagicNumber = BitConverter.ToInt32(Encoding.ASCII.GetBytes("ipro"), 0);
        /// <summary>
        /// Written as a double after the magic number. A reader refuses any stream with a larger
        /// value but reads equal or smaller versions with the current field layout.
        /// </summary>
        private static readonly double _ProfileVersion = 1.0;

        /// <summary>
        /// Holds extra named values such as the device handle. It is written at the end of the
        /// rules section and replaced as a whole, not merged, when a stream is read.
        /// </summary>
        private PropertyBag _propertyBag = new PropertyBag();
        /// <summary>
        /// Only changed by IncrementRevision. It is part of the rules section, so it travels with
        /// copies and changes the checksum.
        /// </summary>
        private int _revision;

        /// <summary>
        /// The version of the .NET serialization wrapper (GetObjectData and the protected
        /// constructor). It is separate from _ProfileVersion, which versions the stream layout
        /// inside it.
        /// </summary>
        public static readonly Version CurVersion = new Version("1.0");

        /// <summary>
        /// Every other constructor chains here, so Criteria and Metadata exist before any read or
        /// copy writes into them.
        /// </summary>
        private InspectionProfile()
        {
            Criteria = new InspectionCriteria();
            Metadata = new InspectionProfileMetadata(this);
        }

        /// <summary>
        /// Builds the profile an imported inspection was made with, from its evaluation and its FC2 XML.
        /// </summary>
        internal InspectionProfile(EvaluationResult evalResult, XmlDocument importXml)
            : this()
        {
            // Criteria are filled first. Elements missing from the XML make ElementText return
            // null, and the second argument of each parse helper is passed for that case. UID is
            // not set here and stays 0.
            Criteria.CopyFrom(evalResult, importXml);
            Name = ElementText(importXml, "/InspectionSummary/ProfileName");
            CoreDiameter = MiscUtils.TryParseDouble(ElementText(importXml, "/InspectionSummary/RawInspectionResult/CoreDiameterUM"), 0.0);
            CladdingDiameter = MiscUtils.TryParseDouble(ElementText(importXml, "/InspectionSummary/RawInspectionResult/CladdingDiameterUM"), 0.0);
            FerruleDirtSensitivity = MiscUtils.TryParseDouble(ElementText(importXml, "/InspectionSummary/RawInspectionResult/FerruleDirtSensitivity"), 0.0);
            FindScratches = MiscUtils.TryParseBool(ElementText(importXml, "/InspectionSummary/RawInspectionResult/FindScratches"), true);
            FindDarkScratches = MiscUtils.TryParseBool(ElementText(importXml, "/InspectionSummary/RawInspectionResult/FindDarkScratches"), false);
            MaximumNumScratches = MiscUtils.TryParseInt(ElementText(importXml, "/InspectionSummary/RawInspectionResult/MaximumScratches"), int.MaxValue);
        }

        /// <summary>
        /// Reads a profile from a profile stream.
        /// </summary>
        public InspectionProfile(Stream input)
            : this()
        {
            ReadFrom(input);
        }

        /// <summary>
        /// Reads a profile from a profile file (.pro).
        /// </summary>
        public InspectionProfile(string fileName)
            : this()
        {
            // The using block closes the file even when ReadFrom throws, for example on a wrong
            // magic number.
            using (var input = File.OpenRead(fileName))
            {
                ReadFrom(input);
            }
        }

        /// <summary>
        /// Builds a profile stored on a device from its profile file as SmartFiberFile.ParseProfileData reads it; the
        /// device's handle for it is kept in the property bag ("DEVICEHANDLE").
        /// </summary>
        internal InspectionProfile(Dictionary<string, object> profileDict, string deviceHandle)
            : this()
        {
            // A device profile gets a fresh UID each time it is built. The "unlimited" values are
            // set before the loop so that any key missing from the dictionary leaves them in
            // place.
            UID = NewUID();
            Criteria.MaxCoreSaturationPercent = double.MaxValue;
            Criteria.MaxEpoxyRingGap = double.MaxValue;
            MaximumNumScratches = int.MaxValue;
            foreach (KeyValuePair<string, object> entry in profileDict)
            {
                // Keys are lowercased before matching the ProfileKeys constants, and keys with no
                // matching case are ignored. Each cast throws if the dictionary holds a value of
                // another type.
                switch (entry.Key.ToLower())
                {
                    case ProfileKeys.profilename: Name = (string)entry.Value; break;
                    case ProfileKeys.corediam: CoreDiameter = (double)entry.Value; break;
                    case ProfileKeys.claddingdiam: CladdingDiameter = (double)entry.Value; break;
                    case ProfileKeys.findscratches: FindScratches = (bool)entry.Value; break;
                    case ProfileKeys.finddarkscratches: FindDarkScratches = (bool)entry.Value; break;
                    case ProfileKeys.maximumscratches: MaximumNumScratches = (int)entry.Value; break;
                    case ProfileKeys.maxcoresaturationpercent: Criteria.MaxCoreSaturationPercent = (double)entry.Value; break;
                    case ProfileKeys.zones:
                        // Drops zones whose "active" entry is "off" (any case). A zone with no
                        // such entry, or with a non-string value, yields null from the as-cast and
                        // is kept. Kept zones keep their original numbers as keys.
                        Criteria.CopyFrom(((Dictionary<int, Dictionary<string, object>>)entry.Value)
                            .Where(z => !"off".EqualsIgnoreCase(z.Value.Get(ProfileKeys.active) as string)).ToDictionary(z => z.Key, z => z.Value));
                        break;
                }
            }
            // Stored in the property bag, so it is written with the rules section and carried over
            // by CopyFrom and Clone.
            _propertyBag.Set("DEVICEHANDLE", deviceHandle);
        }

        /// <summary>
        /// Creates a profile for standard single-mode fiber with three zones, associated with the given microscope type.
        /// </summary>
        public static InspectionProfile NewDefaultProfile(MicroscopeType microscopeType)
        {
            var profile = new InspectionProfile();
            profile.Name = "New Profile";
            profile.UID = NewUID();
            profile.FiberType = FiberType.Simplex;
            profile.CladdingDiameter = 125;
            profile.CoreDiameter = 9;
            profile.FindScratches = true;
            profile.MaximumNumScratches = int.MaxValue;
            profile.Criteria.MaxCoreSaturationPercent = double.MaxValue;
            profile.Criteria.MaxEpoxyRingGap = double.MaxValue;
            // The zone count is set before Zones is indexed at 0 to 2 below.
            profile.Criteria.NumberOfZones = 3;
            // The zones run 0–25, 25–120 and 130–250, leaving no zone between 120 and 130.
            SetZone(profile.Criteria.Zones[0], "Core", 0, 25, Color.FromArgb(255, 0, 0));
            SetZone(profile.Criteria.Zones[1], "Cladding", 25, 120, Color.FromArgb(0, 255, 0));
            SetZone(profile.Criteria.Zones[2], "Contact", 130, 250, Color.FromArgb(0, 0, 255));
            // Marks the profile as associated with the given microscope type and as not yet saved.
            profile.Metadata.IsAssociated[microscopeType] = true;
            profile.Metadata.IsNewProfile = true;
            return profile;
        }

        #region Properties

        public string Name { get; set; }

        /// <summary>
        /// The name the profile had when it was read or last committed; null for a new profile.
        /// </summary>
        public string OriginalName { get; internal set; }

        /// <summary>
        /// Identifies the profile across stores; 0 when the file it came from had none.
        /// </summary>
        public long UID { get; private set; }

        public FiberType FiberType { get; set; }

        public double CoreDiameter { get; set; }
        public double CladdingDiameter { get; set; }

        public double FerruleDirtSensitivity { get; set; }
        public double CladdingDirtSensitivity { get; set; }
        public double CladdingChipSensitivity { get; set; }
        public double ScratchSensitivity { get; set; }

        public bool FindScratches { get; set; }
        public bool FindDarkScratches { get; set; }
        public int MaximumNumScratches { get; set; }

        /// <summary>
        /// Factory set profiles are read-only: they are viewed, never edited.
        /// </summary>
        public bool IsReadOnly { get; set; }

        public string Notes { get; set; }

        /// <summary>
        /// MD5 hash (Base64) of the password that protects the profile from edits; empty when there is none.
        /// </summary>
        public string PasswordMD5HashBase64 { get; private set; }

        public InspectionCriteria Criteria { get; private set; }

        public InspectionProfileMetadata Metadata { get; private set; }

        /// <summary>
        /// Gets a value of the profile's property bag (e.g. "DEVICEHANDLE", the profile's handle on a device), or null.
        /// </summary>
        public object GetFromPropertyBag(string propertyName)
        {
            return _propertyBag.Get(propertyName);
        }

        #endregion

        #region Copy / Clone

        public InspectionProfile Clone(bool includeMetadata)
        {
            // CopyFrom is called with the UID included, so the clone shares this profile's
            // identity. OriginalName is not part of the rules stream and has to be copied
            // separately.
            var clone = new InspectionProfile();
            clone.CopyFrom(this, includeMetadata);
            clone.OriginalName = OriginalName;
            return clone;
        }

        /// <summary>
        /// The fiber the profile is for, as the microscope focuses on it.
        /// </summary>
        public FiberInfo GetFiberInfo()
        {
            return new FiberInfo(FiberType, CladdingDiameter, CoreDiameter);
        }

        /// <summary>
        /// Copy under a new UID, to be saved as a new profile.
        /// </summary>
        public InspectionProfile Duplicate()
        {
            // Starts from a full clone including metadata, then gives it a new identity. Clearing
            // OriginalName marks it as never committed, and it becomes editable even if the source
            // was read-only.
            var copy = Clone(true);
            copy.UID = NewUID();
            copy.IsReadOnly = false;
            copy.OriginalName = null;
            copy.Metadata.IsNewProfile = true;
            copy.Metadata.IsCopy = true;
            return copy;
        }

        public void CopyFrom(InspectionProfile other, bool includeMetadata)
        {
            CopyFrom(other, includeMetadata, true);
        }

        /// <summary>
        /// Copies the other profile's rules (and UID, unless told not to) and, if asked, its metadata.
        /// </summary>
        public void CopyFrom(InspectionProfile other, bool includeMetadata, bool includeUID)
        {
            // Copying a profile onto itself is skipped.
            if (other == this)
                return;

            // The current UID is saved because ReadRulesFrom overwrites it with the other
            // profile's UID. It is put back afterwards when includeUID is false.
            long uid = UID;
            var stream = new MemoryStream();
            // The copy is a round trip through the rules section, so every field written there is
            // copied, including IsReadOnly, the password hash, the revision and the property bag.
            // OriginalName is not copied.
            other.WriteRulesTo(new ProfileStreamWriter(stream));
            stream.Position = 0;
            ReadRulesFrom(new ProfileStreamReader(stream));
            if (!includeUID)
                UID = uid;

            if (includeMetadata)
                Metadata.CopyFrom(other.Metadata);
        }

        /// <summary>
        /// Takes the UID of another profile, so that copying this one over it keeps its identity.
        /// </summary>
        public void MatchUID(InspectionProfile other)
        {
            UID = other.UID;
        }

        public void IncrementRevision()
        {
            _revision++;
        }

        /// <summary>
        /// Checksum (MD5, hex) of the profile's rules; metadata is left out.
        /// </summary>
        public string ComputeChecksum()
        {
            // The hash covers the whole rules section, including Name, UID, revision and property
            // bag. Two profiles with equal criteria but different UIDs therefore get different
            // checksums.
            var stream = new MemoryStream();
            WriteRulesTo(new ProfileStreamWriter(stream));
            using (var md5 = MD5.Create())
            {
                // BitConverter gives "AB-CD-…", and removing the dashes leaves 32 upper-case hex
                // digits for the 16-byte MD5.
                return BitConverter.ToString(md5.ComputeHash(stream.ToArray())).Replace("-", "");
            }
        }

        /// <summary>
        /// Fills the SmartClass Fiber profile that is sent to the microscope.
        /// </summary>
        public void CopyTo(out SCFInspectionProfile profile)
        {
            profile = new SCFInspectionProfile();
            profile.Name = Name;
            // The fiber type is sent as its enum name. UID, Notes, the password hash, the revision
            // and the metadata are not part of the device profile.
            profile.FiberType = FiberType.ToString();
            profile.CladdingDiameter = CladdingDiameter;
            profile.CoreDiameter = CoreDiameter;
            profile.CladdingChipSensitivity = CladdingChipSensitivity;
            profile.CladdingDirtSensitivity = CladdingDirtSensitivity;
            profile.FerruleDirtSensitivity = FerruleDirtSensitivity;
            profile.ScratchSensitivity = ScratchSensitivity;
            profile.FindScratches = FindScratches;
            profile.FindDarkScratches = FindDarkScratches;
            profile.MaximumNumScratches = MaximumNumScratches;
            profile.Criteria.MaxCoreSaturationPercent = Criteria.MaxCoreSaturationPercent;
            profile.Criteria.MaxEpoxyRingGap = Criteria.MaxEpoxyRingGap;

            // Every zone in Criteria.Zones is sent in list order, and the zone colour is converted
            // to its ARGB integer.
            foreach (InspectionZone zone in Criteria.Zones)
            {
                profile.Criteria.Zones.Add(new SCFInspectionZone
                {
                    Name = zone.Name,
                    InnerDiameter = zone.InnerDiameter,
                    OuterDiameter = zone.OuterDiameter,
                    OuterDiameterColor = zone.OuterDiameterColor.ToArgb(),
                    MinimumDefectDiameter = zone.MinimumDefectDiameter,
                    MaximumDefectDiameter = zone.MaximumDefectDiameter,
                    MaximumDefectAreaSum = zone.MaximumDefectAreaSum,
                    MaximumNumDefectParticles = zone.MaximumNumDefectParticles,
                    MinimumScratchWidth = zone.MinimumScratchWidth,
                    MaximumScratchWidth = zone.MaximumScratchWidth,
                    MaximumNumScratches = zone.MaximumNumScratches,
                    MinimumDirtDiameter = zone.MinimumDirtDiameter,
                    MaximumDirtDiameter = zone.MaximumDirtDiameter,
                    MaximumDirtDiameterSum = zone.MaximumDirtDiameterSum,
                    MinimumDirtArea = zone.MinimumDirtArea,
                    MaximumDirtArea = zone.MaximumDirtArea,
                    MaximumDirtAreaSum = zone.MaximumDirtAreaSum,
                    MaximumNumDirtParticles = zone.MaximumNumDirtParticles,
                    MinimumChipDiameter = zone.MinimumChipDiameter,
                    MaximumChipDiameter = zone.MaximumChipDiameter,
                    MaximumChipDiameterSum = zone.MaximumChipDiameterSum,
                    MinimumChipRadialExtent = zone.MinimumChipRadialExtent,
                    MaximumChipRadialExtent = zone.MaximumChipRadialExtent,
                    MaximumChipRadialExtentSum = zone.MaximumChipRadialExtentSum,
                    MinimumChipArea = zone.MinimumChipArea,
                    MaximumChipArea = zone.MaximumChipArea,
                    MaximumChipAreaSum = zone.MaximumChipAreaSum,
                    MaximumNumChipParticles = zone.MaximumNumChipParticles,
                    HasExclusionZone = zone.HasExclusionZone,
                    ExclusionZoneInnerDiameter = zone.ExclusionZoneInnerDiameter,
                    ExclusionZoneOuterDiameter = zone.ExclusionZoneOuterDiameter,
                });
            }
        }

        #endregion

        #region Stream form

        /// <summary>
        /// Writes the profile and its metadata to a profile stream. The stream is left open.
        /// </summary>
        public void WriteTo(Stream output)
        {
            // Rules come first and metadata second on the same writer, which is the order ReadFrom
            // reads them back. Only the writer is flushed; the caller's stream stays open.
            var writer = new ProfileStreamWriter(output);
            WriteRulesTo(writer);
            Metadata.WriteTo(writer);
            writer.Flush();
        }

        /// <summary>
        /// Writes the profile to a profile file (.pro).
        /// </summary>
        public void WriteToFile(string fileName)
        {
            // File.Create replaces any existing file with the same name.
            using (var output = File.Create(fileName))
            {
                WriteTo(output);
            }
        }

        private void ReadFrom(Stream input)
        {
            var reader = new ProfileStreamReader(input);
            ReadRulesFrom(reader);
            Metadata.ReadFrom(reader);
            // OriginalName records the name as loaded, so a later rename can be compared with it.
            OriginalName = Name;
        }

        private void WriteRulesTo(ProfileStreamWriter writer)
        {
            // The write order here must match ReadRulesFrom item by item. A field added to one
            // method but not the other shifts every later read.
            writer.Write(_ProfileMagicNumber);
            writer.Write(_ProfileVersion);
            writer.Write(Name);
            writer.Write(UID);
            writer.Write((int)FiberType);
            writer.Write(CoreDiameter);
            writer.Write(CladdingDiameter);
            writer.Write(FerruleDirtSensitivity);
            writer.Write(CladdingDirtSensitivity);
            writer.Write(CladdingChipSensitivity);
            writer.Write(ScratchSensitivity);
            writer.Write(FindScratches);
            writer.Write(FindDarkScratches);
            writer.Write(MaximumNumScratches);
            writer.Write(IsReadOnly);
            writer.Write(Notes);
            writer.Write(PasswordMD5HashBase64);
            writer.Write(_revision);
            Criteria.WriteTo(writer);
            writer.Write(_propertyBag);
            writer.Flush();
        }

        private void ReadRulesFrom(ProfileStreamReader reader)
        {
            // The magic number is checked before any field is assigned, so a stream of another
            // kind leaves the profile unchanged.
            if (reader.ReadInt32() != _ProfileMagicNumber)
            {
                throw new IOException("Invalid InspectionProfile stream. Magic number does not match.");
            }
            double version = reader.ReadDouble();
            // For example, a stream of version 1.0 is read, while 1.1 is rejected.
            if (version > _ProfileVersion)
            {
                throw new IOException("Unsupported InspectionProfile format version: " + version.ToInvariantString());
            }

            Name = reader.ReadString();
            UID = reader.ReadInt64();
            FiberType = (FiberType)reader.ReadInt32();
            CoreDiameter = reader.ReadDouble();
            CladdingDiameter = reader.ReadDouble();
            FerruleDirtSensitivity = reader.ReadDouble();
            CladdingDirtSensitivity = reader.ReadDouble();
            CladdingChipSensitivity = reader.ReadDouble();
            ScratchSensitivity = reader.ReadDouble();
            FindScratches = reader.ReadBoolean();
            FindDarkScratches = reader.ReadBoolean();
            MaximumNumScratches = reader.ReadInt32();
            IsReadOnly = reader.ReadBoolean();
            Notes = reader.ReadString();
            PasswordMD5HashBase64 = reader.ReadString();
            _revision = reader.ReadInt32();
            Criteria.ReadFrom(reader);
            // Replaces the property bag, so values set on this profile before the read are lost.
            _propertyBag = reader.ReadPropertyBag();
        }

        #endregion

        #region ISerializable Members

        protected InspectionProfile(SerializationInfo info, StreamingContext context)
            : this()
        {
            // Version comparison is component-wise, so "1.1" or "2.0" is rejected against "1.0".
            var version = info.GetValue("Version", typeof(Version)) as Version;
            if (version > CurVersion)
            {
                throw new IncompatibleFormatVersionException(typeof(InspectionProfile), CurVersion, version);
            }
            // Data holds a complete WriteTo image, metadata included. ReadFrom therefore also sets
            // OriginalName on the deserialized profile.
            ReadFrom(new MemoryStream((byte[])info.GetValue("Data", typeof(byte[]))));
        }

        public void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            // The whole profile, with metadata, is stored as one byte array next to the wrapper
            // version that the protected constructor checks.
            var stream = new MemoryStream();
            WriteTo(stream);
            info.AddValue("Version", CurVersion);
            info.AddValue("Data", stream.ToArray());
        }

        #endregion

        public void Dispose()
        {
            // Only the criteria are disposed; the metadata and property bag are left as they are.
            Criteria.Dispose();
        }

        public override string ToString()
        {
            return Name;
        }

        private static long NewUID()
        {
            // Takes the first 8 bytes of a new GUID as a long. The value may be negative, and
            // uniqueness rests on the GUID's randomness.
            return BitConverter.ToInt64(Guid.NewGuid().ToByteArray(), 0);
        }

        private static string ElementText(XmlDocument document, string xpath)
        {
            // The XPath is absolute from the document root. A missing element gives null instead
            // of throwing.
            XmlNode node = document.SelectSingleNode(xpath);
            return node == null ? null : node.InnerText;
        }

        private static void SetZone(InspectionZone zone, string name, double innerDiameter, double outerDiameter, Color color)
        {
            zone.Name = name;
            zone.InnerDiameter = innerDiameter;
            zone.OuterDiameter = outerDiameter;
            zone.OuterDiameterColor = color;
        }
    }
}
