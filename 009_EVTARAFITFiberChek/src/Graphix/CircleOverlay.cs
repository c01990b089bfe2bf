namespace EVTARA.FIT.FiberChek.Graphix
{
    using System;
    using System.Linq;
    using System.Runtime.Serialization;
    using System.Text;
    using EVTARA.FIT.SST;
    using EVTARA.FIT.SST.FFOS;
    using EVTARA.FIT.SST.MCOSST;

    /// <summary>
    /// Represents an overlay circle on an image.
    /// </summary>
    [Serializable()]
    [System.Runtime.InteropServices.ComVisible(false)]
    public class CircleOverlay : Circle, ISerializable, IObjectMappable, IFASTSerializable
    {
        public static readonly Version CurVersion = new Version("1.1");
        private Version version = CurVersion;

        /// <summary>
        /// Creates a new instance of the <c>CircleOverlay</c> class.
        /// </summary>
        public CircleOverlay()
        {
            PenWidthPx = 1;
        }

        /// <summary>
        /// Creates a new instance of the <c>CircleOverlay</c> class.
        /// </summary>
        /// <param name="xCenter">The center x coordinate.</param>
        /// <param name="yCenter">The center y coordinate.</param>
        /// <param name="radius">The radius of the circle.</param>
        /// <param name="penWidth">The pen width of the circle when drawn, in pixels.</param>
        /// <param name="color">The pen color of the circle when drawn.</param>
        public CircleOverlay(double xCenter, double yCenter, double radius, int penWidth, Color color)
        {
            this.XCenter = xCenter;
            this.YCenter = yCenter;
            this.Radius = radius;
            this.PenWidthPx = penWidth;
            this.PenColor = color;
            this.Description = string.Empty;
        }

        /// <summary>
        /// Gets or sets the x center of the overlay.
        /// </summary>
        public override double XCenter
        {
            get;
            set;
        }

        /// <summary>
        /// Gets or sets the y center of the overlay.
        /// </summary>
        public override double YCenter
        {
            get;
            set;
        }

        /// <summary>
        /// Gets or sets the radius of the circle overlay.
        /// </summary>
        public override double Radius
        {
            get;
            set;
        }

        /// <summary>
        /// Gets or sets the pen width of the circle when drawn.
        /// </summary>
        public virtual int PenWidthPx
        {
            get;
            set;
        }

        /// <summary>
        /// Gets or sets the pen color of the circle when drawn.
        /// </summary>
        public virtual Color PenColor
        {
            get;
            set;
        }

        /// <summary>
        /// Gets or sets the description of the circle.
        /// </summary>
        public virtual string Description
        {
            get;
            set;
        }

        /// <summary>
        /// Gets or sets an array of integers that specifies a custom dash pattern for the circle.
        /// </summary>
        public virtual int[] StrokeDashArray
        {
            get;
            set;
        }

        #region ISerializable Members

        /// <summary>
        /// Special constructor for use when serializing or deserializing a new instance.
        /// </summary>
        protected CircleOverlay(SerializationInfo info, StreamingContext context) : this()
        {
            this.version = info.GetValue("Version", typeof(Version)) as Version;
            if (this.version > CurVersion)
            {
                throw new IncompatibleFormatVersionException(typeof(CircleOverlay), CurVersion, this.version);
            }

            this.XCenter = info.GetDouble("XCenter");
            this.YCenter = info.GetDouble("YCenter");
            this.Radius = info.GetDouble("Radius");
            this.PenWidthPx = info.GetInt32("PenWidthPx");
            if (this.version < new Version(1, 1))
            {
                throw new NotSupportedException();
            }

            this.PenColor = (Color)info.GetValue("PenColor", typeof(Color));
            this.Description = info.GetString("Description");
            this.version = CurVersion;
        }

        /// <summary>
        /// Gets the object data of the circle for serialization.
        /// </summary>
        /// <param name="info">The serialization information.</param>
        /// <param name="context">The serialization context.</param>
        public void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            info.AddValue("Version", this.version);
            info.AddValue("XCenter", this.XCenter);
            info.AddValue("YCenter", this.YCenter);
            info.AddValue("Radius", this.Radius);
            info.AddValue("PenWidthPx", this.PenWidthPx);
            info.AddValue("PenColor", this.PenColor);
            info.AddValue("Description", this.Description);
        }

        #endregion

        #region IMappable Members

        /// <summary>
        /// Creates a new instance of the <c>CircleOverlay</c> from an object map.
        /// </summary>
        /// <param name="data">The object map to read from.</param>
        public CircleOverlay(IObjectMap data)
        {
            this.version = data.GetObject<Version>("Version");
            if (this.version > CurVersion)
            {
                throw new IncompatibleFormatVersionException(typeof(CircleOverlay), CurVersion, this.version);
            }

            this.XCenter = data.GetDouble("XCenter");
            this.YCenter = data.GetDouble("YCenter");
            this.Radius = data.GetDouble("Radius");
            this.PenWidthPx = data.GetInt("PenWidthPx");
            this.PenColor = data.GetObject<Color>("PenColor");
            this.Description = data.GetString("Description");
            this.version = CurVersion;
        }

        public void MapTo(IObjectMap data)
        {
            data.SetObject("Version", this.version);
            data.SetDouble("XCenter", this.XCenter);
            data.SetDouble("YCenter", this.YCenter);
            data.SetDouble("Radius", this.Radius);
            data.SetInt("PenWidthPx", this.PenWidthPx);
            data.SetObject("PenColor", this.PenColor);
            data.SetString("Description", this.Description);
        }
        #endregion

        #region IFASTSerializable Members

        /// <summary>
        /// Creates a new instance of the <c>CircleOverlay</c> from a serialized data stream.
        /// </summary>
        public CircleOverlay(BinaryReaderEx reader)
        {
            this.XCenter = reader.ReadDouble();
            this.YCenter = reader.ReadDouble();
            this.Radius = reader.ReadDouble();
            this.PenWidthPx = reader.ReadInt32();
            this.PenColor = Color.FromArgb(reader.ReadInt32());
            this.Description = reader.ReadString();
        }

        /// <summary>
        /// Serializes the current instance to the specified writer.
        /// </summary>
        /// <param name="writer">The writer to use for this serialization operation.</param>
        public void FASTSerialize(BinaryWriterEx writer)
        {
            writer.Write(this.XCenter);
            writer.Write(this.YCenter);
            writer.Write(this.Radius);
            writer.Write(this.PenWidthPx);
            writer.Write(this.PenColor.ToArgb());
            writer.Write(this.Description);
        }

        #endregion
    }
}
