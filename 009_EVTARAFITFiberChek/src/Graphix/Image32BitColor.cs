using System;
using System.Runtime.Serialization;

namespace EVTARA.FIT.FiberChek.Graphix
{
	/// <summary>
	/// An image of four bytes per pixel in the order alpha, red, green, blue, rows one after the other.
	/// </summary>
	[Serializable()]
	public class Image32BitColor : Image
	{
		/// <summary>
		/// Creates a fully transparent image.
		/// </summary>
		public Image32BitColor( int width, int height )
			: this( width, height, new byte[ width * height * 4 ] )
		{
		}

		/// <summary>
		/// Creates an image over the given ARGB pixel data.
		/// </summary>
		public Image32BitColor( int width, int height, byte[] data )
			: base( width, height, data, PixelFormat.Format32bppArgb )
		{
		}

		protected Image32BitColor( SerializationInfo info, StreamingContext context )
			: base( info, context )
		{
		}

		public override Color GetPixel( int x, int y )
		{
			int index = ( y * Width + x ) * 4;
			return Color.FromArgb( Data[ index ], Data[ index + 1 ], Data[ index + 2 ], Data[ index + 3 ] );
		}

		public override void SetPixel( int x, int y, Color c )
		{
			int index = ( y * Width + x ) * 4;
			Data[ index ] = c.A;
			Data[ index + 1 ] = c.R;
			Data[ index + 2 ] = c.G;
			Data[ index + 3 ] = c.B;
		}

		public override Image Clone()
		{
			return new Image32BitColor( Width, Height, (byte[])Data.Clone() );
		}
	}
}
