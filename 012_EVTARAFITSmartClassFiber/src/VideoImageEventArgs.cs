/*
 * Event data carrying a video image and, when the second constructor is used, the byte array it
 * came from.
 */
namespace EVTARA.FIT.SmartClassFiber
{
	using System;

	public class VideoImageEventArgs : EventArgs
	{
		/// <summary>
		/// OriginalBytes stays null when this constructor is used.
		/// </summary>
		public VideoImageEventArgs(VideoImage image)
		{
			this.Image = image;
		}

		public VideoImageEventArgs(VideoImage image, byte[] originalBytes)
		{
			this.Image = image;
			this.OriginalBytes = originalBytes;
		}

		public VideoImage Image { get; private set; }

		public byte[] OriginalBytes { get; private set; }
	}
}
