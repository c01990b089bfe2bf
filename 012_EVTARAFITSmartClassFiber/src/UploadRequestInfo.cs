/*
 * Pairs a size with an offset, both set by the constructor.
 */
namespace EVTARA.FIT.SmartClassFiber
{
	public class UploadRequestInfo
	{
		public int Size { get; set; }
		public int Offset { get; set; }

		public UploadRequestInfo(int size, int offset)
		{
			Size = size;
			Offset = offset;
		}
	}
}
