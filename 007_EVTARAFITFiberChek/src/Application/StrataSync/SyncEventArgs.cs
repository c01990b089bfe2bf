/*
 * Carries sync progress and completion to handlers. Because it derives from CancelEventArgs, a
 * handler can set Cancel. Constructors cover a bare status, a final result, or per-file progress
 * with device, file name and counts.
 */
using System.ComponentModel;

namespace EVTARA.FIT.FiberChek.Application.StrataSync
{
	public class SyncEventArgs : CancelEventArgs
	{
		public SyncEventArgs(SyncStatus2 status)
		{
			Status = status;
		}

		/// <summary>
		/// A result always implies the Done status. Device, file name and counts stay at their
		/// defaults.
		/// </summary>
		public SyncEventArgs(SyncResult2 result)
		{
			Status = SyncStatus2.Done;
			Result = result;
		}

		/// <summary>
		/// Counts are passed through unchecked, so the current count is not checked against the
		/// total.
		/// </summary>
		public SyncEventArgs(SyncStatus2 status, IStrataSyncDevice currentDevice, string currentFileName, int totalUploadCount, int currentUploadCount)
		{
			Status = status;
			CurrentDevice = currentDevice;
			CurrentFileName = currentFileName;
			TotalUploadCount = totalUploadCount;
			CurrentUploadCount = currentUploadCount;
		}

		public SyncStatus2 Status { get; private set; }
		public SyncResult2 Result { get; private set; }
		public IStrataSyncDevice CurrentDevice { get; private set; }
		public string CurrentFileName { get; private set; }
		public int TotalUploadCount { get; private set; }
		public int CurrentUploadCount { get; private set; }
	}
}
