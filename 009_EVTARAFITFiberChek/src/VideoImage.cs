namespace EVTARA.FIT.SmartClassFiber
{
	using System;

	/// <summary>
	/// A frame received from a SmartClassFiber microscope: the pixel bytes and the values the device sends with them.
	/// </summary>
	public class VideoImage
	{
		/// <summary>
		/// Creates a frame with room for its pixel bytes, each row padded to a multiple of four pixels.
		/// </summary>
		/// <param name="width">The width of the frame in pixels.</param>
		/// <param name="height">The height of the frame in pixels.</param>
		/// <param name="bytesPerPixel">The number of bytes for each pixel.</param>
		public VideoImage(int width, int height, int bytesPerPixel)
		{
			Width = width;
			Height = height;
			BytesPerPixel = bytesPerPixel;
			int paddedWidth = (width % 4 == 0) ? width : (width + 4 - (width % 4));
			Image = new byte[paddedWidth * height * bytesPerPixel];
		}

		public int Width { get; private set; }

		public int Height { get; private set; }

		public int BytesPerPixel { get; private set; }

		/// <summary>
		/// Gets the pixel bytes.
		/// </summary>
		public byte[] Image { get; private set; }

		/// <summary>
		/// Gets or sets the number of pixels filled in so far; the frame is complete when it equals Width * Height.
		/// </summary>
		public int GoodPixels { get; set; }

		public byte SequenceID { get; set; }

		public uint FocusQuality { get; set; }

		public uint FocusHighWaterMark { get; set; }

		public uint NMPerPixel { get; set; }

		public uint FiberCenterX { get; set; }

		public uint FiberCenterY { get; set; }

		public int OriginalMessageLength { get; set; }

		public UInt32 StillImageRawFocus { get; set; }
	}
}
