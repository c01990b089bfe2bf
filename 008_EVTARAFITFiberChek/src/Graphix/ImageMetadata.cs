using System;
using System.Drawing;
using System.Runtime.Serialization;
using EVTARA.FIT.FiberChek.Microscopes;
using EVTARA.FIT.SST.FFOS;

namespace EVTARA.FIT.FiberChek.Graphix
{
	/// <summary>
	/// Provides metadata associated with an FC Pro image.
	/// </summary>
	[Serializable]
	public class ImageMetadata : ISerializable, IFASTSerializable
	{
		#region Public Members

		/// <summary>
		/// Indicates the version of this <strong>ImageMetadata</strong>.
		/// Notes:
		/// 1) Increment the minor revision number each time a change
		/// is made to support adding a new member
		/// 2) Increment the major revision number each time a change
		/// is made that changes the format of the data 
		/// NOTE: Be sure to modify the unmodifiable version number
		/// (CurVersion) below as well!
		/// </summary>
		private System.Version version = ImageMetadata.CurVersion;

		/// <summary>
		/// Initializes a new instance of the <see cref="ImageMetadata"/> class.
		/// </summary>
		public ImageMetadata()
		{
			this.FocusRegion = FocusRegion.NULL;
		}

		/// <summary>
		/// Gets/sets the scaling factor that converts pixels to microns.
		/// </summary>
		public double MicronsPerPixel
		{
			get;
			set;
		}

		/// <summary>
		/// Gets/sets the type of microscope used to grab the image.
		/// </summary>
		public MicroscopeType MicroscopeType
		{
			get;
			set;
		}

		public string MicroscopeFullName
		{
			get;
			set;
		}

		/// <summary>
		/// Gets/sets the magnification of the microscope used to grab the image.
		/// </summary>
		public MagnificationType Magnification
		{
			get;
			set;
		}

		/// <summary>
		/// Gets/sets the sensor size of the microscope used to grab the image.
		/// </summary>
		public string MicroscopeSensor
		{
			get;
			set;
		}

		/// <summary>
		/// Gets/sets the number of images summated to form this image.
		/// </summary>
		public int NumImagesSummed
		{
			get;
			set;
		}

		/// <summary>
		/// Gets/sets the size of the image on capture--image may be smaller
		/// because of cropping.
		/// </summary>
		public Size CaptureFrameSize
		{
			get;
			set;
		}

		/// <summary>
		/// Gets/sets the date and time the image was captured
		/// </summary>
		public DateTime TimeStamp
		{
			get;
			set;
		}

		/// <summary>
		/// Gets/sets the focus quality
		/// </summary>
		public double FocusQuality
		{
			get;
			set;
		}

		/// <summary>
		/// Gets/sets the high water mark focus quality achieved by the operator
		/// </summary>
		public double FocusHighWaterMark
		{
			get;
			set;
		}

		/// <summary>
		/// Gets or sets the focus region
		/// </summary>
		/// <value>The focus region.</value>
		public FocusRegion FocusRegion
		{
			get;
			set;
		}

		/// <summary>
		/// Gets/sets where the fiber defines a circle.
		/// </summary>
		public FiberCircle FiberCircle
		{
			get;
			set;
		}

		#endregion

		#region ISerializable Members

		/// <summary>
		/// Initializes a new instance of the <see cref="ImageMetadata"/> class.
		/// </summary>
		/// <param name="info"></param>
		/// <param name="context"></param>
		protected ImageMetadata(SerializationInfo info, StreamingContext context)
			: this()
		{
			version = info.GetValue("Version", typeof(System.Version)) as System.Version;

			if (version > CurVersion)
				throw new EVTARA.FIT.FiberChek.IncompatibleFormatVersionException(typeof(ImageMetadata), CurVersion, version);

			this.FocusRegion = FocusRegion.NULL;

			MicronsPerPixel = info.GetDouble("MicronsPerPixel");
			MicroscopeType = (MicroscopeType)info.GetInt32("MicroscopeType");
			MicroscopeFullName = info.GetString("MicroscopeFullName");
			Magnification = (MagnificationType)info.GetInt32("Magnification");
			MicroscopeSensor = info.GetString("MicroscopeSensor");
			NumImagesSummed = info.GetInt32("NumImagesSummed");
			CaptureFrameSize = (Size)info.GetValue("GrabFrameSize", typeof(Size));
			TimeStamp = (DateTime)info.GetValue("TimeStamp", typeof(DateTime));
			FocusQuality = info.GetDouble("FocusQuality");

			if (version == new System.Version(1, 4))
			{
				double centerX = info.GetDouble("FiberCenterX");
				double centerY = info.GetDouble("FiberCenterY");

				if (centerX != -1 && centerY != -1)
					this.FiberCircle = new FiberCircle(centerX, centerY, -1);
			}

			if (version >= new System.Version(1, 4, 1))
				this.FiberCircle = (FiberCircle)info.GetValue("FiberCircle", typeof(FiberCircle));

			if (version >= new System.Version(1, 4, 3))
			{
				FocusHighWaterMark = info.GetDouble("FocusHighWaterMark");
			}

			if (version >= new System.Version(1, 4, 4))
			{
				FocusRegion = (FocusRegion)info.GetValue("FocusRegion", typeof(FocusRegion));
			}
		}

		public void GetObjectData(SerializationInfo info, StreamingContext context)
		{
			info.AddValue("Version", version);
			info.AddValue("MicronsPerPixel", MicronsPerPixel);
			info.AddValue("MicroscopeType", (int)MicroscopeType);
			info.AddValue("MicroscopeFullName", MicroscopeFullName);
			info.AddValue("Magnification", (int)Magnification);
			info.AddValue("MicroscopeSensor", MicroscopeSensor);
			info.AddValue("NumImagesSummed", NumImagesSummed);
			info.AddValue("GrabFrameSize", CaptureFrameSize);
			info.AddValue("TimeStamp", TimeStamp);
			info.AddValue("FocusQuality", FocusQuality);
			info.AddValue("FiberCircle", this.FiberCircle);
			info.AddValue("FocusHighWaterMark", FocusHighWaterMark);
			info.AddValue("FocusRegion", FocusRegion);
		}

		#endregion

		#region IFASTSerializable Members

		/// <summary>
		/// Unmodifiable version object used to check data format version compatibility during deserialization.
		/// </summary>
		public static readonly System.Version CurVersion = new System.Version(1, 4, 4);

		public ImageMetadata(BinaryReaderEx reader)
		{
			MicronsPerPixel = reader.ReadDouble();
			MicroscopeType = (MicroscopeType)reader.ReadInt32();
			MicroscopeFullName = reader.ReadString();
			Magnification = (MagnificationType)reader.ReadInt32();
			MicroscopeSensor = reader.ReadString();
			NumImagesSummed = reader.ReadInt32();
			CaptureFrameSize = reader.ReadSize();
			TimeStamp = reader.ReadDateTime();
			FocusQuality = reader.ReadDouble();
			this.FiberCircle = reader.ReadSerializable<FiberCircle>();
			FocusHighWaterMark = reader.ReadDouble();
			FocusRegion = (FocusRegion)reader.ReadInt32();
		}

		public void FASTSerialize(BinaryWriterEx writer)
		{
			writer.Write(MicronsPerPixel);
			writer.Write((int)this.MicroscopeType);
			writer.Write(MicroscopeFullName);
			writer.Write((int)Magnification);
			writer.Write(MicroscopeSensor);
			writer.Write(NumImagesSummed);
			writer.Write(CaptureFrameSize);
			writer.Write(TimeStamp);
			writer.Write(FocusQuality);
			writer.Write(this.FiberCircle);
			writer.Write(FocusHighWaterMark);
			writer.Write((int)FocusRegion);
		}

		#endregion
	}
}
