namespace EVTARA.FIT.FiberChek.Graphix
{
	/// <summary>
	/// Specifies the format of the pixel data of an image.
	/// </summary>
	public enum PixelFormat
	{
		Undefined,
		Format8bppIndexed,
		Format24bppRGB,
		Format32bppArgb
	}
}
