using System;
using System.Runtime.Serialization;

namespace EVTARA.FIT.FiberChek.Graphix
{
	/// <summary>
	/// An image of one gray byte per pixel, rows one after the other.
	/// </summary>
	[Serializable()]
	public class Image8BitGrayscale : Image
	{
		/// <summary>
		/// Creates a black image.
		/// </summary>
		public Image8BitGrayscale( int width, int height )
			: this( width, height, new byte[ width * height ] )
		{
		}

		/// <summary>
		/// Creates an image over the given gray pixel data.
		/// </summary>
		public Image8BitGrayscale( int width, int height, byte[] data )
			: base( width, height, data, PixelFormat.Format8bppIndexed )
		{
		}

		protected Image8BitGrayscale( SerializationInfo info, StreamingContext context )
			: base( info, context )
		{
		}

		public override Color GetPixel( int x, int y )
		{
			byte gray = Data[ y * Width + x ];
			return Color.FromArgb( gray, gray, gray );
		}

		/// <summary>
		/// Sets the pixel's gray level from the green channel of the color, as GraphicsEngine.ToGrayscale does.
		/// </summary>
		public override void SetPixel( int x, int y, Color c )
		{
			Data[ y * Width + x ] = c.G;
		}

		public override Image Clone()
		{
			return new Image8BitGrayscale( Width, Height, (byte[])Data.Clone() );
		}
	}
}
