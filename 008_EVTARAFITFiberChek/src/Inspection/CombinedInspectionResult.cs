/*
 * Holds one fiber inspection, with its low- and high-magnification single results, the combined
 * evaluation, an optional scratch view, power-meter readings and notes, and moves it between
 * memory and four stored forms. SerializeAsFC2XML writes a flat XML summary for outside use. The
 * ISerializable members and the BinaryFormatter helpers write a versioned binary form, and a
 * static binder lets older type names load. The PNG helpers store one magnification per image file
 * and can rebuild a whole result from a group of sibling files. The FAST constructor and
 * FASTSerialize must read and write fields in exactly the same order.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Formatters.Binary;
using System.Xml;
using EVTARA.FIT.FiberChek.Database;
using EVTARA.FIT.FiberChek.Evaluation;
using EVTARA.FIT.FiberChek.Graphix;
using EVTARA.FIT.FiberChek.Profiles;
using EVTARA.FIT.SST.FFOS;
using EVTARA.FIT.USBPowerMeter;
using Graphix = EVTARA.FIT.FiberChek.Graphix;
using EVTARA.FIT.DotNetCommons;
using EVTARA.FIT.DotNetCommons.Collections;

namespace EVTARA.FIT.FiberChek.Inspection
{
    [Serializable]
    public class CombinedInspectionResult : ISerializable, IFASTSerializable
    {
        /// <summary>
        /// Every new result is stamped with the local time of its creation and starts with an
        /// empty, observable reading list. The deserializing constructors overwrite both values.
        /// </summary>
        public CombinedInspectionResult()
        {
            InspectionTimeStamp = DateTime.Now;
            LinkedOPMReadings = new ObservableCollection<OPMRecord>();
        }

        public SingleInspectionResult LowMagResult { get; set; }
        public SingleInspectionResult HighMagResult { get; set; }
        public EvaluationResult CombinedEvaluation { get; set; }
        public FCProImage HighMagScratchView { get; set; }
        public ErrorCode InspectionCode { get; set; }
        public DateTime InspectionTimeStamp { get; set; }
        /// <summary>
        /// The setter is private, so outside code changes the readings by editing this list rather
        /// than by replacing it.
        /// </summary>
        public IList<OPMRecord> LinkedOPMReadings { get; private set; }
        public string Comments { get; set; }

        // fiber under test - user settable
        public string FiberName { get; set; }

        /// <summary>
        /// Not stored by any of the serializers; Summary rebuilds it the first time it is read
        /// after loading.
        /// </summary>
        [NonSerialized]
        private InspectionResultSummary m_Summary;

        /// <summary>
        /// Built the first time it is read after CombinedEvaluation is set, then cached. Later
        /// changes to CombinedEvaluation do not refresh it. Returns null while CombinedEvaluation
        /// is null.
        /// </summary>
        public InspectionResultSummary Summary
        {
            get
            {
                if ((m_Summary == null) && (CombinedEvaluation != null))
                {
                    m_Summary = new InspectionResultSummary();
                    m_Summary.OveralPassFail = CombinedEvaluation.PassesAll ? TestResult.Pass : TestResult.Fail;
                    // Adds one summary zone per evaluated zone, in the same order. An evaluation
                    // with two zones that pass and fail gives two entries, Pass then Fail,
                    // whatever the overall result.
                    for (int i = 0; i < CombinedEvaluation.Zones.Count; i++)
                    {
                        InspectionResultSummary.Zone z = new InspectionResultSummary.Zone();
                        z.Name = CombinedEvaluation.Zones[i].Name;
                        z.PassFail = CombinedEvaluation.Zones[i].PassesAll ? TestResult.Pass : TestResult.Fail;
                        m_Summary.InternalZones.Add(z);
                    }
                }

                return m_Summary;
            }
        }

        /// <summary>
        /// Created on first access and marked NonSerialized, so anything put in AuxInfo lasts only
        /// for the life of this object.
        /// </summary>
        [NonSerialized]
        private PropertyBag m_propBag;

        /// <summary>
        /// Auxilary information attached to the result as a property bag.  This is intended as a future-proofing
        /// method for including information with the result without having to keep versioning the result.
        /// Clients can extract property information without having to worry about structural changes introduced
        /// in later versions of the FiberChek Pro software.
        /// </summary>
        public PropertyBag AuxInfo
        {
            get
            {
                if (m_propBag == null)
                {
                    m_propBag = new PropertyBag();
                }
                return m_propBag;
            }
        }

        /// <summary>
        /// The stored counterpart of AuxInfo. GetObjectData and FASTSerialize write it, and the
        /// readers bring it back.
        /// </summary>
        private PropertyBag _persistentPropBag;


        /// <summary>
        /// Like AuxInfo, it creates an empty bag on first access, so it never returns null.
        /// </summary>
        public PropertyBag AuxInfoPersistent
        {
            get
            {
                if (_persistentPropBag == null)
                {
                    _persistentPropBag = new PropertyBag();
                }

                return _persistentPropBag;
            }
        }

        /// <summary>
        /// Serializes the result as an FC2XML document.  Note that due to
        /// limitations in the format, only one magnification result is
        /// saved at a time.
        /// </summary>
        public string SerializeAsFC2XML(IUserInfo userInfo)
        {
            // Stamps the output with the running application's version. The overload below lets
            // callers give another version string.
            return SerializeAsFC2XML(userInfo, FCProEnvironment.AppVersion.ToString());
        }

        /// <summary>
        /// Writes elements in a fixed order: header attributes, optional user details, profile and
        /// verdict, timestamp, device, microscope details, power-meter readings, the evaluation,
        /// then each magnification result that is present.
        /// </summary>
        public string SerializeAsFC2XML(IUserInfo userInfo, string fcproVersion)
        {
            string s = String.Empty;

            using (MemoryStream fs = new MemoryStream())
            {
                // Formatting.None keeps the whole document on one line with no indentation.
                XmlTextWriter xw = new XmlTextWriter(fs, System.Text.Encoding.UTF8);
                xw.Formatting = Formatting.None;

                xw.WriteStartDocument();
                xw.WriteStartElement("InspectionSummary");

                xw.WriteAttributeString("Version", "2.1");
                xw.WriteAttributeString("FiberChekProVersion", fcproVersion);

                if (userInfo != null)
                {
                    xw.WriteElementString("CompanyName", userInfo.Company);
                    xw.WriteElementString("Location", userInfo.Location);
                    xw.WriteElementString("Operator", userInfo.Operator);
                    xw.WriteElementString("OperatorID", userInfo.OperatorID);
                }

                // The low-magnification result is preferred. The profile name, the verdict and the
                // evaluation's profile argument all come from this one result.
                SingleInspectionResult magResult = (LowMagResult != null) ? LowMagResult : HighMagResult;

                // Falls back to the chosen result's own evaluation when no combined evaluation is
                // set. If neither result exists, no verdict is written.
                EvaluationResult evalResult = CombinedEvaluation;
                if (evalResult == null && magResult != null)
                {
                    evalResult = magResult.Evaluation;
                }

                if (magResult != null)
                {
                    xw.WriteElementString("ProfileName", magResult.Profile.Name);
                    if (evalResult != null)
                    {
                        xw.WriteElementString("InspectionResult", evalResult.PassesAll ? "PASS" : "FAIL");
                    }
                }

                // Uses the long date and time patterns of the current culture, so the text varies
                // with the machine's regional settings.
                xw.WriteElementString("TimeStamp",
                    InspectionTimeStamp.ToLongDateString() + " " + InspectionTimeStamp.ToLongTimeString());

                xw.WriteElementString("AcquisitionDevice", "USB2");

                string model = "";
                string kind = "";
                string sensor = "";

                // Microscope name, fiber type and sensor come from the low-magnification result
                // when it exists. If neither result exists, the three elements are written empty.
                if (LowMagResult != null)
                {
                    model = LowMagResult.Image.Metadata.MicroscopeFullName;
                    kind = LowMagResult.Profile.FiberType.ToString();
                    sensor = LowMagResult.Image.Metadata.MicroscopeSensor;
                }
                else if (HighMagResult != null)
                {
                    model = HighMagResult.Image.Metadata.MicroscopeFullName;
                    kind = HighMagResult.Profile.FiberType.ToString();
                    sensor = HighMagResult.Image.Metadata.MicroscopeSensor;
                }

                xw.WriteElementString("Microscope", model);
                xw.WriteElementString("FiberKind", kind);
                xw.WriteElementString("Sensor", sensor);

                // The readings wrapper is written even when the list has no entries, as an empty
                // element.
                if (LinkedOPMReadings != null)
                {
                    xw.WriteStartElement("PowerMeterReadings");

                    foreach (OPMRecord record in LinkedOPMReadings)
                    {
                        record.SerializeAsFC2XML(xw);
                    }

                    xw.WriteEndElement();
                }

                // The evaluation is written against the chosen result's profile, because the two
                // are paired.
                if ((evalResult != null) && (magResult != null))
                {
                    evalResult.SerializeAsFC2XML(xw, magResult.Profile);
                }

                // Both magnification results are appended when both are present.
                if (LowMagResult != null)
                {
                    LowMagResult.SerializeAsFC2XML(xw);
                }

                if (HighMagResult != null)
                {
                    HighMagResult.SerializeAsFC2XML(xw);
                }

                xw.WriteEndElement();
                xw.Flush();
                fs.Flush();
                // Encoding.UTF8 makes the writer emit its 3-byte byte-order mark first. Skipping
                // those bytes keeps a leading U+FEFF character out of the returned string.
                s = System.Text.Encoding.UTF8.GetString(fs.ToArray(), 3, (int)fs.Length - 3);

            }

            return s;
        }

        #region ISerializable Members

        /// <summary>
        /// Deserialization constructor required for ISerializable
        /// implementation
        /// </summary>
        protected CombinedInspectionResult(SerializationInfo info, StreamingContext context)
            : this()
        {
            // Reads the stored format version first, because it decides which later fields exist
            // in the stream.
            version = info.GetValue("Version", typeof(System.Version)) as System.Version;
            // A stream newer than this code understands is refused outright rather than read in
            // part.
            if (version > CurVersion)
                throw new IncompatibleFormatVersionException(typeof(CombinedInspectionResult), CurVersion, version);
            LowMagResult = info.GetValue("LowMagResult", typeof(SingleInspectionResult)) as SingleInspectionResult;
            HighMagResult = info.GetValue("HighMagResult", typeof(SingleInspectionResult)) as SingleInspectionResult;
            CombinedEvaluation = info.GetValue("CombinedEvaluation", typeof(EvaluationResult)) as EvaluationResult;
            HighMagScratchView = info.GetValue("HighMagScratchView", typeof(FCProImage)) as FCProImage;
            InspectionCode = (ErrorCode)info.GetInt32("InspectionCode");
            InspectionTimeStamp = (System.DateTime)info.GetValue("InspectionTimeStamp", typeof(System.DateTime));

            try
            {
                // SerializationInfo.GetValue throws InvalidCastException when the stored value
                // can't be converted to the requested type. In that case the readings become an
                // empty list.
                LinkedOPMReadings = info.GetValue("LinkedOPMReadings", typeof(IList<OPMRecord>)) as IList<OPMRecord>;
            }
            catch (System.InvalidCastException)
            {
                LinkedOPMReadings = new List<OPMRecord>();
            }

            Comments = info.GetString("Comments");

            // added in version 1.2
            if (version >= new System.Version("1.2"))
            {
                // Streams older than 1.2 have no FiberName entry, and reading it would throw. They
                // leave FiberName null.
                FiberName = info.GetString("FiberName");
            }

            // Version 1.2.2 added the persistent bag. Older streams leave it null until
            // AuxInfoPersistent is first read.
            if (version >= new System.Version("1.2.2"))
            {
                _persistentPropBag = info.GetValue("AuxInfoPersistent", typeof(PropertyBag)) as PropertyBag;
            }

        }

        /// <summary>
        /// GetObjectData implementation for ISerializable
        /// </summary>
        public void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            // Writes this instance's version field. It is CurVersion for a new object, or the
            // version read in when the object was loaded.
            info.AddValue("Version", version);
            info.AddValue("LowMagResult", LowMagResult);
            info.AddValue("HighMagResult", HighMagResult);
            info.AddValue("CombinedEvaluation", CombinedEvaluation);
            info.AddValue("HighMagScratchView", HighMagScratchView);
            info.AddValue("InspectionCode", (int)InspectionCode);
            info.AddValue("InspectionTimeStamp", InspectionTimeStamp);
            info.AddValue("LinkedOPMReadings", LinkedOPMReadings);
            info.AddValue("Comments", Comments);

            // added in 1.2
            info.AddValue("FiberName", FiberName);

            // added in 1.2.2
            info.AddValue("AuxInfoPersistent", _persistentPropBag);
        }
        #endregion

        #region Binary Serialization Methods

        /// <summary>
        /// Set once by the static constructor. Every BinaryFormatter read in this class uses it, so
        /// that stored type names which no longer match current types still resolve.
        /// </summary>
        private static readonly SerializationBinder _DeserializationBinder;

        /// <summary>
        /// Builds the name map. Judging from its calls, each mapping takes an assembly name, a
        /// type-name pattern and the type to create. The type-name patterns are built with
        /// Regex.Escape, and some are anchored with "$".
        /// </summary>
        static CombinedInspectionResult()
        {
            string assemblyName = typeof(CombinedInspectionResult).Assembly.GetName().Name;
            MappedSerializationBinder binder = new MappedSerializationBinder();
            // Stored SingleInspectionResult2 objects in this assembly load as
            // SingleInspectionResult.
            binder.MapToType(assemblyName, "SingleInspectionResult2", typeof(SingleInspectionResult));

            // Overlay and shape types stored under the FCProImageViewX assembly load as the
            // Graphix types. The trailing "$" makes each pattern match only names that end with
            // that class name.
            binder.MapToType("FCProImageViewX", System.Text.RegularExpressions.Regex.Escape(".Circle") + "$", typeof(Graphix.Circle));
            binder.MapToType("FCProImageViewX", System.Text.RegularExpressions.Regex.Escape(".CircleOverlay") + "$", typeof(Graphix.CircleOverlay));
            binder.MapToType("FCProImageViewX", System.Text.RegularExpressions.Regex.Escape(".FeatureInfoMap") + "$", typeof(Graphix.FeatureInfoMap));
            binder.MapToType("FCProImageViewX", System.Text.RegularExpressions.Regex.Escape(".FiberCircle") + "$", typeof(Graphix.FiberCircle));
            binder.MapToType("FCProImageViewX", System.Text.RegularExpressions.Regex.Escape(".GraphicOverlay") + "$", typeof(Graphix.GraphicOverlay));
            binder.MapToType("FCProImageViewX", System.Text.RegularExpressions.Regex.Escape(".LineOverlay") + "$", typeof(Graphix.LineOverlay));

            // Generic lists of the old overlay types are matched by the List`1 prefix followed by
            // any text up to the element type name, and load as lists of the current Graphix
            // types.
            binder.MapToType("mscorlib", System.Text.RegularExpressions.Regex.Escape(@"System.Collections.Generic.List`1")
                + @".\[.*" + System.Text.RegularExpressions.Regex.Escape(@"CircleOverlay"), typeof(List<Graphix.CircleOverlay>));

            binder.MapToType("mscorlib", System.Text.RegularExpressions.Regex.Escape(@"System.Collections.Generic.List`1")
                + @".\[.*" + System.Text.RegularExpressions.Regex.Escape(@"LineOverlay"), typeof(List<Graphix.LineOverlay>));

            // Maps System.Drawing.Size stored under a System.Drawing assembly name onto the
            // current System.Drawing.Size type.
            binder.MapToType("System\\.Drawing", "System\\.Drawing\\.Size", typeof(System.Drawing.Size));

            _DeserializationBinder = binder;
        }

        /// <summary>
        /// Serializes a combined result to an output stream, optionally
        /// compressing it in the process
        /// </summary>
        public static bool Serialize(CombinedInspectionResult result, Stream outStream,
            bool compress)
        {
            // Returns false instead of throwing. Any exception from serializing or compressing is
            // logged as a warning.
            bool success = false;

            try
            {
                BinaryFormatter formatter = new BinaryFormatter();

                if (compress)
                {
                    // Compression needs the whole serialized form first, so the formatter writes
                    // to memory and MiscUtils.Compress then writes the compressed result to
                    // outStream.
                    using (MemoryStream memStream = new MemoryStream())
                    {
                        formatter.Serialize(memStream, result);
                        EVTARA.FIT.DotNetCommons.MiscUtils.Compress(memStream, outStream);
                    }
                }
                else
                {
                    formatter.Serialize(outStream, result);
                }

                success = true;
            }
            catch (System.Exception e)
            {
                FCProCore.Logger.Warn("Caught exception: " + e.GetType().Name, e);
            }

            return success;
        }

        /// <summary>
        /// Serializes a combined result to an output file, optionally
        /// compressing it in the process
        /// </summary>
        public static bool Serialize(CombinedInspectionResult result, string filePath, bool compress)
        {
            // File.Create replaces any existing file at the path. Both this method and the stream
            // overload catch and log exceptions, so the caller sees only the returned flag.
            bool success = false;

            try
            {
                using (FileStream outStream = File.Create(filePath))
                {
                    success = Serialize(result, outStream, compress);
                }
            }
            catch (System.Exception e)
            {
                FCProCore.Logger.Warn("Caught exception: " + e.GetType().Name, e);
            }

            return success;
        }

        /// <summary>
        /// Writes the file uncompressed.
        /// </summary>
        public static bool Serialize(CombinedInspectionResult result, string filePath)
        {
            return Serialize(result, filePath, false);
        }

        /// <summary>
        /// Deserializes a combined result from an input stream, optionally
        /// decompressing it in the process
        /// </summary>
        public static bool Deserialize(Stream inStream, out CombinedInspectionResult result,
            bool decompress)
        {
            // result is null on every failure path, because the cast below is the last step before
            // it is assigned.
            result = null;
            bool success = false;

            try
            {
                BinaryFormatter formatter = new BinaryFormatter();
                // The binder must be set before Deserialize so that older type names resolve
                // through the map built in the static constructor.
                formatter.Binder = _DeserializationBinder;
                if (decompress)
                {
                    // The decompressed stream replaces the caller's stream for the read that
                    // follows.
                    inStream = EVTARA.FIT.DotNetCommons.MiscUtils.Decompress(inStream);
                }

                // The cast throws if the stored root object is of another type. The catch then
                // logs it, and the method returns false with result still null.
                result = (CombinedInspectionResult)formatter.Deserialize(inStream);

                success = true;
            }
            catch (System.Exception e)
            {
                FCProCore.Logger.Warn("Caught exception: " + e.GetType().Name, e);
            }
            return success;
        }

        /// <summary>
        /// Desrializes a combined result from an input file, optionally
        /// decompressing it in the process
        /// </summary>
        public static bool Deserialize(string filePath, out CombinedInspectionResult result,
            bool decompress)
        {
            result = null;
            bool success = false;

            try
            {
                BinaryFormatter formatter = new BinaryFormatter();
                formatter.Binder = _DeserializationBinder;

                // The stream overload does the actual read. Decompression and the binder are both
                // handled there.
                using (FileStream inStream = System.IO.File.Open(filePath, FileMode.OpenOrCreate))
                {
                    success = Deserialize(inStream, out result, decompress);
                }
            }
            catch (System.Exception e)
            {
                FCProCore.Logger.Warn("Caught exception: " + e.GetType().Name, e);
            }

            return success;
        }

        /// <summary>
        /// Expects an uncompressed file.
        /// </summary>
        public static bool Deserialize(string filePath, out CombinedInspectionResult result)
        {
            return Deserialize(filePath, out result, false);
        }

        #endregion

        #region PNG Specific Serialization Methods

        #region Nested types

        /// <summary>
        /// Stores raw metadata items
        /// </summary>
        [Serializable]
        public class RawMetadataItem : ISerializable
        {
            /// <summary>
            /// Each of the three string properties holds a base64 BinaryFormatter blob, and
            /// DeserializePNG decodes each one on its own. SerializationType says which slot the
            /// decoded image fills.
            /// </summary>
            public string Metadata { get; set; }
            public string CombinedResult { get; set; }
            public string Overlay { get; set; }
            public SerializationType SerializationType { get; set; }

            /// <summary>
            /// Written by GetObjectData. The reading constructor stores whatever version the stream
            /// holds.
            /// </summary>
            private System.Version version = new Version("1.0");

            public RawMetadataItem()
            {
            }

            /// <summary>
            /// Reads every field with no version check, so the stream must contain all five names.
            /// </summary>
            protected RawMetadataItem(SerializationInfo info, StreamingContext context)
                : this()
            {
                version = info.GetValue("Version", typeof(System.Version)) as System.Version;
                Metadata = info.GetString("Metadata");
                Overlay = info.GetString("Overlay");
                CombinedResult = info.GetString("CombinedResult");
                this.SerializationType = (SerializationType)info.GetInt32("SerializationType");
            }

            public void GetObjectData(SerializationInfo info, StreamingContext context)
            {
                info.AddValue("Version", version);
                info.AddValue("Metadata", this.Metadata);
                info.AddValue("Overlay", this.Overlay);
                info.AddValue("CombinedResult", this.CombinedResult);
                info.AddValue("SerializationType", (int)this.SerializationType);
            }
        }
        #endregion

        /// <summary>
        /// Names the magnification view a PNG file carries. It selects the image slot that
        /// SaveToPngFile empties and DeserializePNG fills again.
        /// </summary>
        public enum SerializationType
        {
            LowMag,
            HighMag,
            HighMagScratch
        }

        public static void SaveToPngFile(CombinedInspectionResult result, SerializationType serializationType, string filePath)
        {
            // Optimization tweak strips unnecessary portions of CombinedInspectionResult
            // before serializing.  The stripped information is later restored prior to
            // showing in the GUI, allowing for significantly smaller serialized PNG files.
            CombinedInspectionResult croppedResult = new CombinedInspectionResult();
            // The copy shares these objects with the source result. Only the reading list is a new
            // collection, filled with the source's entries.
            croppedResult.InspectionCode = result.InspectionCode;
            croppedResult.InspectionTimeStamp = result.InspectionTimeStamp;
            croppedResult.CombinedEvaluation = result.CombinedEvaluation;
            croppedResult.LinkedOPMReadings.AddRange(result.LinkedOPMReadings);
            croppedResult.Comments = result.Comments;
            Image croppedImage = null;
            Image originalSelectedImage = null;

            // A view whose source is null leaves croppedImage null, so nothing is saved and
            // nothing needs restoring.
            switch (serializationType)
            {
                case SerializationType.LowMag:
                    {
                        // The result is shared, not copied, so clearing its pixel image also
                        // clears it on the caller's result. The restore step after saving relies
                        // on this.
                        if (result.LowMagResult != null)
                        {
                            croppedResult.LowMagResult = result.LowMagResult;
                            croppedImage = croppedResult.LowMagResult.Image.Image;
                            // The pixels are saved as the PNG image itself, so they are left out
                            // of the embedded object to avoid storing them twice.
                            croppedResult.LowMagResult.Image.Image = null;
                        }
                    }
                    break;

                case SerializationType.HighMag:
                    {
                        if (result.HighMagResult != null)
                        {
                            croppedResult.HighMagResult = result.HighMagResult;
                            croppedImage = croppedResult.HighMagResult.Image.Image;
                            croppedResult.HighMagResult.Image.Image = null;
                        }
                    }
                    break;

                // The scratch file embeds the high-magnification result for its metadata and
                // overlay, but with its pixel image removed. The scratch view's own image becomes
                // the PNG pixels.
                case SerializationType.HighMagScratch:
                    {
                        if (result.HighMagScratchView != null)
                        {
                            croppedResult.HighMagResult = result.HighMagResult;
                            croppedResult.HighMagScratchView = result.HighMagScratchView;
                            croppedImage = result.HighMagScratchView.Image;
                            croppedResult.HighMagScratchView.Image = null;

                            // The HighMagResult.Image is not actually ever visibly saved in
                            // the [highmag-scratchview], but it has metadata.  Stripping the metadata
                            // causes evaluation to produce false results, so it must be left.  Also,
                            // the overlay from this image is used, so it must be quickly swapped in and out
                            originalSelectedImage = croppedResult.HighMagResult.Image.Image;
                            // croppedResult.HighMagResult is the caller's object, so clearing it
                            // here must be undone after saving.
                            croppedResult.HighMagResult.Image.Image = null;
                        }
                    }
                    break;
                default:
                    break;
            }

            // The PNG stores the pixels plus two named embedded objects. DeserializePNG looks them
            // up by these same keys and treats the presence of its "ObjectData" text tag as the
            // mark of this format.
            if (croppedImage != null)
            {
                PngImage img = new PngImage();
                img.Image = croppedImage;
                img.EmbeddedObjects["CombinedInspectionResult"] = croppedResult;
                img.EmbeddedObjects["SerializationType"] = serializationType;
                img.Save(filePath);

                // Puts the pixel images back on the caller's shared objects. This runs only after
                // the save call returns.
                switch (serializationType)
                {
                    case SerializationType.LowMag:
                        {
                            result.LowMagResult.Image.Image = croppedImage;
                        }
                        break;

                    case SerializationType.HighMag:
                        {
                            result.HighMagResult.Image.Image = croppedImage;
                        }
                        break;

                    case SerializationType.HighMagScratch:
                        {
                            // Through croppedResult because it shares the caller's
                            // high-magnification result and scratch view. Both cleared images are
                            // restored.
                            croppedResult.HighMagResult.Image.Image = originalSelectedImage;
                            croppedResult.HighMagScratchView.Image = croppedImage;
                        }
                        break;

                    default:
                        break;
                }
            }
        }

        /// <summary>
        /// Loads one PNG on its own, or a whole group when the name ends in a view tag.
        /// serializationType returns the view of the file the caller chose.
        /// </summary>
        public static CombinedInspectionResult LoadFromPngFile(string filePath, ref SerializationType serializationType)
        {
            CombinedInspectionResult retVal = null;

            string lowMagFile = null;
            string highMagFile = null;
            string highMagSvFile = null;

            // Group detection needs a .png extension in any letter case and a file name ending in
            // one of the three bracketed tags.
            if (Path.GetExtension(filePath).ToUpperInvariant() == ".PNG")
            {
                string filename = Path.GetFileNameWithoutExtension(filePath);
                
                if (filename.EndsWith("[lowmag]") ||
                    filename.EndsWith("[highmag]") ||
                    filename.EndsWith("[highmag-scratchview]"))
                {
                    string folder = Path.GetDirectoryName(filePath);

                    string group = null;

                    // The group key is everything before the last '['. For example,
                    // "Conn1[lowmag].png" gives the key "Conn1".
                    int i = filename.LastIndexOf('[');
                    if (i >= 0)
                    {
                        group = filename.Substring(0, i);

                        // Scans every PNG in the same folder, including the chosen file itself,
                        // for other members of the group.
                        foreach (string tfname in Directory.GetFiles(folder, "*.png"))
                        {
                            filename = Path.GetFileNameWithoutExtension(tfname);

                            // The second test requires the last '[' to follow the key directly.
                            // "Conn10[highmag]" starts with "Conn1", but its '[' sits at index 6,
                            // not 5, so it is not taken as part of the "Conn1" group.
                            if (filename.StartsWith(group, StringComparison.Ordinal) && (filename.LastIndexOf('[') == group.Length))
                            {
                                if (filename.EndsWith("[lowmag]"))
                                {
                                    lowMagFile = tfname;
                                }

                                // If several files match one tag, the last one listed wins.
                                if (filename.EndsWith("[highmag]"))
                                {
                                    highMagFile = tfname;
                                }
                                else if (filename.EndsWith("[highmag-scratchview]"))
                                {
                                    highMagSvFile = tfname;
                                }
                            }
                        }
                    }										
                }
            }

            // No group members were found, so the file is read alone.
            if ((lowMagFile == null) && (highMagFile == null) && (highMagSvFile == null))
            {
                // base case: only one file: deserialize PNG
                retVal = DeserializePNG(filePath, ref serializationType);
            }
            else
            {
                // group: read all 3 and join them together
                CombinedInspectionResult lowMagResult = null;
                CombinedInspectionResult highMagResult = null;
                CombinedInspectionResult highMagSvResult = null;

                // Starts from a fresh result so that only the parts found in the group are filled
                // in.
                retVal = new CombinedInspectionResult();

                if (lowMagFile != null)
                {
                    lowMagResult = DeserializePNG(lowMagFile, ref serializationType);
                }

                if (highMagFile != null)
                {
                    highMagResult = DeserializePNG(highMagFile, ref serializationType);
                }

                if (highMagSvFile != null)
                {
                    highMagSvResult = DeserializePNG(highMagSvFile, ref serializationType);
                }

                // The type is set from whichever group file is the chosen path. If no exact string
                // match is found, serializationType keeps the value set by the last DeserializePNG
                // call.
                if (lowMagFile == filePath)
                {
                    serializationType = SerializationType.LowMag;
                }
                else if (highMagFile == filePath)
                {
                    serializationType = SerializationType.HighMag;
                }
                else if (highMagSvFile == filePath)
                {
                    serializationType = SerializationType.HighMagScratch;
                }

                // The shared fields come from the low-magnification file. The high-magnification
                // block below runs after it, so when both files load, its values win.
                if (lowMagResult != null)
                {
                    retVal.LowMagResult = lowMagResult.LowMagResult;
                    retVal.InspectionCode = lowMagResult.InspectionCode;
                    retVal.InspectionTimeStamp = lowMagResult.InspectionTimeStamp;
                    retVal.CombinedEvaluation = lowMagResult.CombinedEvaluation;
                    retVal.Comments = lowMagResult.Comments;
                    retVal.LinkedOPMReadings = lowMagResult.LinkedOPMReadings;
                }

                if (highMagResult != null)
                {
                    retVal.HighMagResult = highMagResult.HighMagResult;
                    retVal.InspectionCode = highMagResult.InspectionCode;
                    retVal.InspectionTimeStamp = highMagResult.InspectionTimeStamp;
                    retVal.CombinedEvaluation = highMagResult.CombinedEvaluation;
                    retVal.Comments = highMagResult.Comments;
                    retVal.LinkedOPMReadings = highMagResult.LinkedOPMReadings;
                }

                // The scratch file contributes only its scratch view. Its other fields are
                // ignored.
                if (highMagSvResult != null)
                {
                    retVal.HighMagScratchView = highMagSvResult.HighMagScratchView;
                }

                // If every group file failed to load, null is returned instead of an empty result.
                if ((lowMagResult == null) && (highMagResult == null) && (highMagSvResult == null))
                {
                    retVal = null;
                }
            }

            return retVal;
        }


        /// <summary>
        /// Reads a single PNG in either the embedded-object format written by SaveToPngFile or the
        /// legacy RawMetadataItem format. It returns null if neither yields a result.
        /// </summary>
        private static CombinedInspectionResult DeserializePNG(string filePath, ref SerializationType serializationType)
        {
            CombinedInspectionResult retVal = null;

            try
            {
                PngImage pngImage = new PngImage(filePath);

                // A non-empty "ObjectData" text tag marks the embedded-object format. Its absence
                // sends the file down the legacy path.
                if (!EVTARA.FIT.DotNetCommons.MiscUtils.IsNullOrEmpty(pngImage.GetTextTag("ObjectData")))
                {
                    // embedded objects
                    serializationType = (SerializationType)pngImage.EmbeddedObjects["SerializationType"];
                    // The embedded result has the pixel image of its saved view removed, as
                    // SaveToPngFile does, so the switch below puts the PNG pixels back into that
                    // slot.
                    retVal = (CombinedInspectionResult)pngImage.EmbeddedObjects["CombinedInspectionResult"];
                    switch (serializationType)
                    {
                        case SerializationType.LowMag:
                            if ((retVal.LowMagResult != null) && (retVal.LowMagResult.Image != null))
                            {
                                retVal.LowMagResult.Image.Image = pngImage.Image;
                            }
                            break;

                        case SerializationType.HighMag:
                            if ((retVal.HighMagResult != null) && (retVal.HighMagResult.Image != null))
                            {
                                retVal.HighMagResult.Image.Image = pngImage.Image;
                            }
                            break;

                        // For a scratch file only the scratch view gets pixels. The embedded
                        // high-magnification result keeps its metadata and overlay, but its image
                        // stays null.
                        case SerializationType.HighMagScratch:
                            if (retVal.HighMagScratchView != null)
                            {
                                retVal.HighMagScratchView.Image = pngImage.Image;
                            }
                            break;
                    }
                }
                else
                {
                    // legacy items
                    FCProImage img = new FCProImage(pngImage.Image);

                    // get metadata
                    RawMetadataItem raw = pngImage.GetLegacyEmbeddedObject("METADATATAG")
                        as RawMetadataItem;
                    // The legacy item holds three separate base64 blobs. Each is decoded with the
                    // shared binder, and any of them may be missing.
                    if (raw != null)
                    {
                        if (raw.Metadata != null)
                        {
                            using (MemoryStream memStream =
                                new MemoryStream(Convert.FromBase64String(raw.Metadata)))
                            {
                                BinaryFormatter formatter = new BinaryFormatter();
                                formatter.Binder = _DeserializationBinder;
                                img.Metadata =
                                    formatter.Deserialize(memStream) as ImageMetadata;
                            }
                        }

                        if (raw.CombinedResult != null)
                        {
                            using (MemoryStream memStream =
                                new MemoryStream(Convert.FromBase64String(raw.CombinedResult)))
                            {
                                BinaryFormatter formatter = new BinaryFormatter();
                                formatter.Binder = _DeserializationBinder;
                                retVal =
                                    formatter.Deserialize(memStream) as CombinedInspectionResult;
                            }
                        }

                        if (raw.Overlay != null)
                        {
                            using (MemoryStream memStream =
                                new MemoryStream(Convert.FromBase64String(raw.Overlay)))
                            {
                                BinaryFormatter formatter = new BinaryFormatter();
                                formatter.Binder = _DeserializationBinder;
                                img.Overlay =
                                    formatter.Deserialize(memStream) as GraphicOverlay;
                            }
                        }

                        // The decoded image is attached only when both metadata and a result were
                        // recovered. Otherwise a result without an image, or null, is returned.
                        if ((img != null) && (img.Metadata != null) && (retVal != null))
                        {
                            switch (raw.SerializationType)
                            {
                                case SerializationType.LowMag:
                                    if (retVal.LowMagResult != null)
                                    {
                                        retVal.LowMagResult.Image = img;
                                    }
                                    break;

                                case SerializationType.HighMag:
                                    if (retVal.HighMagResult != null)
                                    {
                                        retVal.HighMagResult.Image = img;
                                    }
                                    break;

                                case SerializationType.HighMagScratch:
                                    // The scratch view takes the decoded image directly, even when
                                    // no high-magnification result exists.
                                    retVal.HighMagScratchView = img;
                                    break;
                            }
                        }
                    }
                }

            }
            catch (System.Exception e)
            {
                // An exception is logged, and whatever retVal held at that point is returned. This
                // is null if the failure came before the result was read.
                FCProCore.Logger.Error(e.Message, e);
            }

            return retVal;
        }

        #endregion
        /// <summary>
        /// Starts at CurVersion for new objects, so GetObjectData stamps them with the current
        /// format. The ISerializable constructor replaces it with the stored version.
        /// </summary>
        private System.Version version = CurVersion;

        /// <summary>
        /// The current version of the serialized format for this object, 
        /// used for versioning support of fields/properties
        /// </summary>
        public static readonly System.Version CurVersion = new System.Version("1.2.2");


        #region IFASTSerializable Members

        /// <summary>
        /// Deserializing constructor
        /// </summary>
        public CombinedInspectionResult(BinaryReaderEx reader)
        {
            // Reads fields in exactly the order FASTSerialize writes them. Any change to one must
            // be made to the other.
            InspectionProfile profile = null;

            LowMagResult = reader.ReadSerializable<SingleInspectionResult>();
            if (LowMagResult != null)
            {
                profile = LowMagResult.Profile;
            }

            HighMagResult = reader.ReadSerializable<SingleInspectionResult>();
            // FASTSerialize leaves out a high-magnification profile that is the same object as the
            // low-magnification one. A null profile read here is therefore filled with the
            // low-magnification profile, so both results share one instance again.
            if ((HighMagResult != null) && (profile != null) && (HighMagResult.Profile == null))
            {
                HighMagResult.Profile = profile;
            }

            CombinedEvaluation = reader.ReadSerializable<EvaluationResult>();
            HighMagScratchView = reader.ReadSerializable<FCProImage>();
            InspectionCode = (ErrorCode)reader.ReadInt32();
            InspectionTimeStamp = reader.ReadDateTime();
            // The readings are stored as a count followed by that many records. A count of 0 gives
            // an empty observable collection.
            int opFluxCount = reader.ReadInt32();
            OPMRecord[] opms = new OPMRecord[opFluxCount];
            for (int i = 0; i < opFluxCount; i++)
            {
                opms[i] = reader.ReadSerializable<OPMRecord>();
            }
            LinkedOPMReadings = new ObservableCollection<OPMRecord>(opms);
            Comments = reader.ReadString();
            FiberName = reader.ReadString();

            // A false flag means no bag was stored. AuxInfoPersistent then stays unset until first
            // accessed.
            if (reader.ReadBoolean())
            {
                int propCount = reader.ReadInt32();
                for (int i = 0; i < propCount; i++)
                {
                    string name = reader.ReadString();
                    object value = reader.ReadObject();
                    this.AuxInfoPersistent.Set(name, value);
                }
            }

        }

        /// <summary>
        /// Writes each member in a fixed order, and the BinaryReaderEx constructor reads it back in
        /// that same order.
        /// </summary>
        public void FASTSerialize(BinaryWriterEx writer)
        {
            InspectionProfile profile = null;

            if (LowMagResult != null)
            {
                profile = LowMagResult.Profile;
            }

            writer.Write(LowMagResult);

            if (HighMagResult != null)
            {
                // Compares references, not contents. When both results use the same profile
                // object, it is written once, with the low-magnification result only.
                if ((profile != null) && (profile == HighMagResult.Profile))
                {
                    // The profile is cleared only for the duration of the write, then put back, so
                    // the live object looks unchanged afterwards.
                    HighMagResult.Profile = null;
                    writer.Write(HighMagResult);
                    HighMagResult.Profile = profile;
                }
                else
                {
                    writer.Write(HighMagResult);
                }
            }
            else
            {
                writer.Write(HighMagResult);
            }

            writer.Write(CombinedEvaluation);
            writer.Write(HighMagScratchView);
            writer.Write((int)InspectionCode);
            writer.Write(InspectionTimeStamp);
            // LinkedOPMReadings is written as a count followed by each record.
            writer.Write(LinkedOPMReadings.Count);
            for (int i = 0; i < LinkedOPMReadings.Count; i++)
            {
                writer.Write(LinkedOPMReadings[i]);
            }
            writer.Write(Comments);
            writer.Write(FiberName);

            // AuxInfoPersistent creates a bag on first access, so this flag is always true here,
            // and a count, possibly 0, follows with name and value pairs.
            writer.Write(AuxInfoPersistent != null);
            if (AuxInfoPersistent != null)
            {
                writer.Write(AuxInfoPersistent.PropertyCount);

                foreach (string name in AuxInfoPersistent.PropertyNames)
                {
                    writer.Write(name);
                    writer.WriteObject(AuxInfoPersistent.Get(name));
                }
            }
        }

        #endregion
    }
}
