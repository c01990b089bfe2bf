using System;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Formatters;
using EVTARA.FIT.FiberChek.Graphix;
using EVTARA.FIT.SST;
using EVTARA.FIT.SST.MCOSST;
using EVTARA.FIT.SST.FFOS;

namespace EVTARA.FIT.FiberChek.Graphix
{
	/// <summary>
	/// This class represents an Line Overlay. The class stores the coordinates of the line segment
	/// </summary>
	[Serializable()]
	[System.Runtime.InteropServices.ComVisible(false)]
	public class LineOverlay : ISerializable, IObjectMappable, IFASTSerializable
	{
		// Keep track of version to help facilitate data integrity during de-serialization.
		private Version version = LineOverlay.CurVersion;
		/// <summary>
		/// Data newer than this is rejected on read, and 1.1 is also the oldest version the
		/// SerializationInfo path accepts.
		/// </summary>
		public static readonly Version CurVersion = new Version( "1.1" );

		public LineOverlay()
		{
			PenWidthPx = 1;
		}

		/// <summary>
		/// The parameter order is x1, x2, y1, y2, unlike the X1, Y1, X2, Y2 order used when
		/// storing.
		/// </summary>
		public LineOverlay( double x1, double x2, double y1, double y2, int penWidthPx, Color color )
		{
			X1 = x1;
			X2 = x2;
			Y1 = y1;
			Y2 = y2;
			PenWidthPx = penWidthPx;
			PenColor = color;
		}

		/// <summary>
		/// the horizontal coordinate of the start point of the line
		/// </summary>
		public virtual double X1 { get; set; }

		/// <summary>
		/// the vertical coordinate of the start point of the line
		/// </summary>
		public virtual double Y1 { get; set; }

		/// <summary>
		/// the horizontal coordinate of the end point of the line
		/// </summary>
		public virtual double X2 { get; set; }

		/// <summary>
		/// the vertical coordinate of the end point of the line
		/// </summary>
		public virtual double Y2 { get; set; }

		/// <summary>
		/// the pen width of the line
		/// </summary>
		public virtual int PenWidthPx { get; set;  }

		/// <summary>
		/// the pen color of the line
		/// </summary>
		public virtual Color PenColor { get; set; }


		/// <summary>
		/// the description of the line
		/// </summary>
		public virtual string Description { get; set; }

 		/// <summary>
 		/// this() runs first, so PenWidthPx starts at 1 before the stored value replaces it. Keys
 		/// must match those written by GetObjectData.
 		/// </summary>
 		protected LineOverlay(SerializationInfo info, StreamingContext context) : this()
		{
			version = info.GetValue( "Version", typeof( Version ) ) as Version;
			if ( version > LineOverlay.CurVersion )
			{
				throw new IncompatibleFormatVersionException( typeof( LineOverlay ), LineOverlay.CurVersion, version );
			}

			X1 = info.GetDouble( "X1" );
			Y1 = info.GetDouble( "Y1" );
			X2 = info.GetDouble("X2");
			Y2 = info.GetDouble("Y2");
			PenWidthPx = info.GetInt32( "PenWidthPx" );

			// 1.1 added color and description
			if ( version < new Version( 1, 1 ) )
			{
				// Note: this version is not expected to be supported.
				throw new NotSupportedException();
			}
			PenColor = ( Color )info.GetValue( "PenColor", typeof( Color ) );
			Description = info.GetString("Description");
			// After a successful read the object counts as current, so a later save writes
			// CurVersion.
			version = LineOverlay.CurVersion;
		}

		public void GetObjectData( SerializationInfo info, StreamingContext context )
		{
			info.AddValue( "Version", version );
			info.AddValue( "X1", X1 );
			info.AddValue( "Y1", Y1 );
			info.AddValue( "X2", X2 );
			info.AddValue( "Y2", Y2 );
			info.AddValue( "PenWidthPx", PenWidthPx );
			info.AddValue( "PenColor", PenColor );
			info.AddValue( "Description", Description );
		}

        /// <summary>
        /// Unlike the SerializationInfo path, versions below 1.1 are not rejected here; PenColor
        /// and Description are read whatever the stored version.
        /// </summary>
        public LineOverlay(IObjectMap data)
        {
            this.version = data.GetObject<Version>("Version");
            if (this.version > LineOverlay.CurVersion)
            {
                throw new IncompatibleFormatVersionException(typeof(LineOverlay), LineOverlay.CurVersion, this.version);
            }

            this.X1 = data.GetDouble("X1");
            this.Y1 = data.GetDouble("Y1");
            this.X2 = data.GetDouble("X2");
            this.Y2 = data.GetDouble("Y2");
            this.PenWidthPx = data.GetInt("PenWidthPx");

            this.PenColor = data.GetObject<Color>("PenColor");
            this.Description = data.GetString("Description");
            this.version = LineOverlay.CurVersion;
        }

        public void MapTo(IObjectMap data)
        {
            data.SetObject("Version", this.version);
            data.SetDouble("X1", this.X1);
            data.SetDouble("Y1", this.Y1);
            data.SetDouble("X2", this.X2);
            data.SetDouble("Y2", this.Y2);

            data.SetInt("PenWidthPx", this.PenWidthPx);

            data.SetObject("PenColor", this.PenColor);
            data.SetString("Description", this.Description);
        }

        /// <summary>
        /// No version is stored in this format, so fields must be read in exactly the order
        /// FASTSerialize writes them. The color is read as one 32-bit ARGB int.
        /// </summary>
        public LineOverlay(BinaryReaderEx reader)
        {
            X1 = reader.ReadDouble();
            Y1 = reader.ReadDouble();
            X2 = reader.ReadDouble();
            Y2 = reader.ReadDouble();
            PenWidthPx = reader.ReadInt32();
            PenColor = Color.FromArgb(reader.ReadInt32());
            Description = reader.ReadString();
        }

        public void FASTSerialize(BinaryWriterEx writer)
        {
            writer.Write(X1);
            writer.Write(Y1);
            writer.Write(X2);
            writer.Write(Y2);
            writer.Write(PenWidthPx);
            writer.Write(PenColor);
            writer.Write(Description);
        }
    }
}
