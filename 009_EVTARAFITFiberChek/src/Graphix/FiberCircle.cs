/*
 * A circle from the base Circle class that also remembers the frame size it was measured in. This
 * lets it switch between pixel coordinates and fractions of the frame, with IsNormalized tracking
 * which one is current. It can test whether a pixel lies inside, build a green overlay that always
 * uses frame fractions, and be stored through ISerializable, where version 1.1 adds PanX, PanY and
 * UMPerPixel, or through a fixed-order binary stream.
 */
using System;
using System.Drawing;
using System.Runtime.Serialization;
using System.Runtime.InteropServices;
using EVTARA.FIT.SST.MCOSST;
using EVTARA.FIT.SST.FFOS;

namespace EVTARA.FIT.FiberChek.Graphix
{
    /// <summary>
    /// Circle for marking fiber size
    /// </summary>
    [Serializable()]
    [ComVisible(false)]
    public class FiberCircle : Circle, ISerializable, IFASTSerializable
    {
        /// <summary>
        /// Data marked 1.0 has no pan or scale fields. The deserializer reads those only for 1.1
        /// and later.
        /// </summary>
        public static readonly Version CurVersion = new Version("1.1");
        private Version version = CurVersion;
        /// <summary>
        /// Default parameterless constructor
        /// </summary>
        public FiberCircle() : base() { }

        /// <summary>
        /// Constructor that creates non-normalized circle whose width/height isn't specified
        /// so the object can only be normalized, or de-normalized explicitly 
        /// </summary>
        /// <param name="x"></param>
        /// <param name="y"></param>
        /// <param name="r"></param>
        public FiberCircle(double x, double y, double r) : base(x, y, r) { }

        /// <summary>
        /// Constructor that accepts width/height of frame, so it can normalize itself when ready
        /// </summary>
        /// <param name="x"></param>
        /// <param name="y"></param>
        /// <param name="r"></param>
        /// <param name="frameWidth"></param>
        /// <param name="frameHeight"></param>
        public FiberCircle(double x, double y, double r, int frameWidth, int frameHeight)
            : base(x, y, r)
        {
            FrameWidth = frameWidth;
            FrameHeight = frameHeight;
            // Coordinates passed here are taken as pixels, so Normalize can later divide them by
            // this frame size.
            IsNormalized = false;
        }

        #region [Public] API

        public int FrameWidth { get; set; }
        public int FrameHeight { get; set; }
        public bool IsNormalized { get; private set; }
        public double PanX { get; set; }
        public double PanY { get; set; }
        public double UMPerPixel { get; set; }

        /// <summary>
        /// Divides x by the frame width, y by the frame height, and the radius by the width. For
        /// example, in a 640 x 480 frame, center (320, 240) with radius 100 becomes (0.5, 0.5) with
        /// radius 0.15625. The call does nothing when already normalized or when either frame size
        /// is 0.
        /// </summary>
        public void Normalize()
        {
            if (!IsNormalized && FrameWidth != 0 && FrameHeight != 0)
            {
                XCenter /= FrameWidth;
                YCenter /= FrameHeight;
                Radius /= FrameWidth;

                IsNormalized = true;
            }
        }

        /// <summary>
        /// Reverses Normalize under the same guards, so it does nothing when the circle is already
        /// in pixels or has no frame size.
        /// </summary>
        public void DeNormalize()
        {
            if (IsNormalized && FrameWidth != 0 && FrameHeight != 0)
            {
                XCenter *= FrameWidth;
                YCenter *= FrameHeight;
                Radius *= FrameWidth;

                IsNormalized = false;
            }
        }

        /// <summary>
        /// The center is truncated to whole pixels and squared distances are compared, with the
        /// edge counted as inside. For example, center (10.7, 5) with radius 3 uses x = 10, so
        /// point (13, 5) gives 9 &lt;= 9 and is inside. The test only makes sense while the circle
        /// is in pixels.
        /// </summary>
        public bool ContainsPoint(Point toTest)
        {
            int xDist = Math.Abs(toTest.X - (int)XCenter);
            int yDist = Math.Abs(toTest.Y - (int)YCenter);
            int hypoDistSq = (xDist * xDist) + (yDist * yDist);

            return (Radius * Radius) >= hypoDistSq;
        }

        /// <summary>
        /// Simple way to create a green circle overlay for any test detected.
        /// </summary>
        /// <returns></returns>
        public CircleOverlay CreateOverlay()
        {
            // Local copies are used, so building the overlay never changes the circle's own
            // normalization state.
            double xCenter = this.XCenter;
            double yCenter = this.YCenter;
            double radius = this.Radius;

            // A pixel-based circle is converted to frame fractions here with the same divisions
            // Normalize uses.
            if (!this.IsNormalized)
            {
                xCenter /= this.FrameWidth;
                yCenter /= this.FrameHeight;
                radius = radius / this.FrameWidth;
            }

            return new CircleOverlay(xCenter, yCenter, radius, 1, Color.FromArgb(0, 255, 0));
        }

        #endregion

        #region Implementation of iSerializable

        /// <summary>
        /// For de-serializing
        /// </summary>
        /// <param name="info"></param>
        /// <param name="context"></param>
        protected FiberCircle(SerializationInfo info, StreamingContext context)
        {
            // This constructor runs the base parameterless constructor, then fills every value
            // from the stored keys.
            this.version = info.GetValue("Version", typeof(Version)) as Version;
            if (this.version > FiberCircle.CurVersion)
            {
                throw new IncompatibleFormatVersionException(typeof(FiberCircle), FiberCircle.CurVersion, this.version);
            }

            this.XCenter = info.GetDouble("XCenter");
            this.YCenter = info.GetDouble("YCenter");
            this.Radius = info.GetDouble("Radius");

            this.FrameWidth = info.GetInt32("FrameWidth");
            this.FrameHeight = info.GetInt32("FrameHeight");
            // IsNormalized is set only when true, because its default is already false.
            bool isNormalized = info.GetBoolean("IsNormalized");
            if (isNormalized)
            {
                this.IsNormalized = true;
            }
            // For 1.0 data the pan and scale fields are absent and stay at 0.
            if (version >= new Version("1.1"))   // ok with Java because version will be added
            {
                this.PanX = info.GetDouble("PanX");
                this.PanY = info.GetDouble("PanY");
                this.UMPerPixel = info.GetDouble("UMPerPixel");
            }
        }

        /// <summary>
        /// All fields are written every time, pan and scale included, together with this instance's
        /// version.
        /// </summary>
        public void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            info.AddValue("Version", this.version);
            info.AddValue("XCenter", this.XCenter);
            info.AddValue("YCenter", this.YCenter);
            info.AddValue("Radius", this.Radius);
            info.AddValue("FrameWidth", this.FrameWidth);
            info.AddValue("FrameHeight", this.FrameHeight);
            info.AddValue("IsNormalized", this.IsNormalized);
            info.AddValue("PanX", this.PanX);
            info.AddValue("PanY", this.PanY);
            info.AddValue("UMPerPixel", this.UMPerPixel);
        }

        #endregion

        #region Implementation of IFASTSerializable

        /// <summary>
        /// Values are read in exactly the order FASTSerialize writes them. The stream has no
        /// version, so every field must always be present.
        /// </summary>
        public FiberCircle(BinaryReaderEx reader)
        {
            this.XCenter = reader.ReadDouble();
            this.YCenter = reader.ReadDouble();
            this.Radius = reader.ReadDouble();
            this.FrameWidth = reader.ReadInt32();
            this.FrameHeight = reader.ReadInt32();
            this.IsNormalized = reader.ReadBoolean();
            this.PanX = reader.ReadDouble();
            this.PanY = reader.ReadDouble();
            this.UMPerPixel = reader.ReadDouble();
        }

        public void FASTSerialize(BinaryWriterEx writer)
        {
            writer.Write(XCenter);
            writer.Write(YCenter);
            writer.Write(Radius);
            writer.Write(FrameWidth);
            writer.Write(FrameHeight);
            writer.Write(IsNormalized);
            // Version 1.1 added 
            writer.Write(PanX);
            writer.Write(PanY);
            writer.Write(UMPerPixel);
        }
        #endregion
    }
}
