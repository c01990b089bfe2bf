/*
 * Names image file formats; BMP, JPG and PNG share values with Bmp, Jpeg and Png.
 */
namespace EVTARA.FIT.FiberChek.Graphix
{
	public enum ImageFormat
	{
			Bmp,
			Emf,
			Exif,
			Gif,
			Icon,
			Jpeg,
			MemoryBmp,
			Png,
			Tiff,
			Wmf,
			BMP = Bmp,
			JPG = Jpeg,
			PNG = Png
	}
}
