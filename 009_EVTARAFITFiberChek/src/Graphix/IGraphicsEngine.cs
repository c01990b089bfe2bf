using System.IO;

namespace EVTARA.FIT.FiberChek.Graphix
{
	/// <summary>
	/// Defines an interface 
	/// Provides methods for manipulating images.
	/// </summary>
	public interface IGraphicsEngine
	{
		/// <summary>
		/// Saves a FiberChek image to a stream in the specified format.
		/// </summary>
		/// <param name="image">A FiberChek image.</param>
		/// <param name="stream">The stream to save the image to.</param>
		/// <param name="format">The format to save the image as.</param>
		/// <returns>None</returns> 
		/// <remarks> 
		/// </remarks>
		void Save(Image image, Stream stream, ImageFormat format);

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
		void Save(Image image, Stream stream, ImageFormat format, int width, int height);

		/// <summary>
		/// Saves a FiberChek image to a file at the specified path location.
		/// </summary>
		/// <param name="image">A FiberChek image.</param>
		/// <param name="path">The path to save the file to.</param>
		/// <param name="format">The format to save the image as.</param>
		/// <returns>None</returns> 
		/// <remarks> 
		/// </remarks>
		void Save(Image image, string path, ImageFormat format);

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
		void Save(Image image, string path, ImageFormat format, int width, int height);

		/// <summary>
		/// Loads and returns a FiberChek image from the specified stream.
		/// </summary>
		/// <param name="stream">A stream containing the data for a FiberChek image.</param>
		/// <returns>A reference to a newly loaded FiberChek image.</returns>
		/// <remarks> 
		/// </remarks>
		Image FromStream(Stream stream);

		/// <summary>
		/// Loads and returns a FiberChek image from the specified file path.
		/// </summary>
		/// <param name="path">The path to the saved file for the image.</param>
		/// <returns>A reference to a newly loaded FiberChek image.</returns> 
		/// <remarks> 
		/// </remarks>
		Image FromFile(string path);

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
		Image Combine(Image img1, Image img2, float img2X, float img2Y, float img2Width, float img2Height);

		/// <summary>
		/// Converts a Color FiberChek Image to a grayscale Image.
		/// </summary>
		/// <param name="colorImage">the color image.</param>
		/// <returns>the grayscale version of the image.</returns> 
		/// <remarks> 
		/// </remarks>
		Image8BitGrayscale ToGrayscale( Image32BitColor colorImage );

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
		void Flatten(Image image, GraphicOverlay overlay, Stream stream, ImageFormat format, int width, int height);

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
		void Flatten(Image image, GraphicOverlay overlay, string path, ImageFormat format, int width, int height);
	}
}
