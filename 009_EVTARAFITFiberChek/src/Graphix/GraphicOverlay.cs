/*
 * Holds the overlays found in an image (circles, lines and images) together with a FeatureInfoMap,
 * and persists them in three ways. The SerializationInfo and IObjectMap paths use the same keys
 * ("Version", "Circles", "Lines", "Bitmaps", "FeatureInfoMap") and the same version checks. The
 * binary path writes no version; each list is written as an Int32 count followed by its items, in
 * the order circles, lines, bitmaps, then the map. Each reader must read in the exact order its
 * writer wrote.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Formatters;
using EVTARA.FIT.SST.MCOSST;
using EVTARA.FIT.SST.FFOS;

namespace EVTARA.FIT.FiberChek.Graphix
{
	/// <summary>
	/// This class represent a series of Overlay. All the overlay data is store in the class
	/// </summary>
	[Serializable()]
	[System.Runtime.InteropServices.ComVisible(false)]
	public class GraphicOverlay : ISerializable, IObjectMappable, IFASTSerializable
	{
		// Keep track of version to help facilitate data integrity during de-serialization.
		private Version version = CurVersion;
		public static readonly Version CurVersion = new Version("1.1");

		/// <summary>
		/// Starts with three empty lists; FeatureInfoMap stays null until it is set.
		/// </summary>
		public GraphicOverlay()
		{
			Circles = new List<CircleOverlay>();
			Lines = new List<LineOverlay>();
			Bitmaps = new List<Image>();
		}

		/// <summary>
		/// a list of circle overlay represent the bad spot found in the image
		/// </summary>
		public virtual IList<CircleOverlay> Circles { get; private set; }

		/// <summary>
		/// a list of line overlay represent scratches found in the image
		/// </summary>
		public virtual IList<LineOverlay> Lines { get; private set; }

		public virtual IList<Image> Bitmaps { get; private set; }

        public virtual FeatureInfoMap FeatureInfoMap { get; set; }

		/// <summary>
		/// A stored version above CurVersion throws IncompatibleFormatVersionException. Circles and
		/// Lines are read before a version below 1.1 throws NotSupportedException, so only version
		/// 1.1 gets as far as Bitmaps and FeatureInfoMap.
		/// </summary>
		protected GraphicOverlay( SerializationInfo info, StreamingContext context )
		{
			version = info.GetValue( "Version", typeof(Version) ) as Version;
			if ( version > GraphicOverlay.CurVersion )
			{
				throw new IncompatibleFormatVersionException( typeof(GraphicOverlay), GraphicOverlay.CurVersion, version );
			}

			Circles = info.GetValue( "Circles", typeof(List<CircleOverlay>) ) as List<CircleOverlay>;
			Lines = info.GetValue( "Lines", typeof(List<LineOverlay>) ) as List<LineOverlay>;
			if ( version < new Version( 1, 1 ) )
			{
				// Note: this version is not expected to be supported.
				throw new NotSupportedException();
			}
			Bitmaps = info.GetValue( "Bitmaps", typeof(List<Image>) ) as List<Image>;
            FeatureInfoMap = info.GetValue("FeatureInfoMap", typeof(FeatureInfoMap)) as FeatureInfoMap;
		}

		public void GetObjectData( SerializationInfo info, StreamingContext context )
		{
			// Writes the instance's own version, so an object read from a stream is written back
			// with the version it was read with.
			info.AddValue( "Version", version );
			// Every constructor assigns a List<T> or null, and the setters are private, so these
			// casts hold.
			info.AddValue( "Circles", (List<CircleOverlay>)Circles );
			info.AddValue( "Lines", (List<LineOverlay>)Lines );
			info.AddValue( "Bitmaps", (List<Image>)Bitmaps );
			info.AddValue( "FeatureInfoMap", FeatureInfoMap );
		}

        /// <summary>
        /// Uses the same keys and version checks as the SerializationInfo constructor, but copies
        /// each mapped collection into a new List so the overlay owns lists it can change.
        /// </summary>
        public GraphicOverlay(IObjectMap data)
        {
            this.version = data.GetObject<Version>("Version");
            if (this.version > GraphicOverlay.CurVersion)
            {
                throw new IncompatibleFormatVersionException(typeof(GraphicOverlay), GraphicOverlay.CurVersion, this.version);
            }

            this.Circles = new List<CircleOverlay>(data.GetCollection<CircleOverlay>("Circles"));
            this.Lines = new List<LineOverlay>(data.GetCollection<LineOverlay>("Lines"));
            if (this.version < new Version(1, 1))
            {
                // Note: this version is not expected to be supported.
                throw new NotSupportedException();
            }
            this.Bitmaps = new List<Image>(data.GetCollection<Image>("Bitmaps"));
            this.FeatureInfoMap = data.GetObject<FeatureInfoMap>("FeatureInfoMap");
        }

        /// <summary>
        /// Writes the same keys that the IObjectMap constructor reads back.
        /// </summary>
        public void MapTo(IObjectMap data)
        {
            data.SetObject("Version", this.version);
            data.SetCollection<CircleOverlay>("Circles", this.Circles);
            data.SetCollection<LineOverlay>("Lines", this.Lines);
            data.SetCollection<Image>("Bitmaps", this.Bitmaps);
            data.SetObject("FeatureInfoMap", this.FeatureInfoMap);
        }

        /// <summary>
        /// Chains to the default constructor so the lists exist before items are added. The reads
        /// must match the order in FASTSerialize, because the stream carries no keys or version.
        /// </summary>
        public GraphicOverlay(BinaryReaderEx reader) : this()
        {
            // A count of zero or less skips the loop and leaves that list empty.
            int count = reader.ReadInt32();
            for (int i = 0; i < count; i++)
            {
                Circles.Add(reader.ReadSerializable<CircleOverlay>());
            }

            count = reader.ReadInt32();
            for (int i = 0; i < count; i++)
            {
                Lines.Add(reader.ReadSerializable<LineOverlay>());
            }

            count = reader.ReadInt32();
            for (int i = 0; i < count; i++)
            {
                Bitmaps.Add(reader.ReadImage());
            }

            FeatureInfoMap = reader.ReadSerializable<FeatureInfoMap>();
        }

        /// <summary>
        /// Each count comes before its items, so the reader knows how many items to read before the
        /// next section starts.
        /// </summary>
        public void FASTSerialize(BinaryWriterEx writer)
        {
            writer.Write(Circles.Count);
            for (int index = 0; index < Circles.Count; index++)
            {
                writer.Write(Circles[index]);
            }

            writer.Write(Lines.Count);
            for (int index = 0; index < Lines.Count; index++)
            {
                writer.Write(Lines[index]);
            }

            writer.Write(Bitmaps.Count);
            for (int index = 0; index < Bitmaps.Count; index++)
            {
                writer.Write(Bitmaps[index]);
            }

            writer.Write(FeatureInfoMap);
        }
    }
}
