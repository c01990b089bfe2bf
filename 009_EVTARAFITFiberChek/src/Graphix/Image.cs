using System;
using System.Drawing;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Formatters;

namespace EVTARA.FIT.FiberChek.Graphix
{
	/// <summary>
	/// Provides a generic base class for creating image data classes.
	/// </summary>
	/// <remarks>
	/// This is an abstract class. You cannot instantiate it directly. 
	/// </remarks>
	[Serializable()]
	public abstract class Image : ISerializable
	{
        /// <summary>
        /// Get pixel's color
        /// </summary>
        /// <param name="x"></param>
        /// <param name="y"></param>
        /// <returns></returns>
        public abstract Color GetPixel(int x, int y);

        /// <summary>
        /// Set pixel's color
        /// </summary>
        /// <param name="x"></param>
        /// <param name="y"></param>
        /// <param name="c"></param>
        public abstract void SetPixel(int x, int y, Color c);

        /// <summary>
        /// Clone the image
        /// </summary>
        /// <returns></returns>
        public abstract Image Clone();

		/// <summary>
		/// Keep track of version to help facilitate proper de-serialization.
		/// </summary>
		private Version version = Image.CurVersion;
		public static readonly Version CurVersion = new Version( "1.0" );

		/// <summary>
		/// Creates, initializes and returns a new instance of the Image class. 
		/// </summary>
		/// <param name="width">The width of the image in pixels.</param>
		/// <param name="height">The height of the image in pixels.</param>
		/// <param name="data">The image data.</param>
		/// <param name="pixelFormat">Specifies the format of the pixel data in the image data array.</param>
		///
		/// <returns>None.</returns> 
		/// <remarks>
		/// This is a protected method; you cannot use it in your code.
		/// </remarks>
		protected Image( int width, int height, byte[] data, PixelFormat pixelFormat )
		{
			Width = width;
			Height = height;
			Data = data;
			PixelFormat = pixelFormat;
		}

		/// <summary>
		/// Gets the width of the image in pixels.
		/// </summary>
		public int Width { get; protected set; }

		/// <summary>
		/// Gets the height of the image in pixels.
		/// </summary>
		public int Height { get; protected set; }

		/// <summary>
		/// Gets the actual pixel data for the image.
		/// </summary>
		public byte[] Data { get; protected set; }

		/// <summary>
		/// Gets the format of the image's pixel data.
		/// </summary>
		public PixelFormat PixelFormat { get; protected set; }

		/// <summary>
		/// Constructor for creating an image from serialized data.
		/// </summary>
		/// <param name="info"></param>
		/// <param name="context"></param>
		/// <returns>None</returns> 
		protected Image( SerializationInfo info, StreamingContext context )
		{
			version = info.GetValue( "Version", typeof(Version) ) as Version;
			PixelFormat = (PixelFormat)info.GetInt32( "PixelFormat" );
			Width = info.GetInt32( "Width" );
			Height = info.GetInt32( "Height" );
			Data = (byte[])info.GetValue( "Data", typeof(byte[]) );
		}

		public virtual void GetObjectData( SerializationInfo info, StreamingContext context )
		{
			info.AddValue( "Version", CurVersion );
			info.AddValue( "PixelFormat", (int)PixelFormat );
			info.AddValue( "Width", Width );
			info.AddValue( "Height", Height );
			info.AddValue( "Data", Data );
		}
	}
}
