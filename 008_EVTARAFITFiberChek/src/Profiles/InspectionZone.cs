/*
 * Holds one ring-shaped inspection zone: name, inner and outer diameter, colour, optional
 * exclusion ring, and per-zone minimums, maximums, sums and counts for defects, scratches, dirt
 * and chips. A zone is filled from an imported XML summary, a string-keyed dictionary, a binary
 * profile stream, serialization info, an XElement or another zone. It is written out as a
 * dictionary, stream, serialization info or XElement, and each writer must keep the field order or
 * key names its reader expects. Unset limits are 0 or MaxValue throughout, and binary-only fields
 * travel through XML under LegacyInfo.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Globalization;

using System.Runtime.Serialization;
using System.Xml;
using System.Xml.Linq;

using Color = EVTARA.FIT.FiberChek.Graphix.Color;

using EVTARA.FIT.DotNetCommons;
using EVTARA.FIT.FiberChek.Evaluation;

namespace EVTARA.FIT.FiberChek.Profiles
{
    /// <summary>
    /// Implements ISerializable, so the formatter saves through GetObjectData and loads through the
    /// protected (SerializationInfo, StreamingContext) constructor; the key names used by the two
    /// must stay identical.
    /// </summary>
    [Serializable]
    public class InspectionZone : ISerializable, IDisposable
    {
        /// <summary>
        /// Written first by WriteTo and checked first by ReadFrom: the four ASCII bytes of the
        /// literal read as an Int32 in BitConverter's machine byte order.
        /// </summary>
        private static readonly int _ZoneMagicNumber = BitConverter.ToInt32(Encoding.ASCII.GetBytes("inzn"), 0);
        /// <summary>
        /// Written as the stream version by WriteTo and the lowest nonzero version ReadFrom
        /// accepts: a stream version of 1.5 throws OutdatedProfileFormatException, while 0 or 1.7
        /// pass.
        /// </summary>
        private static readonly double _MinZoneVersion = 1.7;
        private static readonly Guid _CircleOverlayCLSID = new Guid("cec08100-a391-41c1-8fb8-d300572684fd");

        /// <summary>
        /// Format version from the binary stream or LegacyInfo; stays 0 for a zone loaded from
        /// neither, and ToXElement then leaves it out.
        /// </summary>
        private double _version;
        /// <summary>
        /// Carried as an opaque Int32 through the binary stream and LegacyInfo; nothing in this
        /// class interprets it.
        /// </summary>
        private int _centerType;
        /// <summary>
        /// Raw bytes from ReadCircleOverlay, held unchanged; WriteTo writes 16 zero bytes in their
        /// place when this is null, and ToXElement writes them as Base64 only when non-empty.
        /// </summary>
        private byte[] _circleOverlayData;
        /// <summary>
        /// Opaque Int32 carried through the binary stream and LegacyInfo like _centerType.
        /// </summary>
        private int _activeCriteria;

        /// <summary>
        /// Stamped by GetObjectData and ToXElement; both deserializers throw
        /// IncompatibleFormatVersionException for data stamped higher, and compare against 1.1 and
        /// 1.2 to pick how older data is read.
        /// </summary>
        public static readonly Version CurVersion = new Version("1.2");
        /// <summary>
        /// Version of the data last loaded by the serialization constructor or FromXElement;
        /// FromXElement checks it for null before comparing.
        /// </summary>
        private Version version = CurVersion;

        /// <summary>
        /// Sets each limit to its unbounded value: minimums 0, maximum sizes and sums
        /// double.MaxValue, counts int.MaxValue. Every reader below uses these same values as
        /// fallbacks and ToXElement omits values still equal to them, so a change here must be
        /// mirrored there. Name, diameters, colour and exclusion settings are not set here.
        /// </summary>
        public InspectionZone()
        {
            {
                MinimumDefectDiameter = 0.0;
                MaximumDefectDiameter = double.MaxValue;
                MaximumDefectAreaSum = double.MaxValue;
                MaximumNumDefectParticles = int.MaxValue;

                MinimumScratchWidth = 0.0;
                MaximumScratchWidth = double.MaxValue;
                MaximumNumScratches = int.MaxValue;

                MinimumDirtDiameter = 0.0;
                MaximumDirtDiameter = double.MaxValue;
                MaximumDirtDiameterSum = double.MaxValue;

                MinimumDirtArea = 0.0;
                MaximumDirtArea = double.MaxValue;
                MaximumDirtAreaSum = double.MaxValue;
                MaximumNumDirtParticles = int.MaxValue;

                MinimumChipDiameter = 0.0;
                MaximumChipDiameter = double.MaxValue;
                MaximumChipDiameterSum = double.MaxValue;

                MinimumChipRadialExtent = 0.0;
                MaximumChipRadialExtent = double.MaxValue;
                MaximumChipRadialExtentSum = double.MaxValue;

                MinimumChipArea = 0.0;
                MaximumChipArea = double.MaxValue;
                MaximumChipAreaSum = double.MaxValue;
                MaximumNumChipParticles = int.MaxValue;
            }
        }

        /// <summary>
        /// Chains to the default constructor first, so any limit the import never mentions stays
        /// unbounded.
        /// </summary>
        internal InspectionZone(ZoneEvaluationResult zone, XmlDocument importXml)
            : this()
        {
            CopyFrom(zone, importXml);
        }

        /// <summary>
        /// Chains to the default constructor first, so any key absent from the dictionary leaves
        /// its setting unbounded.
        /// </summary>
        internal InspectionZone(Dictionary<string, object> zoneDict)
            : this()
        {
            CopyFrom(zoneDict);
        }

        /// <summary>
        /// Takes name and diameters from the evaluation result, then looks for the ZoneDefinition
        /// whose ZoneName attribute equals the zone name and lets its children override diameters,
        /// colour, limits and exclusion settings. When no definition matches, only the colour is
        /// taken from the detailed result. Each parse is given a fallback equal to the constructor
        /// default for that setting.
        /// </summary>
        internal void CopyFrom(ZoneEvaluationResult zone, XmlDocument importXml)
        {
            {
                Name = zone.Name;
                InnerDiameter = zone.InnerDiameter;
                OuterDiameter = zone.OuterDiameter;

                // SelectSingleNode yields only the first matching definition, or null, which sends
                // control to the colour-only branch.
                XmlNode zoneDef = importXml.SelectSingleNode(string.Format("/InspectionSummary/ZoneDefinitions/ZoneDefinition[@ZoneName='{0}']", zone.Name));
                if (zoneDef != null)
                {
                    {
                        // Child names are lower-cased before matching, so "MaxDirtDiamUm" and
                        // "maxdirtdiamum" hit the same case; children with no case are skipped. No
                        // case here sets MaximumNumChipParticles or a unit type, so those keep
                        // their current values.
                        foreach (XmlNode node in zoneDef.ChildNodes)
                        {
                            switch (node.Name.ToLower())
                            {
                                // Zone Definition
                                case "odum":
                                    {
                                        // The odum and idum children replace the diameters taken
                                        // from the evaluation result, with 0.0 as fallback.
                                        OuterDiameter = MiscUtils.TryParseDouble(node.InnerText, 0.0);
                                        break;
                                    }
                                case "idum":
                                    {
                                        InnerDiameter = MiscUtils.TryParseDouble(node.InnerText, 0.0);
                                        break;
                                    }
                                case "color":
                                    {
                                        // ORing with 0xFF000000 sets the top byte, so the colour
                                        // is always opaque and any alpha in the text is
                                        // overwritten: "00FF00" gives 0xFF00FF00, and the fallback
                                        // 0 gives 0xFF000000.
                                        OuterDiameterColor = Color.FromArgb(MiscUtils.TryParseHexInt(node.InnerText, 0) | unchecked((int)0xFF000000));
                                        break;
                                    }
                                // Currently used criteria
                                case "maxdirtdiamum":
                                    {
                                        // Maximum limits use double.MaxValue as fallback, the same
                                        // unbounded value the constructor sets.
                                        MaximumDirtDiameter = MiscUtils.TryParseDouble(node.InnerText, double.MaxValue);
                                        break;
                                    }
                                case "maxdirtareaum2":
                                    {
                                        MaximumDirtArea = MiscUtils.TryParseDouble(node.InnerText, double.MaxValue);
                                        break;
                                    }
                                case "maxsumdirtdiamum":
                                    {
                                        MaximumDirtDiameterSum = MiscUtils.TryParseDouble(node.InnerText, double.MaxValue);
                                        break;
                                    }
                                case "mindirtdiamum":
                                    {
                                        // Minimum limits use 0.0 as fallback, matching the
                                        // constructor.
                                        MinimumDirtDiameter = MiscUtils.TryParseDouble(node.InnerText, 0.0);
                                        break;
                                    }
                                case "mindirtareaum2":
                                    {
                                        MinimumDirtArea = MiscUtils.TryParseDouble(node.InnerText, 0.0);
                                        break;
                                    }
                                case "maxsumdirtareaum2":
                                    {
                                        MaximumDirtAreaSum = MiscUtils.TryParseDouble(node.InnerText, double.MaxValue);
                                        break;
                                    }
                                case "maxnumdirt":
                                    {
                                        // Counts are parsed as int with int.MaxValue as fallback.
                                        MaximumNumDirtParticles = MiscUtils.TryParseInt(node.InnerText, int.MaxValue);
                                        break;
                                    }
                                case "maxchipextentum":
                                    {
                                        MaximumChipRadialExtent = MiscUtils.TryParseDouble(node.InnerText, double.MaxValue);
                                        break;
                                    }
                                case "maxchipdiamum":
                                    {
                                        MaximumChipDiameter = MiscUtils.TryParseDouble(node.InnerText, double.MaxValue);
                                        break;
                                    }
                                case "maxchipareaum2":
                                    {
                                        MaximumChipArea = MiscUtils.TryParseDouble(node.InnerText, double.MaxValue);
                                        break;
                                    }
                                case "maxsumchipextentum":
                                    {
                                        MaximumChipRadialExtentSum = MiscUtils.TryParseDouble(node.InnerText, double.MaxValue);
                                        break;
                                    }
                                case "maxsumchipdiamum":
                                    {
                                        MaximumChipDiameterSum = MiscUtils.TryParseDouble(node.InnerText, double.MaxValue);
                                        break;
                                    }
                                case "maxsumchipareaum2":
                                    {
                                        MaximumChipAreaSum = MiscUtils.TryParseDouble(node.InnerText, double.MaxValue);
                                        break;
                                    }
                                case "minchipextentum":
                                    {
                                        MinimumChipRadialExtent = MiscUtils.TryParseDouble(node.InnerText, 0.0);
                                        break;
                                    }
                                case "minchipareaum2":
                                    {
                                        MinimumChipArea = MiscUtils.TryParseDouble(node.InnerText, 0.0);
                                        break;
                                    }
                                case "minchipdiamum":
                                    {
                                        MinimumChipDiameter = MiscUtils.TryParseDouble(node.InnerText, 0.0);
                                        break;
                                    }
                                case "maxdefectdiamum":
                                    {
                                        MaximumDefectDiameter = MiscUtils.TryParseDouble(node.InnerText, double.MaxValue);
                                        break;
                                    }
                                case "maxsumdefectareaum2":
                                    {
                                        MaximumDefectAreaSum = MiscUtils.TryParseDouble(node.InnerText, double.MaxValue);
                                        break;
                                    }
                                case "mindefectdiamum":
                                    {
                                        MinimumDefectDiameter = MiscUtils.TryParseDouble(node.InnerText, 0.0);
                                        break;
                                    }
                                case "maxnumdefect":
                                    {
                                        MaximumNumDefectParticles = MiscUtils.TryParseInt(node.InnerText, int.MaxValue);
                                        break;
                                    }
                                case "maxscratchwidthum":
                                    {
                                        MaximumScratchWidth = MiscUtils.TryParseDouble(node.InnerText, double.MaxValue);
                                        break;
                                    }
                                case "minscratchwidthum":
                                    {
                                        MinimumScratchWidth = MiscUtils.TryParseDouble(node.InnerText, 0.0);
                                        break;
                                    }
                                case "maxnumscratch":
                                    {
                                        MaximumNumScratches = MiscUtils.TryParseInt(node.InnerText, int.MaxValue);
                                        break;
                                    }
                                case "hasexclusionzone":
                                    {
                                        // The text is compared with "on" through EqualsIgnoreCase;
                                        // a match sets true and any other text sets false.
                                        HasExclusionZone = node.InnerText.EqualsIgnoreCase("on");
                                        break;
                                    }
                                case "exclusionidum":
                                    {
                                        // Exclusion diameters are read whether or not
                                        // hasexclusionzone is present or on.
                                        ExclusionZoneInnerDiameter = MiscUtils.TryParseDouble(node.InnerText, 0.0);
                                        break;
                                    }
                                case "exclusionodum":
                                    {
                                        ExclusionZoneOuterDiameter = MiscUtils.TryParseDouble(node.InnerText, 0.0);
                                        break;
                                    }
                            }
                        }
                    }
                }
                else
                {
                    // Try to get zone color from inspection result
                    XmlNode inspZone = importXml.SelectSingleNode(string.Format("/InspectionSummary/DetailedInspectionResult/InspectionZones/InspectionZone[@ZoneName='{0}']", zone.Name));
                    // The colour is taken only when the matching detailed-result zone carries a
                    // ZoneColor attribute, and is made opaque the same way as above; limits keep
                    // their current values in this branch.
                    if (inspZone != null && inspZone.Attributes["ZoneColor"] != null)
                    {
                        // update zone color with InspectionZone node
                        OuterDiameterColor = Color.FromArgb(MiscUtils.TryParseHexInt(inspZone.Attributes["ZoneColor"].Value, 0) | unchecked((int)0xFF000000));
                    }
                }
            }
        }

        /// <summary>
        /// Reads only keys present in the dictionary, lower-casing each, so "MaxDirtDiam" matches;
        /// unknown keys are ignored. The casts unbox, so each value must be boxed as exactly the
        /// property's type: a boxed int under "od" throws InvalidCastException and a null under a
        /// double key throws NullReferenceException. CopyTo writes every key with a value of the
        /// matching type.
        /// </summary>
        internal void CopyFrom(Dictionary<string, object> zoneDict)
        {
            foreach (string key in zoneDict.Keys)
            {
                switch (key.ToLower())
                {
                    // The "as" cast yields null for a non-string value instead of throwing.
                    case "name": Name = zoneDict[key] as string; break;
                    case "id": InnerDiameter = (double)zoneDict[key]; break;
                    case "od": OuterDiameter = (double)zoneDict[key]; break;

                    case "maxdirtdiam": MaximumDirtDiameter = (double)zoneDict[key]; break;
                    case "maxdirtarea": MaximumDirtArea = (double)zoneDict[key]; break;
                    case "mindirtdiam": MinimumDirtDiameter = (double)zoneDict[key]; break;
                    case "mindirtarea": MinimumDirtArea = (double)zoneDict[key]; break;
                    case "maxsumdirtdiam": MaximumDirtDiameterSum = (double)zoneDict[key]; break;
                    case "maxsumdirtarea": MaximumDirtAreaSum = (double)zoneDict[key]; break;
                    case "maxnumdirt": MaximumNumDirtParticles = (int)zoneDict[key]; break;

                    case "maxchipextent": MaximumChipRadialExtent = (double)zoneDict[key]; break;
                    case "maxchipdiam": MaximumChipDiameter = (double)zoneDict[key]; break;
                    case "maxchiparea": MaximumChipArea = (double)zoneDict[key]; break;
                    case "minchiparea": MinimumChipArea = (double)zoneDict[key]; break;
                    case "minchipdiam": MinimumChipDiameter = (double)zoneDict[key]; break;
                    case "minchipextent": MinimumChipRadialExtent = (double)zoneDict[key]; break;
                    case "maxsumchipextent": MaximumChipRadialExtentSum = (double)zoneDict[key]; break;
                    case "maxsumchiparea": MaximumChipAreaSum = (double)zoneDict[key]; break;
                    case "maxsumchipdiam": MaximumChipDiameterSum = (double)zoneDict[key]; break;
                    case "maxnumchip": MaximumNumChipParticles = (int)zoneDict[key]; break;

                    case "maxdefectdiam": MaximumDefectDiameter = (double)zoneDict[key]; break;
                    case "mindefectdiam": MinimumDefectDiameter = (double)zoneDict[key]; break;
                    case "maxsumdefectarea": MaximumDefectAreaSum = (double)zoneDict[key]; break;
                    case "maxnumdefect": MaximumNumDefectParticles = (int)zoneDict[key]; break;
                    case "minscratchwidth": MinimumScratchWidth = (double)zoneDict[key]; break;
                    case "maxnumscratch": MaximumNumScratches = (int)zoneDict[key]; break;
                    case "maxscratchwidth": MaximumScratchWidth = (double)zoneDict[key]; break;
                    // The value must be the Graphix Color type; a System.Drawing.Color here makes
                    // the cast throw InvalidCastException.
                    case "color": OuterDiameterColor = (Color)zoneDict[key]; break;
                    case "hasexclusionzone": HasExclusionZone = (bool)zoneDict[key]; break;
                    case "exclusionid": ExclusionZoneInnerDiameter = (double)zoneDict[key]; break;
                    case "exclusionod": ExclusionZoneOuterDiameter = (double)zoneDict[key]; break;
                }
            }
        }

        /// <summary>
        /// Writes every key CopyFrom(Dictionary) reads, overwriting existing entries and leaving
        /// other keys untouched. Unit types, _version, _centerType, overlay data and
        /// _activeCriteria are not written, so a round trip through the dictionary loses them.
        /// </summary>
        internal void CopyTo(Dictionary<string, object> zoneDict)
        {
            zoneDict["name"] = Name;
            zoneDict["id"] = InnerDiameter;
            zoneDict["od"] = OuterDiameter;

            zoneDict["maxdirtdiam"] = MaximumDirtDiameter;
            zoneDict["maxdirtarea"] = MaximumDirtArea;
            zoneDict["mindirtdiam"] = MinimumDirtDiameter;
            zoneDict["mindirtarea"] = MinimumDirtArea;
            zoneDict["maxsumdirtdiam"] = MaximumDirtDiameterSum;
            zoneDict["maxsumdirtarea"] = MaximumDirtAreaSum;
            zoneDict["maxnumdirt"] = MaximumNumDirtParticles;

            zoneDict["maxchipextent"] = MaximumChipRadialExtent;
            zoneDict["maxchipdiam"] = MaximumChipDiameter;
            zoneDict["maxchiparea"] = MaximumChipArea;
            zoneDict["minchiparea"] = MinimumChipArea;
            zoneDict["minchipdiam"] = MinimumChipDiameter;
            zoneDict["minchipextent"] = MinimumChipRadialExtent;
            zoneDict["maxsumchipextent"] = MaximumChipRadialExtentSum;
            zoneDict["maxsumchiparea"] = MaximumChipAreaSum;
            zoneDict["maxsumchipdiam"] = MaximumChipDiameterSum;
            zoneDict["maxnumchip"] = MaximumNumChipParticles;

            zoneDict["maxdefectdiam"] = MaximumDefectDiameter;
            zoneDict["mindefectdiam"] = MinimumDefectDiameter;
            zoneDict["maxsumdefectarea"] = MaximumDefectAreaSum;
            zoneDict["maxnumdefect"] = MaximumNumDefectParticles;
            zoneDict["minscratchwidth"] = MinimumScratchWidth;
            zoneDict["maxnumscratch"] = MaximumNumScratches;
            zoneDict["maxscratchwidth"] = MaximumScratchWidth;
            zoneDict["color"] = OuterDiameterColor;
            zoneDict["hasexclusionzone"] = HasExclusionZone;
            zoneDict["exclusionid"] = ExclusionZoneInnerDiameter;
            zoneDict["exclusionod"] = ExclusionZoneOuterDiameter;
        }

        /// <summary>
        /// Chains to the default constructor, then ReadFrom assigns every limit from the stream,
        /// replacing all of the constructor's limit defaults.
        /// </summary>
        public InspectionZone(ProfileStreamReader reader)
            : this()
        {
            ReadFrom(reader);
        }

        /// <summary>
        /// Reads fields in the exact order WriteTo writes them, so any change to one must be made
        /// to the other. Throws IOException when the first Int32 is not the magic number. Exclusion
        /// settings and unit types are not in the stream and keep whatever values they had.
        /// </summary>
        public void ReadFrom(ProfileStreamReader reader)
        {
            if (reader.ReadInt32() != _ZoneMagicNumber)
            {
                throw new IOException("Invalid InspectionZone stream. Magic number does not match.");
            }
            _version = reader.ReadDouble();
            // A version of 0 is accepted along with 1.7 and above: 0 passes, 1.6 throws, 1.7
            // passes.
            if (_version != 0 && _version < _MinZoneVersion)
            {
                throw new OutdatedProfileFormatException("Outdated InspectionZone format version: " + _version.ToInvariantString());
            }

            Name = reader.ReadString();
            // _centerType sits between the name and the inner diameter in the layout.
            _centerType = reader.ReadInt32();
            InnerDiameter = reader.ReadDouble();
            OuterDiameter = reader.ReadDouble();

            // Defect particle settings
            MaximumDirtDiameter = reader.ReadDouble();
            MaximumDirtArea = reader.ReadDouble();
            // The dirt count comes between MaximumDirtArea and the sums; the layout is positional,
            // so moving any read shifts every field after it.
            MaximumNumDirtParticles = reader.ReadInt32();
            MaximumDirtDiameterSum = reader.ReadDouble();
            MaximumDirtAreaSum = reader.ReadDouble();
            MinimumDirtDiameter = reader.ReadDouble();
            MinimumDirtArea = reader.ReadDouble();
            MaximumChipRadialExtent = reader.ReadDouble();
            MaximumChipArea = reader.ReadDouble();
            MaximumChipDiameter = reader.ReadDouble();
            MaximumChipRadialExtentSum = reader.ReadDouble();
            MaximumChipAreaSum = reader.ReadDouble();
            MaximumChipDiameterSum = reader.ReadDouble();
            MaximumNumChipParticles = reader.ReadInt32();
            MinimumChipRadialExtent = reader.ReadDouble();
            MinimumChipArea = reader.ReadDouble();
            MinimumChipDiameter = reader.ReadDouble();
            // Scratch settings follow the chip minimums: count, maximum width, then minimum width.
            MaximumNumScratches = reader.ReadInt32();
            MaximumScratchWidth = reader.ReadDouble();
            MinimumScratchWidth = reader.ReadDouble();
            // Defect settings end the limits: maximum diameter, count, area sum, then minimum
            // diameter.
            MaximumDefectDiameter = reader.ReadDouble();
            MaximumNumDefectParticles = reader.ReadInt32();
            MaximumDefectAreaSum = reader.ReadDouble();
            MinimumDefectDiameter = reader.ReadDouble();

            // version-1 non-standard field
            _circleOverlayData = reader.ReadCircleOverlay();
            _activeCriteria = reader.ReadInt32();
            // Alpha is fixed at 255 and the read value's B and R channels are swapped, undoing the
            // B<<16 | G<<8 | R packing that WriteTo uses, so whatever the top byte held the colour
            // comes back opaque.
            Color color = Color.FromArgb(reader.ReadInt32());
            OuterDiameterColor = Color.FromArgb(255, color.B, color.G, color.R);
        }

        /// <summary>
        /// Writes the constant 1.7 as the version rather than _version, so a zone written here
        /// reads back with _version 1.7. Field order must match ReadFrom exactly. Exclusion
        /// settings and unit types are not written.
        /// </summary>
        public void WriteTo(ProfileStreamWriter writer)
        {
            writer.Write(_ZoneMagicNumber);
            writer.Write(_MinZoneVersion);
            writer.Write(Name);
            writer.Write(_centerType);
            writer.Write(InnerDiameter);
            writer.Write(OuterDiameter);

            writer.Write(MaximumDirtDiameter);
            writer.Write(MaximumDirtArea);
            writer.Write(MaximumNumDirtParticles);
            writer.Write(MaximumDirtDiameterSum);
            writer.Write(MaximumDirtAreaSum);
            writer.Write(MinimumDirtDiameter);
            writer.Write(MinimumDirtArea);
            writer.Write(MaximumChipRadialExtent);
            writer.Write(MaximumChipArea);
            writer.Write(MaximumChipDiameter);

            writer.Write(MaximumChipRadialExtentSum);
            writer.Write(MaximumChipAreaSum);
            writer.Write(MaximumChipDiameterSum);
            writer.Write(MaximumNumChipParticles);
            writer.Write(MinimumChipRadialExtent);
            writer.Write(MinimumChipArea);
            writer.Write(MinimumChipDiameter);
            writer.Write(MaximumNumScratches);
            writer.Write(MaximumScratchWidth);
            writer.Write(MinimumScratchWidth);

            writer.Write(MaximumDefectDiameter);
            writer.Write(MaximumNumDefectParticles);
            writer.Write(MaximumDefectAreaSum);
            writer.Write(MinimumDefectDiameter);

            // version-1 non-standard field
            if (_circleOverlayData != null)
            {
                writer.Write(_circleOverlayData);
            }
            else
            {
                // Without overlay data, 16 zero bytes are written in its place.
                writer.WriteZeros(16);
            }
            writer.Write(_activeCriteria);
            Color argb = OuterDiameterColor;
            // Packs the colour as 0x00BBGGRR with alpha dropped: R 0x12, G 0x34, B 0x56 gives
            // 0x563412.
            int bgrInt = (argb.B << 16) | (argb.G << 8) | argb.R;
            writer.Write(bgrInt);
        }

        /// <summary>
        /// Copies every public setting, unit types included, plus _version and _centerType.
        /// _circleOverlayData, _activeCriteria and the version field are not copied and keep this
        /// instance's values.
        /// </summary>
        public void CopyFrom(InspectionZone other)
        {
            this.Name = other.Name;
            this.InnerDiameter = other.InnerDiameter;
            this.OuterDiameter = other.OuterDiameter;
            this.OuterDiameterColor = other.OuterDiameterColor;
            this.HasExclusionZone = other.HasExclusionZone;
            this.ExclusionZoneInnerDiameter = other.ExclusionZoneInnerDiameter;
            this.ExclusionZoneOuterDiameter = other.ExclusionZoneOuterDiameter;

            this.MaximumDirtDiameter = other.MaximumDirtDiameter;
            this.MaximumDirtArea = other.MaximumDirtArea;
            this.MaximumNumDirtParticles = other.MaximumNumDirtParticles;
            this.MaximumDirtDiameterSum = other.MaximumDirtDiameterSum;
            this.MaximumDirtAreaSum = other.MaximumDirtAreaSum;
            this.MinimumDirtDiameter = other.MinimumDirtDiameter;
            this.MinimumDirtArea = other.MinimumDirtArea;
            this.MaximumChipRadialExtent = other.MaximumChipRadialExtent;
            this.MaximumChipArea = other.MaximumChipArea;
            this.MaximumChipDiameter = other.MaximumChipDiameter;

            this.MaximumChipRadialExtentSum = other.MaximumChipRadialExtentSum;
            this.MaximumChipAreaSum = other.MaximumChipAreaSum;
            this.MaximumChipDiameterSum = other.MaximumChipDiameterSum;
            this.MaximumNumChipParticles = other.MaximumNumChipParticles;
            this.MinimumChipRadialExtent = other.MinimumChipRadialExtent;
            this.MinimumChipArea = other.MinimumChipArea;
            this.MinimumChipDiameter = other.MinimumChipDiameter;
            this.MaximumNumScratches = other.MaximumNumScratches;
            this.MaximumScratchWidth = other.MaximumScratchWidth;
            this.MinimumScratchWidth = other.MinimumScratchWidth;

            this.MaximumDefectDiameter = other.MaximumDefectDiameter;
            this.MaximumNumDefectParticles = other.MaximumNumDefectParticles;
            this.MaximumDefectAreaSum = other.MaximumDefectAreaSum;
            this.MinimumDefectDiameter = other.MinimumDefectDiameter;

            this.MaxDefectAreaSumUnitType = other.MaxDefectAreaSumUnitType;
            this.MaxDirtAreaSumUnitType = other.MaxDirtAreaSumUnitType;
            this.MaxChipAreaSumUnitType = other.MaxChipAreaSumUnitType;

            _version = other._version;
            _centerType = other._centerType;
        }

        ///<summary>
        ///Gets or sets the zone name.
        ///</summary>
        public string Name { get; set; }

        ///<summary>
        ///Gets or sets the inner diameter of the zone in data units.
        ///</summary>
        public double InnerDiameter { get; set; }

        ///<summary>
        ///Gets or sets the outer diameter of the zone in data units.
        ///</summary>
        public double OuterDiameter { get; set; }

        ///<summary>
        ///Gets or sets the outer diameter color.
        ///</summary>
        public Color OuterDiameterColor { get; set; }

        ///<summary>
        /// Gets or sets a value indicating whether this <see cref="InspectionZone"/> has valid exclusion zone data
        /// </summary>
        public bool HasExclusionZone { get; set; }

        ///<summary>
        /// Inner diameter of exclusion zone
        ///</summary>
        public double ExclusionZoneInnerDiameter { get; set; }

        ///<summary>
        /// Outer diameter of exclusion zone
        ///</summary>
        public double ExclusionZoneOuterDiameter { get; set; }

        /// <summary>
        /// Gets or sets the minimum defect diameter.
        /// </summary>
        public double MinimumDefectDiameter { get; set; }

        ///<summary>
        /// Maximum defect diameter.
        ///</summary>
        public double MaximumDefectDiameter { get; set; }

        /// <summary>
        /// Maximum sum of defect areas (in subnumber zones) in zone.
        /// </summary>
        public double MaximumDefectAreaSum { get; set; }

        /// <summary>
        /// Maximum number of defect particles allowed in zone.
        /// </summary>
        public int MaximumNumDefectParticles { get; set; }

        /// <summary>
        /// Unit of MaximumDefectAreaSum. It is carried by the XElement format (omitted when
        /// Dataunit) and by CopyFrom(InspectionZone); the stream, dictionary and serialization
        /// formats do not hold it.
        /// </summary>
        public UnitType MaxDefectAreaSumUnitType { get; set; }

        ///<summary>
        /// Minimum allowed scratch width.
        ///</summary>
        public double MinimumScratchWidth { get; set; }

        /// <summary>
        /// Maximum allowed scratch width.
        /// </summary>
        public double MaximumScratchWidth { get; set; }

        /// <summary>
        /// Maximum number of scratch particles allowed in zone.
        /// </summary>
        public int MaximumNumScratches { get; set; }

        /// <summary>
        /// Minimum allowed dirt diameter.
        /// </summary>
        public double MinimumDirtDiameter { get; set; }

        /// <summary>
        /// Maximum allowed dirt diameter.
        /// </summary>
        public double MaximumDirtDiameter { get; set; }

        /// <summary>
        /// Maximum sum of dirt diameters (in subnumber zones) in zone.
        /// </summary>
        public double MaximumDirtDiameterSum { get; set; }

        /// <summary>
        /// Minimum allowed dirt area.
        /// </summary>
        public double MinimumDirtArea { get; set; }

        /// <summary>
        /// Maximum allowed dirt area.
        /// </summary>
        public double MaximumDirtArea { get; set; }

        /// <summary>
        /// Maximum sum of dirt area (in subnumber zone) defect particle categorized as dirt.
        /// </summary>
        public double MaximumDirtAreaSum { get; set; }

        /// <summary>
        /// Maximum number of dirt particles allowed in zone.
        /// </summary>
        public int MaximumNumDirtParticles { get; set; }

        /// <summary>
        /// Unit of MaximumDirtAreaSum, carried only by the XElement format and
        /// CopyFrom(InspectionZone).
        /// </summary>
        public UnitType MaxDirtAreaSumUnitType { get; set; }

        /// <summary>
        /// Minimum allowed chip diameter.
        /// </summary>
        public double MinimumChipDiameter { get; set; }

        /// <summary>
        /// Maximum allowed chip diameter.
        /// </summary>
        public double MaximumChipDiameter { get; set; }

        /// <summary>
        /// Maximum sum of chip diameter (in subnumber zones) in zone.
        /// </summary>
        public double MaximumChipDiameterSum { get; set; }

        ///<summary>
        /// Minimum allowed chip radius.
        ///</summary>
        public double MinimumChipRadialExtent { get; set; }

        ///<summary>
        /// Maximum allowed chip radius.
        ///</summary>
        public double MaximumChipRadialExtent { get; set; }

        ///<summary>
        /// Maximum sum of chip radii (in subnumber zones) in zone.
        ///</summary>
        public double MaximumChipRadialExtentSum { get; set; }

        ///<summary>
        /// Minimum allowed chip area.
        ///</summary>
        public double MinimumChipArea { get; set; }

        ///<summary>
        /// Maximum allowed chip area.
        ///</summary>
        public double MaximumChipArea { get; set; }

        ///<summary>
        /// Maximum sum of chip area (in subnumber zone) defect particle categorized as chip.
        ///</summary>
        public double MaximumChipAreaSum { get; set; }

        /// <summary>
        /// Maximum number of chip particles allowed in zone.
        /// </summary>
        public int MaximumNumChipParticles { get; set; }

        /// <summary>
        /// Unit of MaximumChipAreaSum, carried only by the XElement format and
        /// CopyFrom(InspectionZone).
        /// </summary>
        public UnitType MaxChipAreaSumUnitType { get; set; }

        /// <summary>
        /// Area of the ring between the two diameters, π/4·(OD²−ID²), in squared diameter units;
        /// Math.Abs keeps it positive if the diameters are swapped. OD 125, ID 0 gives about
        /// 12271.8; OD 10, ID 20 gives |π/4·(100−400)| ≈ 235.6.
        /// </summary>
        internal double GetZoneArea()
        {
            return Math.Abs(Math.PI / 4.0 * (OuterDiameter * OuterDiameter - InnerDiameter * InnerDiameter));
        }

        /// <summary>
        /// Lowers each minimum that exceeds its maximum to that maximum: MinimumScratchWidth 5 with
        /// MaximumScratchWidth 3 becomes 3. Maximums are never changed, and only these seven
        /// min/max pairs are touched; sums, counts and exclusion diameters stay as they are.
        /// </summary>
        internal void CorrectMinimums()
        {
            MinimumScratchWidth = Math.Min(MinimumScratchWidth, MaximumScratchWidth);
            MinimumDefectDiameter = Math.Min(MinimumDefectDiameter, MaximumDefectDiameter);
            MinimumDirtDiameter = Math.Min(MinimumDirtDiameter, MaximumDirtDiameter);
            MinimumDirtArea = Math.Min(MinimumDirtArea, MaximumDirtArea);
            MinimumChipDiameter = Math.Min(MinimumChipDiameter, MaximumChipDiameter);
            MinimumChipArea = Math.Min(MinimumChipArea, MaximumChipArea);
            MinimumChipRadialExtent = Math.Min(MinimumChipRadialExtent, MaximumChipRadialExtent);
        }

        /// <summary>
        /// Called by the formatter through ISerializable; throws IncompatibleFormatVersionException
        /// for data stamped above CurVersion. Reads the keys GetObjectData adds, and since
        /// SerializationInfo throws on a missing key, keys that older data lacks are read only
        /// behind version checks. Unit types and binary-only fields are not in this format.
        /// </summary>
        protected InspectionZone(SerializationInfo info, StreamingContext context)
            : this()
        {
            version = info.GetValue("Version", typeof(Version)) as Version;

            if (version > CurVersion)
            {
                throw new IncompatibleFormatVersionException(typeof(InspectionZone), CurVersion, version);
            }

            // Name, diameters and all limits are read for every version, so these keys must exist
            // in any stored data.
            this.Name = info.GetString("Name");
            this.InnerDiameter = info.GetDouble("InnerDiameter");
            this.OuterDiameter = info.GetDouble("OuterDiameter");

            // Data below 1.2 holds the colour as System.Drawing.Color, which is converted through
            // its packed ARGB int; from 1.2 on the Graphix Color is stored directly.
            if (version < new Version(1, 2))
            {
                System.Drawing.Color c = (System.Drawing.Color)info.GetValue("OuterDiameterColor", typeof(System.Drawing.Color));
                this.OuterDiameterColor = Color.FromArgb(c.ToArgb());
            }
            else
            {
                this.OuterDiameterColor = (Color)info.GetValue("OuterDiameterColor", typeof(Color));
            }

            this.MinimumDefectDiameter = info.GetDouble("MinimumDefectDiameter");
            this.MaximumDefectDiameter = info.GetDouble("MaximumDefectDiameter");
            this.MaximumDefectAreaSum = info.GetDouble("MaximumDefectAreaSum");
            this.MaximumNumDefectParticles = info.GetInt32("MaximumNumDefectParticles");

            this.MinimumScratchWidth = info.GetDouble("MinimumScratchWidth");
            this.MaximumScratchWidth = info.GetDouble("MaximumScratchWidth");
            this.MaximumNumScratches = info.GetInt32("MaximumNumScratches");

            this.MinimumDirtDiameter = info.GetDouble("MinimumDirtDiameter");
            this.MaximumDirtDiameter = info.GetDouble("MaximumDirtDiameter");
            this.MaximumDirtDiameterSum = info.GetDouble("MaximumDirtDiameterSum");

            this.MinimumDirtArea = info.GetDouble("MinimumDirtArea");
            this.MaximumDirtArea = info.GetDouble("MaximumDirtArea");
            this.MaximumDirtAreaSum = info.GetDouble("MaximumDirtAreaSum");
            this.MaximumNumDirtParticles = info.GetInt32("MaximumNumDirtParticles");

            this.MinimumChipDiameter = info.GetDouble("MinimumChipDiameter");
            this.MaximumChipDiameter = info.GetDouble("MaximumChipDiameter");
            this.MaximumChipDiameterSum = info.GetDouble("MaximumChipDiameterSum");

            this.MinimumChipRadialExtent = info.GetDouble("MinimumChipRadialExtent");
            this.MaximumChipRadialExtent = info.GetDouble("MaximumChipRadialExtent");
            this.MaximumChipRadialExtentSum = info.GetDouble("MaximumChipRadialExtentSum");

            this.MinimumChipArea = info.GetDouble("MinimumChipArea");
            this.MaximumChipArea = info.GetDouble("MaximumChipArea");
            this.MaximumChipAreaSum = info.GetDouble("MaximumChipAreaSum");
            this.MaximumNumChipParticles = info.GetInt32("MaximumNumChipParticles");

            // Exclusion keys are read only for version 1.1 or higher; older data leaves them at
            // false and 0.
            if (version >= new Version("1.1"))
            {
                this.HasExclusionZone = info.GetBoolean("HasExclusionZone");
                this.ExclusionZoneInnerDiameter = info.GetDouble("ExclusionZoneInnerDiameter");
                this.ExclusionZoneOuterDiameter = info.GetDouble("ExclusionZoneOuterDiameter");
            }
        }

        /// <summary>
        /// The permission demand requires callers to hold SerializationFormatter permission. Always
        /// stamps CurVersion and always adds the exclusion keys, so data written here takes the
        /// newest branches of the serialization constructor when read back.
        /// </summary>
        [System.Security.Permissions.SecurityPermission(System.Security.Permissions.SecurityAction.Demand, SerializationFormatter = true)]
        public void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            info.AddValue("Version", CurVersion);
            info.AddValue("Name", this.Name);
            info.AddValue("InnerDiameter", this.InnerDiameter);
            info.AddValue("OuterDiameter", this.OuterDiameter);
            info.AddValue("OuterDiameterColor", this.OuterDiameterColor);

            info.AddValue("MinimumDefectDiameter", this.MinimumDefectDiameter);
            info.AddValue("MaximumDefectDiameter", this.MaximumDefectDiameter);
            info.AddValue("MaximumDefectAreaSum", this.MaximumDefectAreaSum);
            info.AddValue("MaximumNumDefectParticles", this.MaximumNumDefectParticles);

            info.AddValue("MinimumScratchWidth", this.MinimumScratchWidth);
            info.AddValue("MaximumScratchWidth", this.MaximumScratchWidth);
            info.AddValue("MaximumNumScratches", this.MaximumNumScratches);

            info.AddValue("MinimumDirtDiameter", this.MinimumDirtDiameter);
            info.AddValue("MaximumDirtDiameter", this.MaximumDirtDiameter);
            info.AddValue("MaximumDirtDiameterSum", this.MaximumDirtDiameterSum);

            info.AddValue("MinimumDirtArea", this.MinimumDirtArea);
            info.AddValue("MaximumDirtArea", this.MaximumDirtArea);
            info.AddValue("MaximumDirtAreaSum", this.MaximumDirtAreaSum);
            info.AddValue("MaximumNumDirtParticles", this.MaximumNumDirtParticles);

            info.AddValue("MinimumChipDiameter", this.MinimumChipDiameter);
            info.AddValue("MaximumChipDiameter", this.MaximumChipDiameter);
            info.AddValue("MaximumChipDiameterSum", this.MaximumChipDiameterSum);

            info.AddValue("MinimumChipRadialExtent", this.MinimumChipRadialExtent);
            info.AddValue("MaximumChipRadialExtent", this.MaximumChipRadialExtent);
            info.AddValue("MaximumChipRadialExtentSum", this.MaximumChipRadialExtentSum);

            info.AddValue("MinimumChipArea", this.MinimumChipArea);
            info.AddValue("MaximumChipArea", this.MaximumChipArea);
            info.AddValue("MaximumChipAreaSum", this.MaximumChipAreaSum);
            info.AddValue("MaximumNumChipParticles", this.MaximumNumChipParticles);

            info.AddValue("HasExclusionZone", this.HasExclusionZone);
            info.AddValue("ExclusionZoneInnerDiameter", this.ExclusionZoneInnerDiameter);
            info.AddValue("ExclusionZoneOuterDiameter", this.ExclusionZoneOuterDiameter);
        }

        /// <summary>
        /// The zone holds no resources, so disposing it has no effect.
        /// </summary>
        public void Dispose()
        {
        }

        /// <summary>
        /// Builds an InspectionZone element stamped with CurVersion. Name, diameters and colour are
        /// always written; each limit only when it differs from its constructor default (minimum
        /// above 0, maximum below MaxValue) and each unit type only when not Dataunit, so
        /// FromXElement's fallbacks restore the omitted ones. Exclusion settings appear only when
        /// HasExclusionZone is true.
        /// </summary>
        public XElement ToXElement()
        {
            XElement zone = new XElement("InspectionZone");

            zone.Add(new XAttribute("Version", CurVersion.ToString()));

            zone.Add(new XElement("Name", Name));
            zone.Add(new XElement("InnerDiameter", InnerDiameter.ToInvariantString()));
            zone.Add(new XElement("OuterDiameter", OuterDiameter.ToInvariantString()));
            // Colour as eight uppercase hex digits including alpha: 0xFFFF0000 becomes "FFFF0000".
            zone.Add(new XElement("OuterDiameterColor", OuterDiameterColor.ToArgb().ToString("X8", CultureInfo.InvariantCulture)));

            // Only a minimum above 0 is written, so a negative minimum is omitted as well and
            // comes back as 0.
            if (MinimumDefectDiameter > 0)
                zone.Add(new XElement("MinimumDefectDiameter", MinimumDefectDiameter.ToInvariantString()));
            if (MaximumDefectDiameter < double.MaxValue)
                zone.Add(new XElement("MaximumDefectDiameter", MaximumDefectDiameter.ToInvariantString()));
            if (MaximumDefectAreaSum < double.MaxValue)
                zone.Add(new XElement("MaximumDefectAreaSum", MaximumDefectAreaSum.ToInvariantString()));
            if (MaxDefectAreaSumUnitType != UnitType.Dataunit)
                zone.Add(new XElement("MaxDefectAreaSumUnitType", MaxDefectAreaSumUnitType.ToString()));
            if (MaximumNumDefectParticles < int.MaxValue)
                zone.Add(new XElement("MaximumNumDefectParticles", MaximumNumDefectParticles.ToInvariantString()));

            if (MinimumScratchWidth > 0)
                zone.Add(new XElement("MinimumScratchWidth", MinimumScratchWidth.ToInvariantString()));
            if (MaximumScratchWidth < double.MaxValue)
                zone.Add(new XElement("MaximumScratchWidth", MaximumScratchWidth.ToInvariantString()));
            if (MaximumNumScratches < int.MaxValue)
                zone.Add(new XElement("MaximumNumScratches", MaximumNumScratches.ToInvariantString()));

            if (MinimumDirtDiameter > 0)
                zone.Add(new XElement("MinimumDirtDiameter", MinimumDirtDiameter.ToInvariantString()));
            if (MaximumDirtDiameter < double.MaxValue)
                zone.Add(new XElement("MaximumDirtDiameter", MaximumDirtDiameter.ToInvariantString()));
            if (MaximumDirtDiameterSum < double.MaxValue)
                zone.Add(new XElement("MaximumDirtDiameterSum", MaximumDirtDiameterSum.ToInvariantString()));

            if (MinimumDirtArea > 0)
                zone.Add(new XElement("MinimumDirtArea", MinimumDirtArea.ToInvariantString()));
            if (MaximumDirtArea < double.MaxValue)
                zone.Add(new XElement("MaximumDirtArea", MaximumDirtArea.ToInvariantString()));
            if (MaximumDirtAreaSum < double.MaxValue)
                zone.Add(new XElement("MaximumDirtAreaSum", MaximumDirtAreaSum.ToInvariantString()));
            if (MaxDirtAreaSumUnitType != UnitType.Dataunit)
                zone.Add(new XElement("MaxDirtAreaSumUnitType", MaxDirtAreaSumUnitType.ToString()));
            if (MaximumNumDirtParticles < int.MaxValue)
                zone.Add(new XElement("MaximumNumDirtParticles", MaximumNumDirtParticles.ToInvariantString()));

            if (MinimumChipDiameter > 0)
                zone.Add(new XElement("MinimumChipDiameter", MinimumChipDiameter.ToInvariantString()));
            if (MaximumChipDiameter < double.MaxValue)
                zone.Add(new XElement("MaximumChipDiameter", MaximumChipDiameter.ToInvariantString()));
            if (MaximumChipDiameterSum < double.MaxValue)
                zone.Add(new XElement("MaximumChipDiameterSum", MaximumChipDiameterSum.ToInvariantString()));

            if (MinimumChipRadialExtent > 0)
                zone.Add(new XElement("MinimumChipRadialExtent", MinimumChipRadialExtent.ToInvariantString()));
            if (MaximumChipRadialExtent < double.MaxValue)
                zone.Add(new XElement("MaximumChipRadialExtent", MaximumChipRadialExtent.ToInvariantString()));
            if (MaximumChipRadialExtentSum < double.MaxValue)
                zone.Add(new XElement("MaximumChipRadialExtentSum", MaximumChipRadialExtentSum.ToInvariantString()));

            if (MinimumChipArea > 0)
                zone.Add(new XElement("MinimumChipArea", MinimumChipArea.ToInvariantString()));
            if (MaximumChipArea < double.MaxValue)
                zone.Add(new XElement("MaximumChipArea", MaximumChipArea.ToInvariantString()));
            if (MaximumChipAreaSum < double.MaxValue)
                zone.Add(new XElement("MaximumChipAreaSum", MaximumChipAreaSum.ToInvariantString()));
            if (MaxChipAreaSumUnitType != UnitType.Dataunit)
                zone.Add(new XElement("MaxChipAreaSumUnitType", MaxChipAreaSumUnitType.ToString()));
            if (MaximumNumChipParticles < int.MaxValue)
                zone.Add(new XElement("MaximumNumChipParticles", MaximumNumChipParticles.ToInvariantString()));

            if (HasExclusionZone)
            {
                // Inside this branch the value written is always "true".
                zone.Add(new XElement("HasExclusionZone", HasExclusionZone ? "true" : "false"));
                zone.Add(new XElement("ExclusionZoneInnerDiameter", ExclusionZoneInnerDiameter.ToInvariantString()));
                zone.Add(new XElement("ExclusionZoneOuterDiameter", ExclusionZoneOuterDiameter.ToInvariantString()));
            }

            // Each binary-only field goes into LegacyInfo only when nonzero or non-empty, and the
            // element is attached only if it got a child; FromXElement restores these so WriteTo
            // can write them again.
            XElement legacy = new XElement("LegacyInfo");
            if (_version != 0)
                legacy.Add(new XElement("version", _version.ToInvariantString()));
            if (_centerType != 0)
                legacy.Add(new XElement("centerType", _centerType.ToInvariantString()));
            if (_circleOverlayData != null && _circleOverlayData.Length > 0)
                legacy.Add(new XElement("circleOverlayData", Convert.ToBase64String(_circleOverlayData)));
            if (_activeCriteria != 0)
                legacy.Add(new XElement("activeCriteria", _activeCriteria.ToInvariantString()));
            if (legacy.Elements().Any())
                zone.Add(legacy);

            return zone;
        }

        /// <summary>
        /// Reassigns every setting from the element, each through a parse whose fallback equals the
        /// constructor default that ToXElement leaves out. Throws
        /// IncompatibleFormatVersionException when the Version attribute is above CurVersion.
        /// </summary>
        public void FromXElement(XElement zone)
        {
            version = MiscUtils.TryParseVersion(zone.GetAttributeValue("Version"));

            // A null version, as when the attribute is absent, passes this check.
            if (version != null && version > CurVersion)
            {
                throw new IncompatibleFormatVersionException(typeof(InspectionZone), CurVersion, version);
            }

            this.Name = zone.GetElementValue("Name", null);
            this.InnerDiameter = MiscUtils.TryParseDouble(zone.GetElementValue("InnerDiameter", null), 0.0);
            this.OuterDiameter = MiscUtils.TryParseDouble(zone.GetElementValue("OuterDiameter", null), 0.0);
            // No alpha is forced here, unlike the import path; the eight-digit value carries its
            // own alpha.
            this.OuterDiameterColor = Color.FromArgb(MiscUtils.TryParseHexInt(zone.GetElementValue("OuterDiameterColor", null), 0));

            this.MinimumDefectDiameter = MiscUtils.TryParseDouble(zone.GetElementValue("MinimumDefectDiameter", null), 0.0);
            this.MaximumDefectDiameter = MiscUtils.TryParseDouble(zone.GetElementValue("MaximumDefectDiameter", null), double.MaxValue);
            this.MaximumDefectAreaSum = MiscUtils.TryParseDouble(zone.GetElementValue("MaximumDefectAreaSum", null), double.MaxValue);
            // ToXElement writes the enum name via ToString, so the stored text is that name.
            this.MaxDefectAreaSumUnitType = MiscUtils.TryParseEnum<UnitType>(zone.GetElementValue("MaxDefectAreaSumUnitType", null), false);
            this.MaximumNumDefectParticles = MiscUtils.TryParseInt(zone.GetElementValue("MaximumNumDefectParticles", null), int.MaxValue);

            this.MinimumScratchWidth = MiscUtils.TryParseDouble(zone.GetElementValue("MinimumScratchWidth", null), 0.0);
            this.MaximumScratchWidth = MiscUtils.TryParseDouble(zone.GetElementValue("MaximumScratchWidth", null), double.MaxValue);
            this.MaximumNumScratches = MiscUtils.TryParseInt(zone.GetElementValue("MaximumNumScratches", null), int.MaxValue);

            this.MinimumDirtDiameter = MiscUtils.TryParseDouble(zone.GetElementValue("MinimumDirtDiameter", null), 0.0);
            this.MaximumDirtDiameter = MiscUtils.TryParseDouble(zone.GetElementValue("MaximumDirtDiameter", null), double.MaxValue);
            this.MaximumDirtDiameterSum = MiscUtils.TryParseDouble(zone.GetElementValue("MaximumDirtDiameterSum", null), double.MaxValue);

            this.MinimumDirtArea = MiscUtils.TryParseDouble(zone.GetElementValue("MinimumDirtArea", null), 0.0);
            this.MaximumDirtArea = MiscUtils.TryParseDouble(zone.GetElementValue("MaximumDirtArea", null), double.MaxValue);
            this.MaximumDirtAreaSum = MiscUtils.TryParseDouble(zone.GetElementValue("MaximumDirtAreaSum", null), double.MaxValue);
            this.MaxDirtAreaSumUnitType = MiscUtils.TryParseEnum<UnitType>(zone.GetElementValue("MaxDirtAreaSumUnitType", null), false);
            this.MaximumNumDirtParticles = MiscUtils.TryParseInt(zone.GetElementValue("MaximumNumDirtParticles", null), int.MaxValue);

            this.MinimumChipDiameter = MiscUtils.TryParseDouble(zone.GetElementValue("MinimumChipDiameter", null), 0.0);
            this.MaximumChipDiameter = MiscUtils.TryParseDouble(zone.GetElementValue("MaximumChipDiameter", null), double.MaxValue);
            this.MaximumChipDiameterSum = MiscUtils.TryParseDouble(zone.GetElementValue("MaximumChipDiameterSum", null), double.MaxValue);

            this.MinimumChipRadialExtent = MiscUtils.TryParseDouble(zone.GetElementValue("MinimumChipRadialExtent", null), 0.0);
            this.MaximumChipRadialExtent = MiscUtils.TryParseDouble(zone.GetElementValue("MaximumChipRadialExtent", null), double.MaxValue);
            this.MaximumChipRadialExtentSum = MiscUtils.TryParseDouble(zone.GetElementValue("MaximumChipRadialExtentSum", null), double.MaxValue);

            this.MinimumChipArea = MiscUtils.TryParseDouble(zone.GetElementValue("MinimumChipArea", null), 0.0);
            this.MaximumChipArea = MiscUtils.TryParseDouble(zone.GetElementValue("MaximumChipArea", null), double.MaxValue);
            this.MaximumChipAreaSum = MiscUtils.TryParseDouble(zone.GetElementValue("MaximumChipAreaSum", null), double.MaxValue);
            this.MaxChipAreaSumUnitType = MiscUtils.TryParseEnum<UnitType>(zone.GetElementValue("MaxChipAreaSumUnitType", null), false);
            this.MaximumNumChipParticles = MiscUtils.TryParseInt(zone.GetElementValue("MaximumNumChipParticles", null), int.MaxValue);

            // For a null version this comparison is false, so an element without a Version
            // attribute leaves the exclusion settings unchanged.
            if (version >= new Version("1.1"))
            {
                this.HasExclusionZone = MiscUtils.TryParseBool(zone.GetElementValue("HasExclusionZone", null), false);

                // Diameters are read only when the exclusion zone is on, matching ToXElement,
                // which writes them only then; otherwise they keep their current values.
                if (HasExclusionZone)
                {
                    this.ExclusionZoneInnerDiameter = MiscUtils.TryParseDouble(zone.GetElementValue("ExclusionZoneInnerDiameter", null), 0.0);
                    this.ExclusionZoneOuterDiameter = MiscUtils.TryParseDouble(zone.GetElementValue("ExclusionZoneOuterDiameter", null), 0.0);
                }
            }

            // Legacy fields change only when LegacyInfo exists. Inside it, a missing
            // circleOverlayData child leaves the overlay unchanged, while _version, _centerType
            // and _activeCriteria get fallback 0.
            XElement legacy = zone.Element("LegacyInfo");
            if (legacy != null)
            {
                this._version = MiscUtils.TryParseDouble(legacy.GetElementValue("version", null), 0.0);
                this._centerType = MiscUtils.TryParseInt(legacy.GetElementValue("centerType", null), 0);
                string circleOverlayData = legacy.GetElementValue("circleOverlayData", null);
                if (circleOverlayData != null)
                {
                    // Convert.FromBase64String throws FormatException when the text is not valid
                    // Base64.
                    this._circleOverlayData = Convert.FromBase64String(circleOverlayData);
                }
                this._activeCriteria = MiscUtils.TryParseInt(legacy.GetElementValue("activeCriteria", null), 0);
            }
        }
    }
}
