/*
 * Holds the outcome of inspecting one zone: five summary pass flags, per-category totals, ignored
 * and failed counts, area and diameter sums, and one flag per individual limit check. Instances
 * are built from a native zone result, whose IsFail bit mask is decoded here, or from an
 * InspectionZone XML element, from .NET ISerializable data, or from a BinaryReaderEx stream.
 * GetObjectData pairs with the protected serialization constructor by key name, while
 * FASTSerialize pairs with the BinaryReaderEx constructor by write order alone. SerializeAsFC2XML
 * writes only part of what the XmlNode constructor reads, so an XML round trip drops the failed
 * counts, diameter sums and per-check results.
 */
using System;
using System.Text;
using System.Xml;
using System.Runtime.Serialization;
using EVTARA.FIT.FiberChek.Evaluation.PInvokeSupport;
using EVTARA.FIT.FiberChek.Profiles;
using System.Xml.Serialization;
using EVTARA.FIT.SST.FFOS;
using EVTARA.FIT.DotNetCommons;
using System.Globalization;

namespace EVTARA.FIT.FiberChek.Evaluation
{
    /// <summary>
    /// Serializable is needed alongside ISerializable so that the formatter calls GetObjectData and
    /// the protected SerializationInfo constructor instead of copying fields itself.
    /// </summary>
    [Serializable]
    public class ZoneEvaluationResult : ISerializable, IFASTSerializable
    { 
        /// <summary>
        /// Highest format version the serialization constructor accepts; newer data is rejected
        /// there with IncompatibleFormatVersionException.
        /// </summary>
        public static readonly Version CurVersion = new Version("1.0");
        /// <summary>
        /// Starts at CurVersion but is replaced by whatever version the serialization constructor
        /// reads, so an object loaded from older data writes that older number back out in
        /// GetObjectData. The binary path neither reads nor writes it.
        /// </summary>
        private Version version = CurVersion;

        #region Properties
        /// <summary>
        /// Taken from the Zone, from the ZoneName attribute or from either serialized stream; both
        /// GetObjectData and FASTSerialize write it as their last value.
        /// </summary>
        public String Name { get; set; }
        /// <summary>
        /// Only the XmlNode constructor sets InnerDiameter and OuterDiameter. Neither serializer
        /// stores them, and SerializeAsFC2XML writes the InspectionZone's diameters instead, so
        /// objects from any other source read 0 here.
        /// </summary>
        public double InnerDiameter { get; set; }
        public double OuterDiameter { get; set; }
        /// <summary>
        /// In the native constructor PassesAll is true only when IsFail is zero. Any set bit above
        /// 0x10000 lies outside all four category masks, so it makes PassesAll false while every
        /// category flag stays true.
        /// </summary>
        public bool PassesAll { get; set; }
        public bool PassesDefects { get; set; }
        public bool PassesScratches { get; set; }
        public bool PassesDirt { get; set; }
        public bool PassesChips { get; set; }

        /// <summary>
        /// Failed counts are computed only in the native constructor, by the threshold rule given
        /// there; the XML constructor never sets them, so they stay 0 for XML input.
        /// </summary>
        public int TotalDefectCount { get; set; }
        public int IgnoredDefectCount { get; set; }
        public int FailedDefectCount { get; set; }
        public Double DefectAreaSum { get; set; }

        public int TotalScratchCount { get; set; }
        public int IgnoredScratchCount { get; set; }
        public int FailedScratchCount { get; set; }

        public int TotalDirtCount { get; set; }
        public int IgnoredDirtCount { get; set; }
        public int FailedDirtCount { get; set; }
        public double DirtAreaSum { get; set; }
        public Double DirtDiameterSum { get; set; }

        public int TotalChipCount { get; set; }
        public int IgnoredChipCount { get; set; }
        public int FailedChipCount { get; set; }
        public double ChipAreaSum { get; set; }
        public Double ChipDiameterSum { get; set; }
        public Double ChipRadialExtentSum { get; set; }

        /// <summary>
        /// In the native and XML constructors each category flag above equals the AND of its
        /// group's flags here, because each category mask is the union of that group's bits, for
        /// example 0x7000 = 0x1000 | 0x2000 | 0x4000.
        /// </summary>
        public bool PassesMaxDefectDiam { get; set; }
        public bool PassesMaxDefectAreaSum { get; set; }
        public bool PassesMaxNumDefects { get; set; }

        public bool PassesMaxScratchWidth { get; set; }
        public bool PassesMaxNumScratches { get; set; }

        public bool PassesMaxDirtDiam { get; set; }
        public bool PassesMaxDirtDiamSum { get; set; }
        public bool PassesMaxDirtArea { get; set; }
        public bool PassesMaxDirtAreaSum { get; set; }
        public bool PassesMaxNumDirtParticles { get; set; }

        public bool PassesMaxChipDiam { get; set; }
        public bool PassesMaxChipDiamSum { get; set; }
        public bool PassesMaxChipRadExt { get; set; }
        public bool PassesMaxChipRadExtSum { get; set; }
        public bool PassesMaxChipArea { get; set; }
        public bool PassesMaxChipAreaSum { get; set; }
        public bool PassesMaxNumChipParticles { get; set; }

        #endregion

        /// <summary>
        /// Only the five summary flags start true. Counts, sums and the per-check PassesMax flags
        /// keep their defaults of 0 and false. The serialization constructor chains here and then
        /// overwrites every value.
        /// </summary>
        public ZoneEvaluationResult()
        {
            PassesAll = true;
            PassesDefects = true;
            PassesScratches = true;
            PassesDirt = true;
            PassesChips = true;
        }

        /// <summary>
        /// Decodes one native ZoneResult. The IsFail mask drives every flag and the counts and sums
        /// are copied across; the Zone supplies only the Name and the four MaxNum limits used to
        /// choose each failed count. Neither diameter is set here.
        /// </summary>
        internal ZoneEvaluationResult(Zone zoneInfo, ZoneResult zoneResult)
        {
            Name = zoneInfo.Name; 
            PassesAll = zoneResult.IsFail == 0;
            // Worked example: IsFail = 0x2001 gives PassesAll false, PassesDefects false (0x2000
            // lies in 0x7000), PassesDirt false (0x01 lies in 0x1F), and leaves PassesScratches
            // and PassesChips true.
            PassesDefects = (zoneResult.IsFail & 0x7000) == 0;      // max defect area, area sum and # defects
            PassesScratches = (zoneResult.IsFail & 0x18000) == 0;   // Max scratch width and # scratches
            PassesDirt = (zoneResult.IsFail & 0x1F) == 0;           // max dirt area, diameter, and sums, and #'s
            PassesChips = (zoneResult.IsFail & 0xFE0) == 0;         // max chip area, diameter, and sums and #'s

            //stuff from the zone result
            TotalDefectCount = zoneResult.NumDefect;
            IgnoredDefectCount = zoneResult.NumIgnoredDefect;
            // When the total reaches the zone's maximum count, every particle of the category
            // counts as failed; otherwise only the over-limit count is used. With MaxNumDefect 5,
            // NumDefect 7 and NumOverMaxDefect 2 the result is 7, while NumDefect 3 and
            // NumOverMaxDefect 1 give 1. A maximum of 0 always takes the total. Scratches, dirt
            // and chips below follow the same rule.
            FailedDefectCount = zoneResult.NumDefect >= zoneInfo.MaxNumDefect ? zoneResult.NumDefect : zoneResult.NumOverMaxDefect; // Sometimes we get here when we fail because we hit max defects...
            DefectAreaSum = zoneResult.SumDefectArea;

            TotalScratchCount = zoneResult.NumScratch;
            IgnoredScratchCount = zoneResult.NumIgnoredScratch;
            // Same threshold rule as for defects, compared against MaxNumScratch.
            FailedScratchCount = zoneResult.NumScratch >= zoneInfo.MaxNumScratch ? zoneResult.NumScratch : zoneResult.NumOverMaxScratch;

            TotalDirtCount = zoneResult.NumDirt;
            IgnoredDirtCount = zoneResult.NumIgnoredDirt;
            DirtAreaSum = zoneResult.SumDirtArea;
            DirtDiameterSum = zoneResult.SumDirtDiam;
            // Same threshold rule, compared against MaxNumDirt; this is set after the sums, but
            // none of these assignments depend on each other.
            FailedDirtCount = zoneResult.NumDirt >= zoneInfo.MaxNumDirt ? zoneResult.NumDirt : zoneResult.NumOverMaxDirt;

            TotalChipCount = zoneResult.NumChip;
            IgnoredChipCount = zoneResult.NumIgnoredChip;
            ChipAreaSum = zoneResult.SumChipArea;
            ChipDiameterSum = zoneResult.SumChipDiam;
            // Chips alone carry a radial extent sum, copied from SumChipExtent.
            ChipRadialExtentSum = zoneResult.SumChipExtent;
            // Same threshold rule, compared against MaxNumChip.
            FailedChipCount = zoneResult.NumChip >= zoneInfo.MaxNumChip ? zoneResult.NumChip : zoneResult.NumOverMaxChip;


            // Get individual result states;
            PassesMaxDefectDiam = (zoneResult.IsFail & 0x1000) == 0;        //MaxDefectParticleDiameter
            PassesMaxDefectAreaSum = (zoneResult.IsFail & 0x2000) == 0;     //MaxDefectParticleSum
            PassesMaxNumDefects = (zoneResult.IsFail & 0x4000) == 0;        //MaxDefectParticleOver

            // The width check owns the higher bit 0x10000 and the count check 0x8000, the reverse
            // of the order in which the properties are declared.
            PassesMaxScratchWidth = (zoneResult.IsFail & 0x10000) == 0;     //MaxScratchWidth
            PassesMaxNumScratches = (zoneResult.IsFail & 0x8000) == 0;      //MaxScratch

            // Dirt bits do not follow the declaration order either: area is 0x02, diameter sum
            // 0x04 and area sum 0x08.
            PassesMaxDirtDiam = (zoneResult.IsFail & 0x01) == 0;            //MaxDirtParticleDiameter
            PassesMaxDirtDiamSum = (zoneResult.IsFail & 0x04) == 0;         //MaxDirtParticleDiameterSum
            PassesMaxDirtArea = (zoneResult.IsFail & 0x02) == 0;            //MaxDirtParticleArea
            PassesMaxDirtAreaSum = (zoneResult.IsFail & 0x08) == 0;         //MaxDirtParticleSum
            PassesMaxNumDirtParticles = (zoneResult.IsFail & 0x10) == 0;    //MaxDirtParticleOver
        
            // Chip radial extent takes the lowest chip bit 0x20, so a mask of exactly 0x20 clears
            // only PassesMaxChipRadExt, PassesChips and PassesAll.
            PassesMaxChipDiam = (zoneResult.IsFail & 0x40) == 0;            //MaxChipParticleDiameter
            PassesMaxChipDiamSum = (zoneResult.IsFail & 0x200) == 0;        //MaxChipParticleDiameterSum
            PassesMaxChipRadExt = (zoneResult.IsFail & 0x20) == 0;          //MaxChipParticleRadialExtent
            PassesMaxChipRadExtSum = (zoneResult.IsFail & 0x100) == 0;      //MaxChipParticleRadialExtentSum
            PassesMaxChipArea = (zoneResult.IsFail & 0x80) == 0;            //MaxChipParticleArea
            PassesMaxChipAreaSum = (zoneResult.IsFail & 0x400) == 0;        //MaxChipParticleSum
            PassesMaxNumChipParticles = (zoneResult.IsFail & 0x800) == 0;   //MaxChipParticleOver

        }

        /// <summary>
        /// Reads an InspectionZone element of the shape SerializeAsFC2XML writes. It does not chain
        /// to the default constructor, so any summary flag whose element is absent stays false. If
        /// the ZoneName attribute is missing, the attribute indexer returns null and this line
        /// throws NullReferenceException.
        /// </summary>
        internal ZoneEvaluationResult(XmlNode zoneInfo)
        {
            Name = zoneInfo.Attributes["ZoneName"].Value;

            // Child elements are matched by exact, case-sensitive name and may come in any order;
            // unknown names are skipped, and a repeated name overwrites the earlier value.
            foreach (XmlNode curNode in zoneInfo.ChildNodes)
            {
                switch (curNode.Name)
                {
                    case "Passes":
                        // Boolean.Parse accepts "True" or "False" ignoring case, which matches
                        // what bool.ToString writes in SerializeAsFC2XML, and throws
                        // FormatException on any other text.
                        PassesAll = Boolean.Parse(curNode.InnerText);
                        break;
                    case "PassesDirt":
                        PassesDirt = Boolean.Parse(curNode.InnerText);
                        break;
                    case "PassesChips":
                        PassesChips = Boolean.Parse(curNode.InnerText);
                        break;
                    case "PassesDefects":
                        PassesDefects = Boolean.Parse(curNode.InnerText);
                        break;
                    case "PassesScratches":
                        PassesScratches = Boolean.Parse(curNode.InnerText);
                        break;
                    case "InnerDiameterUM":
                        InnerDiameter = curNode.InnerText.TryParseDouble();
                        break;
                    case "OuterDiameterUM":
                        OuterDiameter = curNode.InnerText.TryParseDouble();
                        break;
                    case "DirtParticleCount":
                        TotalDirtCount = curNode.InnerText.TryParseInt();
                        break;
                    case "IgnoredDirtParticleCount":
                        IgnoredDirtCount = curNode.InnerText.TryParseInt();
                        break;
                    case "DirtParticleAreaUM2":
                        DirtAreaSum = curNode.InnerText.TryParseDouble();
                        break;
                    case "ChipParticleAreaUM2":
                        ChipAreaSum = curNode.InnerText.TryParseDouble();
                        break;
                    case "DefectParticleAreaUM2":
                        DefectAreaSum = curNode.InnerText.TryParseDouble();
                        break;
                    case "ChipParticleCount":
                        TotalChipCount = curNode.InnerText.TryParseInt();
                        break;
                    case "IgnoredChipParticleCount":
                        IgnoredChipCount = curNode.InnerText.TryParseInt();
                        break;
                    case "DefectParticleCount":
                        TotalDefectCount = curNode.InnerText.TryParseInt();
                        break;
                    case "IgnoredDefectParticleCount":
                        IgnoredDefectCount = curNode.InnerText.TryParseInt();
                        break;
                    case "ScratchCount":
                        TotalScratchCount = curNode.InnerText.TryParseInt();
                        break;
                    case "IgnoredScratchCount":
                        IgnoredScratchCount = curNode.InnerText.TryParseInt();
                        break;
                    // These four elements are recognised but their values are discarded, so failed
                    // counts and the dirt and chip diameter and extent sums remain 0 for XML
                    // input.
                    case "ChipOverMaxDiameterCount":
                        break;
                    case "DefectOverMaxDiameterCount":
                        break;
                    case "DirtOverMaxDiameterCount":
                        break;
                    case "ScratchOverMaxWidth":
                        break;
                }
            }

            // ResultMask is taken from an attribute rather than a child element and parsed by
            // TryParseHexInt. When it is absent the mask is 0 and every PassesMax flag becomes
            // true, whatever the summary elements said. A parsed mask of 0x8000 clears only
            // PassesMaxNumScratches.
            var resultMask = zoneInfo.Attributes["ResultMask"] != null ? zoneInfo.Attributes["ResultMask"].InnerText.TryParseHexInt() : 0;
            PassesMaxDefectDiam = (resultMask & 0x1000) == 0;        //MaxDefectParticleDiameter
            PassesMaxDefectAreaSum = (resultMask & 0x2000) == 0;     //MaxDefectParticleSum
            PassesMaxNumDefects = (resultMask & 0x4000) == 0;        //MaxDefectParticleOver

            PassesMaxScratchWidth = (resultMask & 0x10000) == 0;     //MaxScratchWidth
            PassesMaxNumScratches = (resultMask & 0x8000) == 0;      //MaxScratch

            PassesMaxDirtDiam = (resultMask & 0x01) == 0;            //MaxDirtParticleDiameter
            PassesMaxDirtDiamSum = (resultMask & 0x04) == 0;         //MaxDirtParticleDiameterSum
            PassesMaxDirtArea = (resultMask & 0x02) == 0;            //MaxDirtParticleArea
            PassesMaxDirtAreaSum = (resultMask & 0x08) == 0;         //MaxDirtParticleSum
            PassesMaxNumDirtParticles = (resultMask & 0x10) == 0;    //MaxDirtParticleOver
        
            PassesMaxChipDiam = (resultMask & 0x40) == 0;            //MaxChipParticleDiameter
            PassesMaxChipDiamSum = (resultMask & 0x200) == 0;        //MaxChipParticleDiameterSum
            PassesMaxChipRadExt = (resultMask & 0x20) == 0;          //MaxChipParticleRadialExtent
            PassesMaxChipRadExtSum = (resultMask & 0x100) == 0;      //MaxChipParticleRadialExtentSum
            PassesMaxChipArea = (resultMask & 0x80) == 0;            //MaxChipParticleArea
            PassesMaxChipAreaSum = (resultMask & 0x400) == 0;        //MaxChipParticleSum
            PassesMaxNumChipParticles = (resultMask & 0x800) == 0;   //MaxChipParticleOver
        }

      
        /// <summary>
        /// Writes one InspectionZone element holding the summary flags, totals and area sums, then
        /// closes it, so the writer must be at a point where an element may start. Both diameters
        /// come from the inspectionZone argument, not from this object's own properties. Ignored
        /// counts, failed counts, diameter sums and the ResultMask attribute are not written.
        /// </summary>
        public void SerializeAsFC2XML(XmlTextWriter xmlWriter, InspectionZone inspectionZone)
        {
            xmlWriter.WriteStartElement("InspectionZone");
            xmlWriter.WriteAttributeString("ZoneName", Name);
            // bool.ToString writes "True" or "False", the form that Boolean.Parse in the XmlNode
            // constructor reads back.
            xmlWriter.WriteElementString("Passes", PassesAll.ToString());
            xmlWriter.WriteElementString("PassesDirt", PassesDirt.ToString());
            xmlWriter.WriteElementString("PassesChips", PassesChips.ToString());
            xmlWriter.WriteElementString("PassesDefects", PassesDefects.ToString());
            xmlWriter.WriteElementString("PassesScratches", PassesScratches.ToString());
            // F2 with the invariant culture always gives two decimals and a period separator: 62.5
            // becomes "62.50" and 9.999 becomes "10.00".
            xmlWriter.WriteElementString("InnerDiameterUM", inspectionZone.InnerDiameter.ToString("F2", CultureInfo.InvariantCulture));
            xmlWriter.WriteElementString("OuterDiameterUM", inspectionZone.OuterDiameter.ToString("F2", CultureInfo.InvariantCulture));
            xmlWriter.WriteElementString("DirtParticleCount", TotalDirtCount.ToString());
            // Doubles use the invariant culture so that the decimal separator does not depend on
            // the machine's locale.
            xmlWriter.WriteElementString("DirtParticleAreaUM2", DirtAreaSum.ToString(CultureInfo.InvariantCulture));
            xmlWriter.WriteElementString("ChipParticleCount", TotalChipCount.ToString());
            xmlWriter.WriteElementString("ChipParticleAreaUM2", ChipAreaSum.ToString(CultureInfo.InvariantCulture));
            xmlWriter.WriteElementString("ScratchCount", TotalScratchCount.ToString());
            xmlWriter.WriteElementString("DefectParticleCount", TotalDefectCount.ToString());
            xmlWriter.WriteElementString("DefectParticleAreaUM2", DefectAreaSum.ToString(CultureInfo.InvariantCulture));

            xmlWriter.WriteEndElement();
        }

        #region ISerializable Members

        /// <summary>Build object from info</summary>
        protected ZoneEvaluationResult(SerializationInfo info, StreamingContext context) : this()
        {
            // The version is read first so that a newer format is rejected before any other key is
            // looked up. Equal or older versions are read with the current key set, so a key that
            // the stored data lacks makes its getter throw SerializationException, as does a
            // missing Version entry.
            version = info.GetValue("Version", typeof(Version)) as Version;
            if (version > CurVersion)
            {
                throw new IncompatibleFormatVersionException(typeof(ZoneEvaluationResult), CurVersion, version);
            }

            // Keys must match GetObjectData exactly. Their order here does not matter, because
            // SerializationInfo looks each one up by name.
            PassesAll = info.GetBoolean("PassesAll");
            PassesDefects = info.GetBoolean("PassesDefects");
            PassesScratches = info.GetBoolean("PassesScratches");
            PassesDirt = info.GetBoolean("PassesDirt");
            PassesChips = info.GetBoolean("PassesChips");

            TotalDefectCount = info.GetInt32("TotalDefectCount");
            IgnoredDefectCount = info.GetInt32("IgnoredDefectCount");
            FailedDefectCount = info.GetInt32("FailedDefectCount");
            DefectAreaSum = info.GetDouble("DefectAreaSum");

            TotalScratchCount = info.GetInt32("TotalScratchCount");
            IgnoredScratchCount = info.GetInt32("IgnoredScratchCount");
            FailedScratchCount = info.GetInt32("FailedScratchCount");

            TotalDirtCount = info.GetInt32("TotalDirtCount");
            IgnoredDirtCount = info.GetInt32("IgnoredDirtCount");
            FailedDirtCount = info.GetInt32("FailedDirtCount");
            DirtAreaSum = info.GetDouble("DirtAreaSum");
            DirtDiameterSum = info.GetDouble("DirtDiameterSum");

            TotalChipCount = info.GetInt32("TotalChipCount");
            IgnoredChipCount = info.GetInt32("IgnoredChipCount");
            FailedChipCount = info.GetInt32("FailedChipCount");
            ChipAreaSum = info.GetDouble("ChipAreaSum");
            ChipDiameterSum = info.GetDouble("ChipDiameterSum");
            ChipRadialExtentSum = info.GetDouble("ChipRadialExtentSum");

            PassesMaxDefectDiam = info.GetBoolean("PassesMaxDefectDiam");
            PassesMaxDefectAreaSum = info.GetBoolean("PassesMaxDefectAreaSum");
            PassesMaxNumDefects = info.GetBoolean("PassesMaxNumDefects");

            PassesMaxScratchWidth = info.GetBoolean("PassesMaxScratchWidth");
            PassesMaxNumScratches = info.GetBoolean("PassesMaxNumScratches");

            PassesMaxDirtDiam = info.GetBoolean("PassesMaxDirtDiam");
            PassesMaxDirtDiamSum = info.GetBoolean("PassesMaxDirtDiamSum");
            PassesMaxDirtArea = info.GetBoolean("PassesMaxDirtArea");
            PassesMaxDirtAreaSum = info.GetBoolean("PassesMaxDirtAreaSum");
            PassesMaxNumDirtParticles = info.GetBoolean("PassesMaxNumDirtParticles");

            PassesMaxChipDiam = info.GetBoolean("PassesMaxChipDiam");
            PassesMaxChipDiamSum = info.GetBoolean("PassesMaxChipDiamSum");
            PassesMaxChipRadExt = info.GetBoolean("PassesMaxChipRadExt");
            PassesMaxChipRadExtSum = info.GetBoolean("PassesMaxChipRadExtSum");
            PassesMaxChipArea = info.GetBoolean("PassesMaxChipArea");
            PassesMaxChipAreaSum = info.GetBoolean("PassesMaxChipAreaSum");
            PassesMaxNumChipParticles = info.GetBoolean("PassesMaxNumChipParticles");

            Name = info.GetString("Name");
        }


        /// <summary>Serialize object info</summary>
        public void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            // Writes the stored version rather than CurVersion (see the version field).
            info.AddValue("Version", version);
            // Every key added here must also be read by the serialization constructor, and data
            // written before a key existed will lack it.
            info.AddValue("PassesAll", PassesAll);
            info.AddValue("PassesDefects", PassesDefects);
            info.AddValue("PassesScratches", PassesScratches);
            info.AddValue("PassesDirt", PassesDirt);
            info.AddValue("PassesChips", PassesChips);
            
            info.AddValue("TotalDefectCount", TotalDefectCount);
            info.AddValue("IgnoredDefectCount", IgnoredDefectCount);
            info.AddValue("FailedDefectCount", FailedDefectCount);
            info.AddValue("DefectAreaSum", DefectAreaSum);

            info.AddValue("TotalScratchCount", TotalScratchCount);
            info.AddValue("IgnoredScratchCount", IgnoredScratchCount);
            info.AddValue("FailedScratchCount", FailedScratchCount);

            info.AddValue("TotalDirtCount", TotalDirtCount);
            info.AddValue("IgnoredDirtCount", IgnoredDirtCount);
            info.AddValue("FailedDirtCount", FailedDirtCount);
            info.AddValue("DirtAreaSum", DirtAreaSum);
            info.AddValue("DirtDiameterSum", DirtDiameterSum);

            info.AddValue("TotalChipCount", TotalChipCount);
            info.AddValue("IgnoredChipCount", IgnoredChipCount);
            info.AddValue("FailedChipCount", FailedChipCount);
            info.AddValue("ChipAreaSum", ChipAreaSum);
            info.AddValue("ChipDiameterSum", ChipDiameterSum);
            info.AddValue("ChipRadialExtentSum", ChipRadialExtentSum);

            info.AddValue("PassesMaxDefectDiam", PassesMaxDefectDiam);
            info.AddValue("PassesMaxDefectAreaSum", PassesMaxDefectAreaSum);
            info.AddValue("PassesMaxNumDefects", PassesMaxNumDefects);

            info.AddValue("PassesMaxScratchWidth", PassesMaxScratchWidth);
            info.AddValue("PassesMaxNumScratches", PassesMaxNumScratches);

            info.AddValue("PassesMaxDirtDiam", PassesMaxDirtDiam);
            info.AddValue("PassesMaxDirtDiamSum", PassesMaxDirtDiamSum);
            info.AddValue("PassesMaxDirtArea", PassesMaxDirtArea);
            info.AddValue("PassesMaxDirtAreaSum", PassesMaxDirtAreaSum);
            info.AddValue("PassesMaxNumDirtParticles", PassesMaxNumDirtParticles);

            info.AddValue("PassesMaxChipDiam", PassesMaxChipDiam);
            info.AddValue("PassesMaxChipDiamSum", PassesMaxChipDiamSum);
            info.AddValue("PassesMaxChipRadExt", PassesMaxChipRadExt);
            info.AddValue("PassesMaxChipRadExtSum", PassesMaxChipRadExtSum);
            info.AddValue("PassesMaxChipArea", PassesMaxChipArea);
            info.AddValue("PassesMaxChipAreaSum", PassesMaxChipAreaSum);
            info.AddValue("PassesMaxNumChipParticles", PassesMaxNumChipParticles);

            info.AddValue("Name", Name);
        }

        #endregion

        #region IFASTSerializable Members

        /// <summary>Create from FFOS</summary>
        public ZoneEvaluationResult(BinaryReaderEx reader) 
        {
            // Reads fields by position, in exactly the order FASTSerialize writes them: five
            // summary flags, then counts and sums for each category, then the 17 per-check flags,
            // then Name. No version is read, so inserting, removing or reordering a field shifts
            // every later read. This constructor does not chain to the default one, but it sets
            // every field it reads.
            PassesAll = reader.ReadBoolean();
            PassesDefects = reader.ReadBoolean();
            PassesScratches = reader.ReadBoolean();
            PassesDirt = reader.ReadBoolean();
            PassesChips = reader.ReadBoolean();

            TotalDefectCount = reader.ReadInt32();
            IgnoredDefectCount = reader.ReadInt32();
            // Each category is read as total, ignored and failed counts followed by its sums;
            // scratches have no sum.
            FailedDefectCount = reader.ReadInt32();
            DefectAreaSum = reader.ReadDouble();

            TotalScratchCount = reader.ReadInt32();
            IgnoredScratchCount = reader.ReadInt32();
            FailedScratchCount = reader.ReadInt32();

            TotalDirtCount = reader.ReadInt32();
            IgnoredDirtCount = reader.ReadInt32();
            FailedDirtCount = reader.ReadInt32();
            DirtAreaSum = reader.ReadDouble();
            DirtDiameterSum = reader.ReadDouble();

            TotalChipCount = reader.ReadInt32();
            IgnoredChipCount = reader.ReadInt32();
            FailedChipCount = reader.ReadInt32();
            ChipAreaSum = reader.ReadDouble();
            ChipDiameterSum = reader.ReadDouble();
            ChipRadialExtentSum = reader.ReadDouble();

            // The per-check flags follow the same group order as the summary flags (defects,
            // scratches, dirt, chips), so keep the two lists aligned.
            PassesMaxDefectDiam = reader.ReadBoolean();
            PassesMaxDefectAreaSum = reader.ReadBoolean();
            PassesMaxNumDefects = reader.ReadBoolean();

            PassesMaxScratchWidth = reader.ReadBoolean();
            PassesMaxNumScratches = reader.ReadBoolean();

            PassesMaxDirtDiam = reader.ReadBoolean();
            PassesMaxDirtDiamSum = reader.ReadBoolean();
            PassesMaxDirtArea = reader.ReadBoolean();
            PassesMaxDirtAreaSum = reader.ReadBoolean();
            PassesMaxNumDirtParticles = reader.ReadBoolean();
       
            PassesMaxChipDiam = reader.ReadBoolean();
            PassesMaxChipDiamSum = reader.ReadBoolean();
            PassesMaxChipRadExt = reader.ReadBoolean();
            PassesMaxChipRadExtSum = reader.ReadBoolean();
            PassesMaxChipArea = reader.ReadBoolean();
            PassesMaxChipAreaSum = reader.ReadBoolean();
            PassesMaxNumChipParticles = reader.ReadBoolean();

            // Name comes last, matching the final Write in FASTSerialize.
            Name = reader.ReadString();
        }

        /// <summary>Serialize (write to disk)</summary>
        public void FASTSerialize(BinaryWriterEx writer)
        {
            // The write order is the binary format and must stay in step with the BinaryReaderEx
            // constructor field by field. InnerDiameter, OuterDiameter and the version field are
            // not part of it.
            writer.Write(PassesAll);
            writer.Write(PassesDefects);
            writer.Write(PassesScratches);
            writer.Write(PassesDirt);
            writer.Write(PassesChips);

            // Ints and doubles use the Write overload for their declared type, so changing a
            // property's type also changes the stream layout and the matching Read call.
            writer.Write(TotalDefectCount);
            writer.Write(IgnoredDefectCount);
            writer.Write(FailedDefectCount);
            writer.Write(DefectAreaSum);

            writer.Write(TotalScratchCount);
            writer.Write(IgnoredScratchCount);
            writer.Write(FailedScratchCount);

            writer.Write(TotalDirtCount);
            writer.Write(IgnoredDirtCount);
            writer.Write(FailedDirtCount);
            writer.Write(DirtAreaSum);
            writer.Write(DirtDiameterSum);

            writer.Write(TotalChipCount);
            writer.Write(IgnoredChipCount);
            writer.Write(FailedChipCount);
            writer.Write(ChipAreaSum);
            writer.Write(ChipDiameterSum);
            writer.Write(ChipRadialExtentSum);

            // Per-check flags are written after all counts and sums, in the same order the
            // BinaryReaderEx constructor reads them.
            writer.Write(PassesMaxDefectDiam);
            writer.Write(PassesMaxDefectAreaSum);
            writer.Write(PassesMaxNumDefects);

            writer.Write(PassesMaxScratchWidth);
            writer.Write(PassesMaxNumScratches);

            writer.Write(PassesMaxDirtDiam);
            writer.Write(PassesMaxDirtDiamSum);
            writer.Write(PassesMaxDirtArea);
            writer.Write(PassesMaxDirtAreaSum);
            writer.Write(PassesMaxNumDirtParticles);

            writer.Write(PassesMaxChipDiam);
            writer.Write(PassesMaxChipDiamSum);
            writer.Write(PassesMaxChipRadExt);
            writer.Write(PassesMaxChipRadExtSum);
            writer.Write(PassesMaxChipArea);
            writer.Write(PassesMaxChipAreaSum);
            writer.Write(PassesMaxNumChipParticles);

            // Name is written last so that it lines up with the final ReadString in the
            // BinaryReaderEx constructor.
            writer.Write(Name);
        }
        #endregion
    }
}
