using System;
using System.Collections.Generic;
using System.Globalization;
using System.Runtime.Serialization;
using System.Text;
using System.Xml;
using EVTARA.FIT.FiberChek.Evaluation.PInvokeSupport;
using EVTARA.FIT.FiberChek.Profiles;
using EVTARA.FIT.SST.FFOS;


namespace EVTARA.FIT.FiberChek.Evaluation
{
	/// <summary>
	/// Inspection outcome for one fiber end face: overall, core saturation and epoxy ring pass
	/// flags, plus one result per zone. It can be written as FC2 XML, as ISerializable data or in
	/// the FAST binary format.
	/// </summary>
	[Serializable]
	public class EvaluationResult : ISerializable, IFASTSerializable
	{
		/// <summary>
		/// Indicates the version of this <strong>EvaluationResult</strong>.
		/// </summary>
		private System.Version version = CurVersion;

		#region Public Interface

		/// <summary>
		/// Version object used to check data format version compatibility during deserialization.
		/// </summary>
		public static readonly System.Version CurVersion = new System.Version(1, 0);
		/// <summary>
		/// Constructs an evaluation result that passes all criteria and has no zones.
		/// </summary>
		public EvaluationResult()
		{
			PassesAll = true;
			PassesCoreSaturation = true;
			PassesEpoxyRingGap = true;
			Zones = new List<ZoneEvaluationResult>();
		}

		/// <summary>
		/// Gets/sets whether the fiber end face passes the inspection
		/// profile in all zones.
		/// </summary>
		public bool PassesAll
		{
			get;
			set;
		}

		/// <summary>
		/// Gets/sets whether the fiber end face passes the core saturation criteria specified in the profile.
		/// </summary>
		public bool PassesCoreSaturation
		{
			get;
			set;
		}

		/// <summary>
		/// Gets/sets whether the epoxy ring passes the criteria specified in the profile.
		/// </summary>
		public bool PassesEpoxyRingGap
		{
			get;
			set;
		}

		/// <summary>
		/// Gets the evaluation results for each zone
		/// </summary>
		public IList<ZoneEvaluationResult> Zones
		{
			get;
			private set;
		}

		/// <summary>
		/// Initializes an object from the zones and zone results
		/// supplied by the FiberChek engine.
		/// </summary>
		/// <param name="zones"></param>
		/// <param name="zoneResults"></param>
		internal EvaluationResult(Zone[] zones, ZoneResult[] zoneResults) : this()
		{
			// Zones and results are paired by index, so their lengths must be equal.
			if (zones.Length != zoneResults.Length)
				throw new Exception("Zone Count and ZoneResult Counts differ");

			// PassesAll turns false if any zone fails and stays true with no zones. Core
			// saturation and epoxy ring flags keep their default of true here.
			PassesAll = true;

			for (int i = 0; i < zones.Length; ++i)
			{
				Zones.Add(new ZoneEvaluationResult(zones[i], zoneResults[i]));

				if (this.Zones[i].PassesAll != true)
					PassesAll = this.Zones[i].PassesAll;
			}
		}

		public EvaluationResult(XmlDocument document)
			: this()
		{
			// SelectSingleNode returns null when the path is absent, which throws here. Missing
			// flag elements keep their default of true, and unknown elements are ignored.
			foreach (XmlNode resultChildNode in document.SelectSingleNode("/InspectionSummary/DetailedInspectionResult").ChildNodes)
			{
				switch (resultChildNode.Name)
				{
					case "Passes":
						// bool.Parse accepts the "True"/"False" text that SerializeAsFC2XML
						// writes.
						PassesAll = bool.Parse(resultChildNode.InnerText);
						break;
					case "PassesEpoxyRingGap":
						PassesEpoxyRingGap = bool.Parse(resultChildNode.InnerText);
						break;
					case "PassesCoreSaturation":
						PassesCoreSaturation = bool.Parse(resultChildNode.InnerText);
						break;
					case "InspectionZones":
						foreach (XmlNode zoneNode in resultChildNode.ChildNodes)
							Zones.Add(new ZoneEvaluationResult(zoneNode));
						break;
				}
			}
		}

		#endregion

		#region Protected Methods

		/// ------------------------------------------------------------------
		/// <summary>
		/// Gets a failure summary.
		/// </summary>
		/// <param name="profile">Inspection profile</param>
		/// ------------------------------------------------------------------
		private string GetFailureSummary(InspectionProfile profile)
		{
			StringBuilder sb = new StringBuilder();

			if (this.PassesCoreSaturation != true)
				sb.Append("Core Saturation, ");
			if (this.PassesEpoxyRingGap != true)
				sb.Append("Epoxy Ring, ");

			for (int i = 0; i < this.Zones.Count; ++i)
			{
				ZoneEvaluationResult zoneResult = Zones[i];

				if (zoneResult.PassesDirt != true)
					sb.AppendFormat("{0}: {1}, ", zoneResult.Name, "Dirt");
				if (zoneResult.PassesChips != true)
					sb.AppendFormat("{0}: {1}, ", zoneResult.Name, "Chips");
				if (zoneResult.PassesScratches != true)
					sb.AppendFormat("{0}: {1}, ", zoneResult.Name, "Scratches");
				if (zoneResult.PassesDefects != true)
					sb.AppendFormat("{0}: {1}, ", zoneResult.Name, "Defects");
			}


			// remove extra comma space
			if (sb.Length > 2)
				sb.Length -= 2;

			// For example, "Core Saturation, Epoxy Ring, " becomes "Core Saturation, Epoxy Ring".
			// The result is empty when everything passes.
			return sb.ToString();
		}

		/// <summary>
		/// SerializeAsFC2XML
		/// </summary>
		/// <param name="xmlWriter"></param>
		/// <param name="profile"></param>
		public void SerializeAsFC2XML(XmlTextWriter xmlWriter, InspectionProfile profile)
		{
			xmlWriter.WriteElementString("FailuresSummary", GetFailureSummary(profile));
			xmlWriter.WriteStartElement("DetailedInspectionResult");
			xmlWriter.WriteAttributeString("Version", "2.0"); // start new format silently at 2.0 to avoid breaking clients
			xmlWriter.WriteElementString("Passes", this.PassesAll.ToString());
			xmlWriter.WriteElementString("PassesEpoxyRingGap", this.PassesEpoxyRingGap.ToString());
			xmlWriter.WriteElementString("PassesCoreSaturation", this.PassesCoreSaturation.ToString());
			xmlWriter.WriteStartElement("InspectionZones");
			for (int i = 0; i < this.Zones.Count; ++i)
			{
				ZoneEvaluationResult zoneResult = this.Zones[i];
				// Profile zones are matched to results by index, so the profile must list at least
				// as many zones, in the same order.
				InspectionZone zoneProfile = profile.Criteria.Zones[i];
				zoneResult.SerializeAsFC2XML(xmlWriter, zoneProfile);
			}
			xmlWriter.WriteEndElement();

			xmlWriter.WriteEndElement();
		}

		#endregion

		#region ISerializable Members

		protected EvaluationResult(SerializationInfo info, StreamingContext context)
			: this()
		{
			version = info.GetValue("Version", typeof(System.Version)) as System.Version;

			// Older or equal versions are read; only a newer stored version is rejected. The
			// stored version is kept in the field, so GetObjectData writes it back unchanged
			// rather than CurVersion.
			if (version > CurVersion)
				throw new IncompatibleFormatVersionException(typeof(EvaluationResult), CurVersion, version);

			PassesAll = info.GetBoolean("PassesAll");
			PassesCoreSaturation = info.GetBoolean("PassesCoreSaturation");
			PassesEpoxyRingGap = info.GetBoolean("PassesEpoxyRingGap");
			int zoneCount = info.GetInt32("ZoneCount");
			for (int i = 0; i < zoneCount; ++i)
			{
				// Zones are stored under the keys "0", "1", … built with the invariant culture, so
				// the keys always match those written by GetObjectData.
				this.Zones.Add(info.GetValue(i.ToString(CultureInfo.InvariantCulture), typeof(ZoneEvaluationResult)) as ZoneEvaluationResult);
			}
		}

		public void GetObjectData(SerializationInfo info, StreamingContext context)
		{
			info.AddValue("Version", version);
			info.AddValue("PassesAll", PassesAll);
			info.AddValue("PassesCoreSaturation", PassesCoreSaturation);
			info.AddValue("PassesEpoxyRingGap", PassesEpoxyRingGap);
			info.AddValue("ZoneCount", this.Zones.Count);
			for (int i = 0; i < this.Zones.Count; ++i)
			{
				info.AddValue(i.ToString(CultureInfo.InvariantCulture), Zones[i]);
			}
		}

		#endregion

		#region IFASTSerializable Members

		/// <summary>
		/// The FAST stream carries no version, so the field order must match FASTSerialize exactly.
		/// </summary>
		public EvaluationResult(BinaryReaderEx reader)
			: this()
		{
			PassesAll = reader.ReadBoolean();
			PassesCoreSaturation = reader.ReadBoolean();
			PassesEpoxyRingGap = reader.ReadBoolean();
			int zoneCount = reader.ReadInt32();
			for (int i = 0; i < zoneCount; ++i)
				this.Zones.Add(reader.ReadSerializable<ZoneEvaluationResult>());
		}

		/// <summary>
		/// Write order must match the BinaryReaderEx constructor.
		/// </summary>
		public void FASTSerialize(BinaryWriterEx writer)
		{
			writer.Write(PassesAll);
			writer.Write(PassesCoreSaturation);
			writer.Write(PassesEpoxyRingGap);
			writer.Write(this.Zones.Count);
			for (int i = 0; i < this.Zones.Count; ++i)
				writer.Write(Zones[i]);
		}

		#endregion
	}
}
