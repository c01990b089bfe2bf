/*
 * Describes the features found on a fiber end face and moves them between native analysis
 * structures, FiberChek2 results XML, ISerializable streams and the binary FAST format. The
 * abstract Feature holds the label, pass flag and radial extents shared by every kind and writes
 * them as XML elements. UndefinedFeature, Defect and Scratch add their own data and call that base
 * writer from their own XML writers. Defect and Scratch can each be built from a native structure,
 * an XML node, SerializationInfo or a binary reader. Each binary reader constructor pairs with a
 * FASTSerialize that must write fields in the same order. Every ISerializable reader compares the
 * stored Version with CurVersion and rejects newer data.
 */
using System;
using System.Collections.Generic;
using System.Collections;
using System.Linq;
using System.Text;
using System.Runtime.Serialization;
using System.Xml;
using EVTARA.FIT.DotNetCommons;

namespace EVTARA.FIT.FiberChek.Inspection
{
    /// <summary>
    /// Base for all feature kinds; its properties are read and written by each subclass's
    /// serializers, not here.
    /// </summary>
    [Serializable()]
    public abstract class Feature
    {
        /// <summary>
        /// The feature number
        /// </summary>
        public Int32 Label { get; set; }

        /// <summary>
        /// Indicates whether this feature passed or failed;
        /// </summary>
        public bool Passes { get; set; }

        /// <summary>
        /// The min radial distance from the fiber center of this feature in microns
        /// </summary>
        public double MinRadialExtent { get; set; }

        /// <summary>
        /// The max radial distance from the fiber center of this feature in microns
        /// </summary>
        public double MaxRadialExtent { get; set; }


        /// <summary>
        /// Writes four child elements into whatever element the caller has open. Numbers get four
        /// decimals in the invariant culture, so 12.3 becomes 12.3000. Passes is written as True or
        /// False, which bool.Parse accepts when the XML is read back.
        /// </summary>
        protected void SerializeAsFC2XML(XmlTextWriter xmlWriter)
        {
            xmlWriter.WriteElementString("Label", this.Label.ToInvariantString());
            xmlWriter.WriteElementString("MinRadiusUM", this.MinRadialExtent.ToString("F4", System.Globalization.CultureInfo.InvariantCulture));
            xmlWriter.WriteElementString("MaxRadiusUM", this.MaxRadialExtent.ToString("F4", System.Globalization.CultureInfo.InvariantCulture));
            xmlWriter.WriteElementString("Passes", this.Passes.ToString());
        }
    }

    /// <summary>
    /// Class that represents a feature that has not been classified properly.
    /// </summary>
    [Serializable()]
    public class UndefinedFeature : Feature, ISerializable
    {
        private Version version = UndefinedFeature.CurVersion;
        /// <summary>
        /// Highest stream version the deserializing constructor accepts, and the version new
        /// instances record.
        /// </summary>
        public static readonly Version CurVersion = new Version("1.0");

        public UndefinedFeature() { }

        /// <summary>
        /// Serializes all of the inspection's data as the FiberChek2's results XML string
        /// </summary>
        /// <param name="xmlWriter">The result XML writer.</param>
        public void SerializeAsFC2XML(XmlTextWriter xmlWriter)
        {
            // Writes only the shared elements and opens no wrapping element, so the caller must
            // supply the enclosing one.
            base.SerializeAsFC2XML(xmlWriter);
        }

        #region ISerializable Members

        /// <summary>
        /// A stored version newer than CurVersion throws before any field is read. Label is not
        /// part of this stream, so it keeps its default of 0.
        /// </summary>
        protected UndefinedFeature(SerializationInfo info, StreamingContext context) : this()
        {
            version = info.GetValue("Version", typeof(Version)) as Version;
            if (version > CurVersion)
            {
                throw new IncompatibleFormatVersionException(typeof(UndefinedFeature), CurVersion, version);
            }

            this.Passes = info.GetBoolean("Passes");
            this.MinRadialExtent = info.GetDouble("MinRadialExtent");
            this.MaxRadialExtent = info.GetDouble("MaxRadialExtent");
        }

        public void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            info.AddValue("Version", version);
            info.AddValue("Passes", this.Passes);
            info.AddValue("MinRadialExtent", this.MinRadialExtent);
            info.AddValue("MaxRadialExtent", this.MaxRadialExtent);
        }
        #endregion
    }

    /// <summary>
    /// A fiber feature class that represents a dirt or chip particle
    /// </summary>
    [Serializable()]
    public class Defect : Feature, ISerializable, EVTARA.FIT.SST.FFOS.IFASTSerializable
    {
        /// <summary>
        /// Version 1.1 added Label to the ISerializable stream.
        /// </summary>
        public static readonly Version CurVersion = new Version("1.1");

        /// <summary>
        /// Holds the version read from a stream; GetObjectData writes CurVersion rather than this
        /// field.
        /// </summary>
        private Version version = CurVersion;

        public Defect()
        {
        }

        /// <summary>
        /// Gets or sets the type of defect.
        /// </summary>
        /// <value>The type of the defect.</value>
        public DefectType DefectType { get; set; }

        /// <summary>
        /// The diameter of the dirt particle in microns
        /// </summary>
        public double Diameter { get; set; }

        /// <summary>
        /// The area of the dirt particle in microns squared
        /// </summary>
        public double Area { get; set; }

        /// <summary>
        /// The X position of the centroid of the dirt particle in microns from the fiber center
        /// </summary>
        public double XCentroid { get; set; }

        /// <summary>
        /// The Y position of the centroid of the dirt particle in microns from the fiber center
        /// </summary>
        public double YCentroid { get; set; }

        /// <summary>
        /// Not read or written by any serializer in this class.
        /// </summary>
        [Obsolete]
        public short FeatureIndex { get; set; }

        internal Defect(EVTARA.FIT.FiberChek.Evaluation.PInvokeSupport.Feature particle)
        {
            CopyFrom(particle);
        }

        internal Defect(XmlNode defectNode) : this()
        {
            CopyFrom(defectNode);
        }

        internal void CopyFrom(XmlNode defectNode)
        {
            // The Kind attribute must exist. Its value is upper-cased and compared with DIRT, so
            // the enum name Dirt written by SerializeAsFC2XML reads back as Dirt, and any other
            // value becomes Chip.
            this.DefectType = defectNode.Attributes["Kind"].Value.ToUpper() == "DIRT" ? EVTARA.FIT.FiberChek.Inspection.DefectType.Dirt : EVTARA.FIT.FiberChek.Inspection.DefectType.Chip;
            // Child elements are matched by name and unknown names are ignored; numeric fields go
            // through TryParseInt and TryParseDouble with 0 as the supplied default.
            foreach (XmlNode child in defectNode.ChildNodes)
            {
                switch (child.Name)
                {
                    case "Label":
                        this.Label = child.InnerText.TryParseInt(0);
                        break;
                    case "XCentroidUM":
                        this.XCentroid = child.InnerText.TryParseDouble(0.0d);
                        break;
                    case "YCentroidUM":
                        this.YCentroid = child.InnerText.TryParseDouble(0.0d);
                        break;
                    case "MinRadiusUM":
                        this.MinRadialExtent = child.InnerText.TryParseDouble(0.0d);
                        break;
                    case "MaxRadiusUM":
                        this.MaxRadialExtent = child.InnerText.TryParseDouble(0.0d);
                        break;
                    case "DiameterUM":
                        this.Diameter = child.InnerText.TryParseDouble(0.0d);
                        break;
                    case "AreaUM2":
                        this.Area = child.InnerText.TryParseDouble(0.0d);
                        break;
                    case "Passes":
                        // Unlike the numeric fields, Passes uses bool.Parse, which throws
                        // FormatException for text other than True or False in any casing.
                        this.Passes = bool.Parse(child.InnerText);
                        break;
                    default:
                        break;
                }
            }
        }

        internal void CopyFrom(EVTARA.FIT.FiberChek.Evaluation.PInvokeSupport.Feature defect)
        {
            // Only CHIP maps to Chip; every other native particle kind becomes Dirt.
            this.DefectType = defect.particleData.Kind == EVTARA.FIT.FiberChek.Evaluation.PInvokeSupport.ParticleType.CHIP ? EVTARA.FIT.FiberChek.Inspection.DefectType.Chip : EVTARA.FIT.FiberChek.Inspection.DefectType.Dirt;
            this.Diameter = defect.particleData.DiameterUM;
            this.Area = defect.particleData.AreaUM2;
            this.XCentroid = defect.particleData.XCentroidUM;
            this.YCentroid = defect.particleData.YCentroidUM;

            // Radial extents and the pass value sit on the outer native structure, not in
            // particleData.
            this.MinRadialExtent = defect.MinRadiusUM;
            this.MaxRadialExtent = defect.MaxRadiusUM;
            // Any nonzero native pass value counts as passing.
            this.Passes = defect.Passes != 0;
        }

        /// <summary>
        /// Serializes all of the inspection's data as the FiberChek2's results XML string
        /// </summary>
        /// <param name="xmlWriter">The result XML writer.</param>
        public void SerializeAsFC2XML(XmlTextWriter xmlWriter)
        {
            // Emits a Particle element with a fixed Version attribute of 1.1 and the enum name as
            // Kind. The shared elements and the four defect measurements follow, and
            // CopyFrom(XmlNode) reads them back by the same names.
            xmlWriter.WriteStartElement("Particle");
            xmlWriter.WriteAttributeString("Version", "1.1");
            xmlWriter.WriteAttributeString("Kind", this.DefectType.ToString());
            base.SerializeAsFC2XML(xmlWriter);

            xmlWriter.WriteElementString("DiameterUM", this.Diameter.ToString("F4", System.Globalization.CultureInfo.InvariantCulture));
            xmlWriter.WriteElementString("AreaUM2", this.Area.ToString("F4", System.Globalization.CultureInfo.InvariantCulture));
            xmlWriter.WriteElementString("XCentroidUM", this.XCentroid.ToString("F4", System.Globalization.CultureInfo.InvariantCulture));
            xmlWriter.WriteElementString("YCentroidUM", this.YCentroid.ToString("F4", System.Globalization.CultureInfo.InvariantCulture));

            xmlWriter.WriteEndElement();
        }

        #region ISerializable Members

        protected Defect(SerializationInfo info, StreamingContext context) : this()
        {
            version = info.GetValue("Version", typeof(Version)) as Version;
            if (version > CurVersion)
            {
                throw new IncompatibleFormatVersionException(typeof(Defect), CurVersion, version);
            }

            this.Passes = info.GetBoolean("Passes");
            this.MinRadialExtent = info.GetDouble("MinRadialExtent");
            this.MaxRadialExtent = info.GetDouble("MaxRadialExtent");

            this.DefectType = (DefectType)info.GetInt32("DefectType");
            this.Diameter = info.GetDouble("Diameter");
            this.Area = info.GetDouble("Area");
            this.XCentroid = info.GetDouble("XCentroid");
            this.YCentroid = info.GetDouble("YCentroid");
            // For example, a stream stored as 1.0 skips this read and Label stays 0, while a 1.1
            // stream restores it.
            if (version >= new Version("1.1"))
            {
                this.Label = info.GetInt32("Label");
            }
        }

        public void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            // Because CurVersion is written, every stream from here carries Label and is read back
            // through the 1.1 branch.
            info.AddValue("Version", CurVersion);
            info.AddValue("Passes", this.Passes);
            info.AddValue("MinRadialExtent", this.MinRadialExtent);
            info.AddValue("MaxRadialExtent", this.MaxRadialExtent);

            info.AddValue("DefectType", (int)this.DefectType);
            info.AddValue("Diameter", this.Diameter);
            info.AddValue("Area", this.Area);
            info.AddValue("XCentroid", this.XCentroid);
            info.AddValue("YCentroid", this.YCentroid);
            info.AddValue("Label", this.Label);
        }
        #endregion

        #region IFASTSerializable Members
        /// <summary>
        /// The FAST form has no version marker; fields are read in exactly the order FASTSerialize
        /// writes them, so both methods must change together.
        /// </summary>
        public Defect(EVTARA.FIT.SST.FFOS.BinaryReaderEx reader)
        {
            this.Passes = reader.ReadBoolean();
            this.MinRadialExtent = reader.ReadDouble();
            this.MaxRadialExtent = reader.ReadDouble();

            this.DefectType = (DefectType)reader.ReadInt32();
            this.Diameter = reader.ReadDouble();
            this.Area = reader.ReadDouble();
            this.XCentroid = reader.ReadDouble();
            this.YCentroid = reader.ReadDouble();
            this.Label = reader.ReadInt32();
        }

        /// <summary>
        /// A field added here must go in at the same position in the reader constructor, otherwise
        /// every later value is read from the wrong bytes.
        /// </summary>
        public void FASTSerialize(EVTARA.FIT.SST.FFOS.BinaryWriterEx writer)
        {
            writer.Write(this.Passes);
            writer.Write(this.MinRadialExtent);
            writer.Write(this.MaxRadialExtent);

            writer.Write((int)this.DefectType);
            writer.Write(this.Diameter);
            writer.Write(this.Area);
            writer.Write(this.XCentroid);
            writer.Write(this.YCentroid);
            writer.Write(this.Label);
        }
        #endregion
    }

    /// <summary>
    /// A fiber feature class that represents a scratch
    /// </summary>
    [Serializable()]
    public class Scratch : Feature, ISerializable, EVTARA.FIT.SST.FFOS.IFASTSerializable
    {
        public static readonly Version CurVersion = new Version("1.1");

        private Version version = CurVersion;

        public Scratch()
        {
            // Constructors that chain here get an empty, non-null list that CopyFrom can clear and
            // refill.
            this.Zones = new List<int>();
        }

        /// <summary>
        /// Gets or sets the type of defect.
        /// </summary>
        /// <value>The type of the defect.</value>
        public ScratchType ScratchType { get; set; }

        /// <summary>
        /// The X coord of the first end of the scratch in microns
        /// </summary>
        public double X1 { get; set; }

        /// <summary>
        /// The Y coord of the first end of the scratch in microns
        /// </summary>
        public double Y1 { get; set; }

        /// <summary>
        /// The X coord of the second end of the scratch in microns
        /// </summary>
        public double X2 { get; set; }

        /// <summary>
        /// The Y coord of the second end of the scratch in microns
        /// </summary>
        public double Y2 { get; set; }

        /// <summary>
        /// The length of the scratch in microns
        /// </summary>
        public double Length { get; set; }

        /// <summary>
        /// The width of the scratch in microns
        /// </summary>
        public double Width { get; set; }

        /// <summary>
        /// The quality factor of the scratch 
        /// </summary>
        public double Quality { get; set; }

        public bool IntersectsCore { get; set; }

        /// <summary>
        /// Zone indices taken from the native bitmask, each from 0 to 7; the XML writer turns them
        /// into profile zone names.
        /// </summary>
        public IList<int> Zones { get; private set; }

        internal Scratch(EVTARA.FIT.FiberChek.Evaluation.PInvokeSupport.Feature scratch) : this()
        {
            this.CopyFrom(scratch, false);
        }

        /// <summary>
        /// When invertYAxis is true both Y end points are negated, for example 3.5 becomes -3.5,
        /// while X values are left as they are.
        /// </summary>
        internal Scratch(EVTARA.FIT.FiberChek.Evaluation.PInvokeSupport.Feature scratch, bool invertYAxis) : this()
        {
            this.CopyFrom(scratch, invertYAxis);
        }

        internal Scratch(XmlNode scratchNode, bool invertYAxis) : this()
        {
            CopyFrom(scratchNode, invertYAxis);
        }

        internal void CopyFrom(XmlNode scratchNode, bool invertYAxis)
        {
            // The Polarity attribute must exist; only the exact text Dark gives Dark, and any
            // other value or casing becomes Light.
            this.ScratchType = scratchNode.Attributes["Polarity"].Value == "Dark" ? EVTARA.FIT.FiberChek.Inspection.ScratchType.Dark : EVTARA.FIT.FiberChek.Inspection.ScratchType.Light;
            foreach (XmlNode child in scratchNode.ChildNodes)
            {
                string name = child.Name;
                switch (name)
                {
                    case "Label":
                        this.Label = child.InnerText.TryParseInt(0);
                        break;
                    case "X1UM":
                        this.X1 = child.InnerText.TryParseDouble(0.0d);
                        break;
                    case "X2UM":
                        this.X2 = child.InnerText.TryParseDouble(0.0d);
                        break;
                    case "Y1UM":
                        double y1 = child.InnerText.TryParseDouble(0.0d);
                        this.Y1 = invertYAxis ? (y1 * -1.0d) : y1;
                        break;
                    case "Y2UM":
                        double y2 = child.InnerText.TryParseDouble(0.0d);
                        this.Y2 = invertYAxis ? (y2 * -1.0d) : y2;
                        break;
                    case "MinRadiusUM":
                        this.MinRadialExtent = child.InnerText.TryParseDouble(0.0d);
                        break;
                    case "MaxRadiusUM":
                        this.MaxRadialExtent = child.InnerText.TryParseDouble(0.0d);
                        break;
                    // Both the UM names and the plain names are accepted because SerializeAsFC2XML
                    // writes Length and Width without the UM suffix.
                    case "LengthUM":
                    case "Length":
                        this.Length = child.InnerText.TryParseDouble(0.0d);
                        break;
                    case "WidthUM":
                    case "Width":
                        this.Width = child.InnerText.TryParseDouble(0.0d);
                        break;
                    case "Quality":
                        this.Quality = child.InnerText.TryParseDouble(0.0d);
                        break;
                    case "IntersectsCore":
                        this.IntersectsCore = bool.Parse(child.InnerText);
                        break;
                    case "Passes":
                        this.Passes = bool.Parse(child.InnerText);
                        break;
                    // CopyFrom has no profile to map the written zone names back to indices, so
                    // Zones keeps its current contents.
                    case "Zones":
                        //zones are not read
                        break;
                    default:
                        break;
                }
            }
        }

        internal void CopyFrom(EVTARA.FIT.FiberChek.Evaluation.PInvokeSupport.Feature scratch, bool invertYAxis)
        {
            // Only DARK maps to Dark; every other native polarity becomes Light.
            this.ScratchType = scratch.scratchData.Polarity == EVTARA.FIT.FiberChek.Evaluation.PInvokeSupport.ScratchType.DARK ? EVTARA.FIT.FiberChek.Inspection.ScratchType.Dark : EVTARA.FIT.FiberChek.Inspection.ScratchType.Light;
            this.X1 = scratch.scratchData.X1UM;
            this.Y1 = invertYAxis ? (scratch.scratchData.Y1UM * -1.0d) : scratch.scratchData.Y1UM;
            this.X2 = scratch.scratchData.X2UM;
            this.Y2 = invertYAxis ? (scratch.scratchData.Y2UM * -1.0d) : scratch.scratchData.Y2UM;
            this.Length = scratch.scratchData.LengthUM;
            this.Width = scratch.scratchData.WidthUM;
            this.Quality = scratch.scratchData.Quality;
            // Only the native value 1 sets IntersectsCore, and likewise only 1 counts as passing
            // further down.
            this.IntersectsCore = scratch.scratchData.IntersectsCore == 1;
            // Cleared first so repeated CopyFrom calls do not pile up zones.
            this.Zones.Clear();
            // Bits 0 to 7 of the native mask become zone indices; a mask of 5 (binary 101) gives
            // Zones {0, 2}, and higher bits are ignored.
            for (int i = 0; i < 8; i++)
            {
                if ((scratch.scratchData.Zones & (1 << i)) > 0)
                {
                    this.Zones.Add(i);
                }
            }

            this.MinRadialExtent = scratch.MinRadiusUM;
            this.MaxRadialExtent = scratch.MaxRadiusUM;
            this.Passes = scratch.Passes == 1;
        }

        /// <summary>
        /// Serializes all of the inspection's data as the FiberChek2's results XML string
        /// </summary>
        /// <param name="xmlWriter">The result XML writer.</param>
        public void SerializeAsFC2XML(XmlTextWriter xmlWriter, EVTARA.FIT.FiberChek.Profiles.InspectionProfile profile)
        {
            // Writes a Scratch element whose Polarity is the enum name that CopyFrom(XmlNode)
            // compares with Dark; Quality, Width and Length use names without the UM suffix.
            xmlWriter.WriteStartElement("Scratch");
            xmlWriter.WriteAttributeString("Version", "1.1");
            xmlWriter.WriteAttributeString("Polarity", this.ScratchType.ToString());
            base.SerializeAsFC2XML(xmlWriter);

            xmlWriter.WriteElementString("X1UM", this.X1.ToString("F4", System.Globalization.CultureInfo.InvariantCulture));
            xmlWriter.WriteElementString("Y1UM", this.Y1.ToString("F4", System.Globalization.CultureInfo.InvariantCulture));
            xmlWriter.WriteElementString("X2UM", this.X2.ToString("F4", System.Globalization.CultureInfo.InvariantCulture));
            xmlWriter.WriteElementString("Y2UM", this.Y2.ToString("F4", System.Globalization.CultureInfo.InvariantCulture));
            xmlWriter.WriteElementString("Quality", this.Quality.ToString("F4", System.Globalization.CultureInfo.InvariantCulture));
            xmlWriter.WriteElementString("Width", this.Width.ToString("F4", System.Globalization.CultureInfo.InvariantCulture));
            xmlWriter.WriteElementString("Length", this.Length.ToString("F4", System.Globalization.CultureInfo.InvariantCulture));
            xmlWriter.WriteElementString("IntersectsCore", this.IntersectsCore.ToString());

            StringBuilder sb = new StringBuilder();
            // Zones is null when the binary reader constructor's ReadList call fails, since that
            // constructor does not chain to the parameterless one, or when the ISerializable
            // stream stored a null list.
            if (this.Zones != null)
            {
                foreach (int zoneNumber in this.Zones)
                {
                    // Indices with no matching zone in the profile's criteria are skipped; with
                    // zone names A, B, C, Zones {0, 2, 5} writes A,C.
                    if (zoneNumber < profile.Criteria.Zones.Count)
                    {
                        sb.AppendFormat("{0},", profile.Criteria.Zones[zoneNumber].Name);
                    }
                }
                if (sb.Length > 0)
                {
                    // Drops the trailing comma; if no index matched, the Zones element is left out
                    // altogether.
                    sb.Length--;
                    xmlWriter.WriteElementString("Zones", sb.ToString());
                }
            }

            xmlWriter.WriteEndElement(); 
        }
        #region ISerializable Members

        /// <summary>
        /// Rejects streams newer than CurVersion; Label is read only from 1.1 streams and otherwise
        /// stays 0.
        /// </summary>
        protected Scratch(SerializationInfo info, StreamingContext context) : this()
        {
            version = info.GetValue("Version", typeof(Version)) as Version;
            if (version > Scratch.CurVersion)
            {
                throw new IncompatibleFormatVersionException(typeof(Scratch), CurVersion, version);
            }

            this.Passes = info.GetBoolean("Passes");
            this.MinRadialExtent = info.GetDouble("MinRadialExtent");
            this.MaxRadialExtent = info.GetDouble("MaxRadialExtent");

            this.ScratchType = (ScratchType)info.GetInt32("ScratchType");
            this.X1 = info.GetDouble("X1");
            this.Y1 = info.GetDouble("Y1");
            this.X2 = info.GetDouble("X2");
            this.Y2 = info.GetDouble("Y2");
            this.Length = info.GetDouble("Length");
            this.Width = info.GetDouble("Width");
            this.Quality = info.GetDouble("Quality");
            this.IntersectsCore = info.GetBoolean("IntersectsCore");
            this.Zones = info.GetValue("Zones", typeof(List<int>)) as List<int>;
            if (version >= new Version("1.1"))
            {
                this.Label = info.GetInt32("Label");
            }
        }

        /// <summary>
        /// Writes the stored version field rather than CurVersion, so a feature read from a 1.0
        /// stream is written back marked 1.0.
        /// </summary>
        public void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            info.AddValue("Version", this.version);
            info.AddValue("Passes", this.Passes);
            info.AddValue("MinRadialExtent", this.MinRadialExtent);
            info.AddValue("MaxRadialExtent", this.MaxRadialExtent);

            info.AddValue("ScratchType", (int)this.ScratchType);
            info.AddValue("X1", this.X1);
            info.AddValue("Y1", this.Y1);
            info.AddValue("X2", this.X2);
            info.AddValue("Y2", this.Y2);
            info.AddValue("Length", this.Length);
            info.AddValue("Width", this.Width);
            info.AddValue("Quality", this.Quality);
            info.AddValue("IntersectsCore", this.IntersectsCore);
            info.AddValue("Zones", this.Zones as List<int>);
            info.AddValue("Label", this.Label);
        }
        #endregion

        #region IFASTSerializable Members

        /// <summary>
        /// Reads fields in the order FASTSerialize writes them; Zones is assigned only when
        /// ReadList reports success.
        /// </summary>
        public Scratch(EVTARA.FIT.SST.FFOS.BinaryReaderEx reader)
        {
            this.Passes = reader.ReadBoolean();
            this.MinRadialExtent = reader.ReadDouble();
            this.MaxRadialExtent = reader.ReadDouble();

            this.ScratchType = (ScratchType)reader.ReadInt32();
            this.X1 = reader.ReadDouble();
            this.Y1 = reader.ReadDouble();
            this.X2 = reader.ReadDouble();
            this.Y2 = reader.ReadDouble();
            this.Length = reader.ReadDouble();
            this.Width = reader.ReadDouble();
            this.Quality = reader.ReadDouble();
            this.IntersectsCore = reader.ReadBoolean();
            List<int> zones = new List<int>();
            if (reader.ReadList(zones))
            {
                this.Zones = zones;
            }
            this.Label = reader.ReadInt32();
        }

        /// <summary>
        /// Zones goes between IntersectsCore and Label, the position where the reader constructor
        /// calls ReadList.
        /// </summary>
        public void FASTSerialize(EVTARA.FIT.SST.FFOS.BinaryWriterEx writer)
        {
            writer.Write(this.Passes);
            writer.Write(this.MinRadialExtent);
            writer.Write(this.MaxRadialExtent);

            writer.Write((int)this.ScratchType);
            writer.Write(this.X1);
            writer.Write(this.Y1);
            writer.Write(this.X2);
            writer.Write(this.Y2);
            writer.Write(this.Length);
            writer.Write(this.Width);
            writer.Write(this.Quality);
            writer.Write(this.IntersectsCore);
            writer.Write(this.Zones);
            writer.Write(this.Label);
        }
        #endregion
    }
}
