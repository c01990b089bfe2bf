/*
 * Holds four integer upload and flash fields and formats them into one line of text.
 */
using System;

namespace EVTARA.FIT.SmartClassFiber
{
	public class UploadInfo
	{
		public int UploadStatus { get; set; }

		public int UploadSize { get; set; }

		public int UploadChecksum { get; set; }

		public int FlashStatus { get; set; }

		public override string ToString()
		{
			return String.Format("Status = {0} Size = {1}, Checksum = {2}, Flash Status = {3}", UploadStatus, UploadSize, UploadChecksum, FlashStatus);
		}
	}
}
