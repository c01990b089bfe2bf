using System;

namespace EVTARA.FIT.FiberChek.Graphix
{
	/// <summary>
	/// An ARGB color, as drawn on image overlays and stored with profiles.
	/// </summary>
	[Serializable()]
	public struct Color
	{
		private readonly int argb;

		private Color( int argb )
		{
			this.argb = argb;
		}

		/// <summary>
		/// Gets the alpha component.
		/// </summary>
		public byte A { get { return (byte)( argb >> 24 ); } }

		/// <summary>
		/// Gets the red component.
		/// </summary>
		public byte R { get { return (byte)( argb >> 16 ); } }

		/// <summary>
		/// Gets the green component.
		/// </summary>
		public byte G { get { return (byte)( argb >> 8 ); } }

		/// <summary>
		/// Gets the blue component.
		/// </summary>
		public byte B { get { return (byte)argb; } }

		/// <summary>
		/// Creates a color from a 32-bit ARGB value.
		/// </summary>
		public static Color FromArgb( int argb )
		{
			return new Color( argb );
		}

		/// <summary>
		/// Creates an opaque color from its red, green and blue components.
		/// </summary>
		public static Color FromArgb( int red, int green, int blue )
		{
			return FromArgb( 255, red, green, blue );
		}

		/// <summary>
		/// Creates a color from its alpha, red, green and blue components.
		/// </summary>
		public static Color FromArgb( int alpha, int red, int green, int blue )
		{
			return new Color( ( alpha & 0xFF ) << 24 | ( red & 0xFF ) << 16 | ( green & 0xFF ) << 8 | ( blue & 0xFF ) );
		}

		/// <summary>
		/// Gets the 32-bit ARGB value of this color.
		/// </summary>
		public int ToArgb()
		{
			return argb;
		}
	}
}
