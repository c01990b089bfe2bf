/*
 * Holds one magnification's profile, image, raw result and evaluation, and persists them three
 * ways: an FC2-style XML writer, .NET ISerializable, and a binary FAST format. Each reader must
 * mirror its writer: the binary constructor reads fields in the order FASTSerialize writes them,
 * and the serialization constructor reads the keys GetObjectData adds.
 */
using System;

using System.Runtime.Serialization;
using System.Xml;
using System.Globalization;
using System.Collections.Generic;

using EVTARA.FIT.FiberChek.Profiles;
using EVTARA.FIT.FiberChek.Graphix;
using EVTARA.FIT.FiberChek.Evaluation;

using EVTARA.FIT.SST.FFOS;

namespace EVTARA.FIT.FiberChek.Inspection
{
	/// <summary>
	/// Combination of a raw inspection result, the image and the profile that it gets evaluated against with barebones
	/// metadata.
	/// </summary>
	[Serializable]
	public class SingleInspectionResult : ISerializable, IFASTSerializable
	{
		public static readonly Version CurVersion = new Version("1.0");

		public InspectionProfile Profile { get; set; }
		public FCProImage Image { get; set; }
		public RawInspectionResult RawResult { get; set; }
        public EvaluationResult Evaluation
        {
            get;
            set;
        }

		/// <summary>
		/// New instances use CurVersion; deserialization overwrites it and GetObjectData writes it
		/// back, so an older number survives a round trip.
		/// </summary>
		Version version = CurVersion;

		public SingleInspectionResult() {}
		
		#region FC2-style serialization ("NEW" format)

		/// <summary>
		/// Serialize as FC2-style, duplicate of NewIR.ToXML.
		/// </summary>
		public void SerializeAsFC2XML(XmlTextWriter xmlWriter)
		{
			xmlWriter.WriteStartElement("RawInspectionResult");
			xmlWriter.WriteAttributeString("Version", "1.1");
			// The Magnification attribute appears only when image metadata exists.
			if (Image != null && Image.Metadata != null)
			{
				xmlWriter.WriteAttributeString("Magnification", Image.Metadata.Magnification.ToString());
			}

			// Child elements are written only when the raw result, image metadata and profile are
			// all present; otherwise the element has attributes only.
			if (RawResult != null && Image != null && Image.Metadata != null && Profile != null)
			{
				// Invariant culture keeps the decimal point fixed, e.g. 3.14159 gives "3.14", and
				// UMPerPixel with F4 turns 0.25 into "0.2500".
				xmlWriter.WriteElementString("XGlassPix", RawResult.XGlassCenterPix.ToString("F2", CultureInfo.InvariantCulture));
				xmlWriter.WriteElementString("YGlassPix", RawResult.YGlassCenterPix.ToString("F2", CultureInfo.InvariantCulture));
				xmlWriter.WriteElementString("XHoleUM", RawResult.XHoleCenter.ToString("F2", CultureInfo.InvariantCulture));
				xmlWriter.WriteElementString("YHoleUM", RawResult.YHoleCenter.ToString("F2", CultureInfo.InvariantCulture));
				xmlWriter.WriteElementString("HoleDiameterUM", RawResult.HoleDiameter.ToString("F2", CultureInfo.InvariantCulture));
				xmlWriter.WriteElementString("CoreSaturationPercent", RawResult.CoreSaturationPercent.ToString("F2", CultureInfo.InvariantCulture));
				xmlWriter.WriteElementString("UMPerPixel", Image.Metadata.MicronsPerPixel.ToString("F4", CultureInfo.InvariantCulture));
				xmlWriter.WriteElementString("CoreDiameterUM", Profile.CoreDiameter.ToString("F2", CultureInfo.InvariantCulture));
				xmlWriter.WriteElementString("CladdingDiameterUM", Profile.CladdingDiameter.ToString("F2", CultureInfo.InvariantCulture));
				xmlWriter.WriteElementString("FerruleDirtSensitivity", Profile.FerruleDirtSensitivity.ToString("F2", CultureInfo.InvariantCulture));

				xmlWriter.WriteElementString("FindScratches", Profile.FindScratches.ToString());
				xmlWriter.WriteElementString("FindDarkScratches", Profile.FindDarkScratches.ToString());
				xmlWriter.WriteElementString("MaximumScratches", Profile.MaximumNumScratches.ToString());

				List<Defect> defects = new List<Defect>();

				xmlWriter.WriteStartElement("Scratches");
				// Scratches are written straight into Scratches; every other feature is cast to
				// Defect and written afterwards under Particles, keeping its original order.
				foreach (Feature feature in RawResult.Features)
				{
					if (feature is Scratch)
					{
						(feature as Scratch).SerializeAsFC2XML(xmlWriter, Profile);
					}
					else
					{
						defects.Add(feature as Defect);
					}
				}
				xmlWriter.WriteEndElement();

				xmlWriter.WriteStartElement("Particles");
				foreach (Defect defect in defects)
				{
					defect.SerializeAsFC2XML(xmlWriter);
				}
				xmlWriter.WriteEndElement();
			}

			xmlWriter.WriteEndElement();
		}
		#endregion

		#region ISerializable Members
		protected SingleInspectionResult(SerializationInfo info, StreamingContext context) : this()
		{
			version = (info.GetValue("Version", typeof(Version)) as Version);
			// A stored version newer than CurVersion is rejected; equal or older versions load.
			if (version > CurVersion)
			{
				throw new IncompatibleFormatVersionException(typeof(SingleInspectionResult), CurVersion, version);
			}

			Profile = (info.GetValue("Profile", typeof(InspectionProfile)) as InspectionProfile);
			Image = (info.GetValue("Image", typeof(FCProImage)) as FCProImage);
			RawResult = (info.GetValue("RawResult", typeof(RawInspectionResult)) as RawInspectionResult);
			Evaluation = (info.GetValue("Evaluation", typeof(EvaluationResult)) as EvaluationResult);
		}

		public void GetObjectData(SerializationInfo info, StreamingContext context)
		{
			info.AddValue("Version", version);
			info.AddValue("Profile", Profile);
			info.AddValue("Image", Image);
			info.AddValue("RawResult", RawResult);
			info.AddValue("Evaluation",Evaluation);
		}
		#endregion

		#region IFASTSerializable Members

		public SingleInspectionResult(BinaryReaderEx reader)
		{
			// A leading boolean says whether a profile follows; without it Profile stays null.
			if (reader.ReadBoolean())
			{
				Profile = new InspectionProfile(reader.BaseStream);
			}

			Image = reader.ReadSerializable<FCProImage>();
			RawResult = reader.ReadSerializable<RawInspectionResult>();
            // Image, RawResult and Evaluation are read in the same order FASTSerialize writes
            // them.
            Evaluation = reader.ReadSerializable<EvaluationResult>();
        }

		public void FASTSerialize(BinaryWriterEx writer)
		{
			// The presence flag is written first so the reader knows whether profile bytes follow.
			writer.Write(Profile != null);
			if (Profile != null)
			{
				Profile.WriteTo(writer.BaseStream);
			}
			writer.Write(Image);
			writer.Write(RawResult);
            writer.Write(Evaluation);
		}
		#endregion
	}
}
