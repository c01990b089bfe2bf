using System;
using System.Collections.Generic;
using System.Xml;
using EVTARA.FIT.DotNetCommons;
using EVTARA.FIT.SmartClassFiber;
using EVTARA.FIT.SST.FFOS;

namespace EVTARA.FIT.FiberChek.Inspection
{
	/// <summary>
	/// What an inspection found on one image: the fiber and hole centres, the core saturation, the features
	/// (defects and scratches) and the map of which feature label covers each pixel.
	/// </summary>
	[Serializable]
	public class RawInspectionResult : IFASTSerializable
	{
		public RawInspectionResult()
		{
			Features = new List<Feature>();
			MaxCoreSaturationPercent = double.MaxValue;
		}

		/// <summary>
		/// Reads the result of the given magnification from an inspection summary document
		/// (/InspectionSummary/RawInspectionResult) and the feature labels of each pixel from the features image.
		/// </summary>
		public RawInspectionResult(XmlDocument document, MagnificationType magnification, VideoImage features) : this()
		{
			XmlNode resultNode = document.SelectSingleNode(String.Format("/InspectionSummary/RawInspectionResult[@Magnification='{0}']", magnification))
				?? document.SelectSingleNode("/InspectionSummary/RawInspectionResult");
			if (resultNode != null)
			{
				foreach (XmlNode child in resultNode.ChildNodes)
				{
					switch (child.Name)
					{
						case "XGlassPix":
							XGlassCenterPix = child.InnerText.TryParseDouble(0.0d);
							break;
						case "YGlassPix":
							YGlassCenterPix = child.InnerText.TryParseDouble(0.0d);
							break;
						case "XHoleUM":
							XHoleCenter = child.InnerText.TryParseDouble(0.0d);
							break;
						case "YHoleUM":
							YHoleCenter = child.InnerText.TryParseDouble(0.0d);
							break;
						case "HoleDiameterUM":
							HoleDiameter = child.InnerText.TryParseDouble(0.0d);
							break;
						case "CoreSaturationPercent":
							CoreSaturationPercent = child.InnerText.TryParseDouble(0.0d);
							break;
						case "MaxCoreSaturationPercent":
							MaxCoreSaturationPercent = child.InnerText.TryParseDouble(double.MaxValue);
							break;
						case "Scratches":
							foreach (XmlNode scratchNode in child.SelectNodes("Scratch"))
							{
								Features.Add(new Scratch(scratchNode, false));
							}
							break;
						case "Particles":
							foreach (XmlNode particleNode in child.SelectNodes("Particle"))
							{
								Features.Add(new Defect(particleNode));
							}
							break;
					}
				}
			}

			if (features != null)
			{
				int stride = (features.Width % 4 == 0) ? features.Width : (features.Width + 4 - (features.Width % 4));
				FeatureMap = new short[features.Width, features.Height];
				for (int j = 0; j < features.Height; j++)
				{
					for (int i = 0; i < features.Width; i++)
					{
						FeatureMap[i, j] = features.Image[(j * stride + i) * features.BytesPerPixel];
					}
				}
			}
		}

		/// <summary>
		/// X of the fiber (glass) centre in pixels.
		/// </summary>
		public double XGlassCenterPix { get; set; }

		/// <summary>
		/// Y of the fiber (glass) centre in pixels.
		/// </summary>
		public double YGlassCenterPix { get; set; }

		/// <summary>
		/// X of the hole centre in microns from the fiber centre.
		/// </summary>
		public double XHoleCenter { get; set; }

		/// <summary>
		/// Y of the hole centre in microns from the fiber centre.
		/// </summary>
		public double YHoleCenter { get; set; }

		public double HoleDiameter { get; set; }

		public double CoreSaturationPercent { get; set; }

		public double MaxCoreSaturationPercent { get; set; }

		public IList<Feature> Features { get; private set; }

		/// <summary>
		/// The feature label of each pixel [x, y], or null when the features image was not received.
		/// </summary>
		public short[,] FeatureMap { get; set; }

		#region IFASTSerializable Members

		public RawInspectionResult(BinaryReaderEx reader) : this()
		{
			XGlassCenterPix = reader.ReadDouble();
			YGlassCenterPix = reader.ReadDouble();
			XHoleCenter = reader.ReadDouble();
			YHoleCenter = reader.ReadDouble();
			HoleDiameter = reader.ReadDouble();
			CoreSaturationPercent = reader.ReadDouble();
			MaxCoreSaturationPercent = reader.ReadDouble();
			int count = reader.ReadInt32();
			for (int i = 0; i < count; i++)
			{
				Features.Add((Feature)reader.ReadObject());
			}
			FeatureMap = reader.Read2DInt16Array();
		}

		public void FASTSerialize(BinaryWriterEx writer)
		{
			writer.Write(XGlassCenterPix);
			writer.Write(YGlassCenterPix);
			writer.Write(XHoleCenter);
			writer.Write(YHoleCenter);
			writer.Write(HoleDiameter);
			writer.Write(CoreSaturationPercent);
			writer.Write(MaxCoreSaturationPercent);
			writer.Write(Features.Count);
			foreach (Feature feature in Features)
			{
				writer.WriteObject(feature);
			}
			writer.Write(FeatureMap);
		}

		#endregion
	}
}
