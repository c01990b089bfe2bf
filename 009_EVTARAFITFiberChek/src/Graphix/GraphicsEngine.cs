using System;
using System.IO;
using Android.Graphics;

namespace EVTARA.FIT.FiberChek.Graphix
{
	/// <summary>
	/// Provides methods for manipulating images.
	/// </summary>
	public class GraphicsEngine : IGraphicsEngine
	{
		public const bool MUTABLE = true;

		/// <summary>
		/// Shared instance; the private constructor below keeps it the only one.
		/// </summary>
		public static readonly IGraphicsEngine Current = new GraphicsEngine();

		private GraphicsEngine()
		{
			// Do nothing.
		}

		/// <summary>
		/// Saves a FiberChek image to a stream in the specified format.
		/// </summary>
		/// <param name="image">A FiberChek image.</param>
		/// <param name="stream">The stream to save the image to.</param>
		/// <param name="format">The format to save the image as.</param>
		/// <param name="width">The horizontal resolution for the saved image.</param>
		/// <param name="height">The vertical resolution for the saved image.</param>
		/// <returns>None</returns> 
		/// <remarks> 
		/// </remarks>
		public void Save(Graphix.Image image, Stream stream, ImageFormat format, int width, int height)
		{
			// Any format other than Jpeg is written as PNG. The quality of 100 matters only for
			// JPEG, since PNG output is lossless either way.
			Bitmap.CompressFormat compressFormat = format == ImageFormat.Jpeg ? Bitmap.CompressFormat.Jpeg : Bitmap.CompressFormat.Png;
			ToBitmap(image).Compress(compressFormat, 100, stream);
		}

		/// <summary>
		/// Saves a FiberChek image to a stream in the specified format.
		/// </summary>
		/// <param name="image">A FiberChek image.</param>
		/// <param name="stream">The stream to save the image to.</param>
		/// <param name="format">The format to save the image as.</param>
		/// <returns>None</returns> 
		/// <remarks> 
		/// </remarks>
		public void Save( Image image, Stream stream, ImageFormat format )
		{
			Save( image, stream, format, image.Width, image.Height );
		}

		/// <summary>
		/// Saves a FiberChek image to a file at the specified path location.
		/// </summary>
		/// <param name="image">A FiberChek image.</param>
		/// <param name="path">The path to save the file to.</param>
		/// <param name="format">The format to save the image as.</param>
		/// <returns>None</returns> 
		/// <remarks> 
		/// </remarks>
		public void Save(Graphix.Image image, string path, ImageFormat format)
		{
			using (FileStream stream = File.Create(path))
			{
				Save(image, stream, format, image.Width, image.Height);
			}
		}

		/// <summary>
		/// Saves a FiberChek image to a file at the specified path location.
		/// </summary>
		/// <param name="image">A FiberChek image.</param>
		/// <param name="path">The path to save the file to.</param>
		/// <param name="format">The format to save the image as.</param>
		/// <param name="width">The horizontal resolution for the saved image.</param>
		/// <param name="height">The vertical resolution for the saved image.</param>
		/// <returns>None</returns> 
		/// <remarks> 
		/// </remarks>
		public void Save(Graphix.Image image, string path, ImageFormat format, int width, int height)
		{
			using (FileStream stream = File.Create(path))
			{
				Save(image, stream, format, width, height);
			}
		}

		/// <summary>
		/// Loads and returns a FiberChek image from the specified stream.
		/// </summary>
		/// <param name="stream">A stream containing the data for a FiberChek image.</param>
		/// <returns>A reference to a newly loaded FiberChek image.</returns> 
		/// <remarks> 
		/// </remarks>
		[Obsolete("Warning: Method Not Tested", false)]
		public Graphix.Image FromStream(Stream stream)
		{
			// Disposing the decoded bitmap here does not affect the result, because FromBitmap
			// copies its pixels into a new array first.
			using (Bitmap bitmap = BitmapFactory.DecodeStream(stream))
			{
				return FromBitmap(bitmap);
			}
		}

		/// <summary>
		/// Creates a FiberChek image from a bitmap.
		/// </summary>
		/// <param name="bitmap">The bitmap to convert.</param>
		/// <returns>A grayscale image for alpha-only bitmaps, otherwise a color image.</returns>
		public static Graphix.Image FromBitmap(Bitmap bitmap)
		{
			Graphix.Image image = null;
			bitmap.GetBitmapInfo();
			Bitmap.Config config = bitmap.GetConfig();
			// Alpha8 keeps one byte per pixel and becomes a grayscale image. Argb8888 is read
			// directly. Any other configuration is first drawn into a temporary Argb8888 bitmap,
			// which is disposed once its bytes are copied.
			if (Bitmap.Config.Alpha8 == config)
			{
				image = FromAlpha8(bitmap);
			}
			else if (Bitmap.Config.Argb8888 == config)
			{
				image = FromArgb8888(bitmap);
			}
			else
			{
				using (Bitmap converted = ConvertToArgb8888(bitmap))
				{
					image = FromArgb8888(converted);
				}
			}

			return image;
		}

		private static Graphix.Image FromAlpha8(Bitmap bitmap)
		{
			byte[] data = GetBytes(bitmap);
			return new Image8BitGrayscale(bitmap.Width, bitmap.Height, data);
		}

		private static Graphix.Image FromArgb8888(Bitmap bitmap)
		{
			byte[] data = GetBytes(bitmap);
			// Android holds Argb8888 pixels in memory as R, G, B, A bytes, while Image32BitColor
			// data is A, R, G, B.
			data = RGBAToARGB(data);
			return new Image32BitColor(bitmap.Width, bitmap.Height, data);
		}

		private static byte[] GetBytes(Bitmap bitmap)
		{
			byte[] data = new byte[bitmap.ByteCount];
			Java.Nio.ByteBuffer buffer = Java.Nio.ByteBuffer.Allocate(bitmap.RowBytes * bitmap.Height);
			bitmap.CopyPixelsToBuffer(buffer);
			// CopyPixelsToBuffer leaves the position at the end. Without Rewind, Remaining would
			// be zero and nothing would be copied into data.
			buffer.Rewind();
			try
			{
				buffer.Get(data, 0, buffer.Remaining());
			}
			catch (Java.Nio.BufferUnderflowException)
			{
			}
			catch (OverflowException)
			{
			}

			return data;
		}

		/// <summary>
		/// Copies a bitmap into a new bitmap using the ARGB 8888 configuration.
		/// </summary>
		/// <param name="bitmap">The bitmap to convert.</param>
		/// <returns>The converted bitmap.</returns>
		[Obsolete("Warning: Method Not Tested", false)]
		public static Bitmap ConvertToArgb8888(Bitmap bitmap)
		{
			Bitmap converted = Bitmap.CreateBitmap(bitmap.Width, bitmap.Height, Bitmap.Config.Argb8888);
			using (Canvas canvas = new Canvas(converted))
			{
				canvas.DrawBitmap(bitmap, new Rect(0, 0, bitmap.Width, bitmap.Height), new Rect(0, 0, bitmap.Width, bitmap.Height), new Paint());
			}

			return converted;
		}
		
		/// <summary>
		/// Loads and returns a FiberChek image from the specified file path.
		/// </summary>
		/// <param name="path">The path to the saved file for the image.</param>
		/// <returns>A reference to a newly loaded FiberChek image.</returns> 
		/// <remarks> 
		/// </remarks>
		public Graphix.Image FromFile(string path)
		{
			using (Bitmap bitmap = BitmapFactory.DecodeFile(path))
			{
				return FromBitmap(bitmap);
			}
		}

		/// <summary>
		/// Loads a bitmap from the specified file path.
		/// </summary>
		/// <param name="path">The path to the image file.</param>
		/// <returns>The decoded bitmap.</returns>
		public static Bitmap BitmapFromFile(string path)
		{
			return BitmapFactory.DecodeFile(path);
		}

		/// <summary>
		/// Combines two images together.  Basically, places the first image as the background and drops the second image at the specified coordinates.
		/// </summary>
		/// <param name="img1">the first image.</param>
		/// <param name="img2">the second image.</param>
		/// <param name="img2X">X-Coordinate of the upper-left hand corner of the second image.</param>
		/// <param name="img2Y">Y-Coordinate of the upper-left hand corner of the second image.</param>
		/// <param name="img2Width">The width of the second image in pixels.</param>
		/// <param name="img2Height">the height of the second image in pixels.</param>
		/// <returns>the resulting combined image.</returns> 
		/// <remarks> 
		/// </remarks>
		public Graphix.Image Combine(Graphix.Image img1, Graphix.Image img2, float img2X, float img2Y, float img2Width, float img2Height)
		{
			// Both inputs are copied into mutable Argb8888 bitmaps, because a Canvas can only draw
			// into a mutable bitmap; the source images are left untouched.
			using (Bitmap image1Bitmap = ToBitmap(img1).Copy(Bitmap.Config.Argb8888, true))
			{
				using (Bitmap image2Bitmap = ToBitmap(img2).Copy(Bitmap.Config.Argb8888, true))
				{
					using (Canvas canvas = new Canvas(image1Bitmap))
					{
						// Each coordinate is truncated separately, then the second image is
						// stretched into the target rectangle. Example: 10.7, 20.2, 100.9, 50.5
						// gives Rect(10, 20, 110, 70).
						canvas.DrawBitmap(image2Bitmap, new Rect(0, 0, image2Bitmap.Width, image2Bitmap.Height), new Rect((int)img2X, (int)img2Y, (int)img2Width + (int)img2X, (int)img2Height + (int)img2Y), new Paint());
						return FromBitmap(image1Bitmap);
					}
				}
			}
		}

		/// <summary>
		/// Converts a Color FiberChek Image to a grayscale Image.
		/// </summary>
		/// <param name="colorImage">the color image.</param>
		/// <returns>the grayscale version of the image.</returns> 
		/// <remarks> 
		/// </remarks>
		[Obsolete("Warning: Method Not Tested", false)]
		public Image8BitGrayscale ToGrayscale(Image32BitColor colorImage)
		{
			byte[] data = new byte[ colorImage.Width * colorImage.Height ];
			for ( int index = 0; index < data.Length; index++ )
			{
				// Takes byte 2 of each 4-byte pixel, which is green in the A, R, G, B order of
				// Image32BitColor data. Example: pixel bytes 255, 10, 200, 30 give gray 200.
				var greenPixel = colorImage.Data[index * 4 + 2];
				data[ index ] = greenPixel;   
			}

			return new Image8BitGrayscale( colorImage.Width, colorImage.Height, data );
		}

		/// <summary>
		/// Saves an image and its overlay data to a grayscale image at the specified path location.
		/// </summary>
		/// <param name="image">An image.</param>
		/// <param name="overlay">An Image overlay data that was created based on the image.</param>
		/// <param name="stream">The stream to save the image to.</param>
		/// <param name="format">The format to save the image as.</param>
		/// <param name="width">The horizontal resolution for the saved image.</param>
		/// <param name="height">The vertical resolution for the saved image.</param>
		/// <returns>None</returns> 
		/// <remarks> 
		/// </remarks>
		public void Flatten(Graphix.Image image, GraphicOverlay overlay, Stream stream, ImageFormat format, int width, int height)
		{
			image = FromBitmap(Flatten(image, overlay, width, height));
			Save(image, stream, format, width, height);
		}

		/// <summary>
		/// Saves an image and its overlay data to a grayscale image in the specified path location.
		/// </summary>
		/// <param name="image">An image.</param>
		/// <param name="overlay">An Image overlay data that was created based on the image.</param>
		/// <param name="path">The path to save the image to.</param>
		/// <param name="format">The format to save the image as.</param>
		/// <param name="width">The horizontal resolution for the saved image.</param>
		/// <param name="height">The vertical resolution for the saved image.</param>
		/// <returns>None</returns> 
		/// <remarks> 
		/// </remarks>
		public void Flatten(Graphix.Image image, GraphicOverlay overlay, string path, ImageFormat format, int width, int height)
		{
			image = FromBitmap(Flatten(image, overlay, width, height));
			Save(image, path, format, width, height);
		}

		/// <summary>
		/// Renders an image and its overlay data to a bitmap.
		/// </summary>
		/// <param name="image">An image.</param>
		/// <param name="overlay">An Image overlay data that was created based on the image.</param>
		/// <param name="width">The horizontal resolution for the saved image.</param>
		/// <param name="height">The vertical resolution for the saved image.</param>
		/// <returns>The bitmap with the overlay drawn on it.</returns> 
		/// <remarks> 
		/// </remarks>
		public static Bitmap Flatten(Graphix.Image image, GraphicOverlay overlay, int width, int height)
		{
			// A stroke width of 0 draws hairlines one pixel wide regardless of the output size.
			Paint paint = new Paint();
			paint.SetStyle(Paint.Style.Stroke);
			paint.StrokeWidth = 0f;
			paint.AntiAlias = true;

			Bitmap bmp = ToBitmap(image);
			Canvas canvas;
			if (image.Width != width || image.Height != height)
			{
				// The original bitmap is recycled only when a scaled copy replaces it. ToBitmap
				// returns a new bitmap on each call, so the caller's image is not affected.
				Bitmap scaled = Bitmap.CreateScaledBitmap(bmp, width, height, false);
				bmp.Recycle();
				bmp = scaled;
			}

			// ToBitmap builds its bitmap from an int array, which Android makes immutable, and a
			// Canvas needs a mutable one; Copy with true provides it.
			bmp = bmp.Copy(bmp.GetConfig(), true);
			canvas = new Canvas(bmp);

			// A null overlay returns the image alone. Bitmaps, circles and lines are drawn in that
			// order, so lines end up on top.
			if (overlay != null)
			{
				// Draw any of the overlays aside from the circles and lines
				foreach (var overlayImage in overlay.Bitmaps)
				{
					Bitmap overlayBmp = ToBitmap(overlayImage);
					// Each overlay bitmap is stretched to the full output size, whatever its own
					// size.
					canvas.DrawBitmap(overlayBmp, new Rect(0, 0, overlayBmp.Width, overlayBmp.Height), new Rect(0, 0, width, height), null);
				}

				// Draw the overlay circles
				foreach (var circle in overlay.Circles)
				{
					paint.Color = new Android.Graphics.Color(circle.PenColor.ToArgb());
					// Circle values are fractions of the output size. Example: XCenter 0.5,
					// YCenter 0.25 and Radius 0.1 on 640 by 480 give center (320, 120) and radius
					// 64. The radius follows the width only.
					canvas.DrawCircle((float)circle.XCenter * width, (float)circle.YCenter * height, (float)circle.Radius * width, paint);
				}

				// Draw the overlay lines
				foreach (var line in overlay.Lines)
				{
					paint.Color = new Android.Graphics.Color(line.PenColor.ToArgb());
					canvas.DrawLine((float)line.X1 * width, (float)line.Y1 * height, (float)line.X2 * width, (float)line.Y2 * height, paint);
				}
			}

			return bmp;
		}

		/// <summary>
		/// Converts a FiberChek image to a bitmap.
		/// </summary>
		/// <param name="image">A FiberChek image.</param>
		/// <returns>The bitmap.</returns>
		public static Bitmap ToBitmap(Graphix.Image image)
		{
			if (image == null)
			{
				throw new ArgumentNullException("image");
			}

			if (image is Image8BitGrayscale)
			{
				return ToBitmap((Image8BitGrayscale)image);
			}

			if (image is Image32BitColor)
			{
				return ToBitmap((Image32BitColor)image);
			}

			throw new NotSupportedException("Conversion not implemented for image of type " + image.GetType().Name);
		}

		public static Bitmap ToBitmap(Image8BitGrayscale image)
		{
			int[] pixels = new int[image.Width * image.Height];
			for (int y = 0; y < image.Height; y++)
			{
				for (int x = 0; x < image.Width; x++)
				{
					// Pixels are stored row-major, so (x, y) sits at y * Width + x, matching a
					// stride of Width in CreateBitmap.
					pixels[y * image.Width + x] = image.GetPixel(x, y).ToArgb();
				}
			}

			return Bitmap.CreateBitmap(pixels, 0, image.Width, image.Width, image.Height, Bitmap.Config.Argb8888);
		}

		public static Bitmap ToBitmap(Image32BitColor image)
		{
			int[] pixels = new int[image.Width * image.Height];
			for (int y = 0; y < image.Height; y++)
			{
				for (int x = 0; x < image.Width; x++)
				{
					pixels[y * image.Width + x] = image.GetPixel(x, y).ToArgb();
				}
			}

			return Bitmap.CreateBitmap(pixels, 0, image.Width, image.Width, image.Height, Bitmap.Config.Argb8888);
		}

		/// <summary>
		/// Creates a bitmap from raw image data.
		/// </summary>
		/// <param name="width">The width of the image in pixels.</param>
		/// <param name="height">The height of the image in pixels.</param>
		/// <param name="image">The raw pixel data.</param>
		/// <param name="format">The format of the pixel data.</param>
		/// <returns>The bitmap, or null if the data could not be converted.</returns>
		public static Bitmap CreateBitmap(int width, int height, byte[] image, PixelFormat format)
		{
			int[] pixels = new int[width * height];
			try
			{
				if (PixelFormat.Format32bppArgb == format)
				{
					// Input is tightly packed A, R, G, B bytes. Example: a width of 640 gives a
					// stride of 2560, so pixel (2, 1) starts at byte 2568.
					int stride = width * 4;
					for (int y = 0; y < height; y++)
					{
						for (int x = 0; x < width; x++)
						{
							byte a = image[y * stride + x * 4];
							byte r = image[y * stride + x * 4 + 1];
							byte g = image[y * stride + x * 4 + 2];
							byte b = image[y * stride + x * 4 + 3];
							pixels[y * width + x] = a << 24 | r << 16 | g << 8 | b;
						}
					}
				}
				else
				{
					for (int y = 0; y < height; y++)
					{
						for (int x = 0; x < width; x++)
						{
							int gray = image[y * width + x] & 0xFF;
							// The gray byte is repeated into R, G and B with full alpha, so 0x40
							// becomes 0xFF404040. unchecked is needed because 0xFF000000 does not
							// fit in int.
							pixels[y * width + x] = unchecked((int)0xFF000000) | gray << 16 | gray << 8 | gray;
						}
					}
				}
			}
			catch (Exception)
			{
				// If the array is shorter than the size requires, the loops throw
				// IndexOutOfRangeException and null is returned instead.
				return null;
			}

			return Bitmap.CreateBitmap(pixels, 0, width, width, height, Bitmap.Config.Argb8888);
		}

		/// <summary>
		/// Reorders RGBA pixel data to ARGB.
		/// </summary>
		/// <param name="rgba">The RGBA pixel data.</param>
		/// <returns>The ARGB pixel data.</returns>
		public static byte[] RGBAToARGB(byte[] rgba)
		{
			// The length must be a whole number of 4-byte pixels. Example: bytes 10, 20, 30, 255
			// (R, G, B, A) become 255, 10, 20, 30.
			if (rgba.Length % 4 != 0)
			{
				throw new ArgumentException("array length is not a multiple of 4");
			}

			byte[] argb = new byte[rgba.Length];
			for (int index = 0; index < rgba.Length; index += 4)
			{
				argb[index] = rgba[index + 3];
				argb[index + 1] = rgba[index];
				argb[index + 2] = rgba[index + 1];
				argb[index + 3] = rgba[index + 2];
			}

			return argb;
		}
	}
}
