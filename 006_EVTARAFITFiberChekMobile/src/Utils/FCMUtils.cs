using System.Drawing;
using Android.Content;
using Android.Util;

namespace EVTARA.FIT.FiberChek.Mobile.Utils
{
	public static class FCMUtils
	{
		/// <summary>
		/// Compute image frame for boundaries fitting.
		/// </summary>
		/// <param name="boundsWidth">The bounds width.</param>
		/// <param name="boundsHeight">The bounds height.</param>
		/// <param name="aspectRatio">The aspect ratio.</param>
		/// <param name="frameX">The frame X.</param>
		/// <param name="frameY">The frame Y.</param>
		/// <param name="frameWidth">The frame width.</param>
		/// <param name="frameHeight">The frame height.</param>
		public static void ComputeImageFrame(double boundsWidth, double boundsHeight, double aspectRatio, 
			out double frameX, out double frameY, out double frameWidth, out double frameHeight)
		{
			frameX = frameY = frameWidth = frameHeight = 0.0;

			var width1 = boundsHeight * aspectRatio;
			var height2 = boundsWidth / aspectRatio;
			var flag =
				(boundsWidth > boundsHeight) ? !(height2 > boundsHeight) :
				width1 > boundsWidth;

			if (flag)
			{
				frameWidth = boundsWidth;
				frameHeight = boundsWidth / aspectRatio;
				frameX = 0.0;
				frameY = (boundsHeight - frameHeight) / 2.0;
			}
			else
			{
				frameHeight = boundsHeight;
				frameWidth = boundsHeight * aspectRatio;
				frameY = 0.0;
				frameX = (boundsWidth - frameWidth) / 2.0;
			}
		}

		/// <summary>
		/// Compute image frame for boundaries fitting.
		/// </summary>
		/// <param name="boundsWidth">The bounds width.</param>
		/// <param name="boundsHeight">The bounds height.</param>
		/// <param name="aspectRatio">The aspect ratio.</param>
		/// <param name="frameX">The frame X.</param>
		/// <param name="frameY">The frame Y.</param>
		/// <param name="frameWidth">The frame width.</param>
		/// <param name="frameHeight">The frame height.</param>
		public static void ComputeImageFrame(int boundsWidth, int boundsHeight, double aspectRatio,
			out int frameX, out int frameY, out int frameWidth, out int frameHeight)
		{
			double dFX, dFY, dFW, dFH;
			ComputeImageFrame(boundsWidth, boundsHeight, aspectRatio, out dFX, out dFY, out dFW, out dFH);
			frameX = (int) (dFX + 0.5);
			frameY = (int) (dFY + 0.5);
			frameWidth = (int) (dFW + 0.5);
			frameHeight = (int) (dFH + 0.5);
		}

		/// <summary>
		/// Compute image frame for boundaries fitting.
		/// </summary>
		/// <param name="boundsWidth">The bounds width.</param>
		/// <param name="boundsHeight">The bounds height.</param>
		/// <param name="aspectRatio">The aspect ratio.</param>
		public static Rectangle ComputeImageFrame(int boundsWidth, int boundsHeight, double aspectRatio)
		{
			int frameX, frameY, frameWidth, frameHeight;
			ComputeImageFrame(boundsWidth, boundsHeight, aspectRatio, out frameX, out frameY, out frameWidth, out frameHeight);
			return new Rectangle(frameX, frameY, frameWidth, frameHeight);
		}
	}
}
