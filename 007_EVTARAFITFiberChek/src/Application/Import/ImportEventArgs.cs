/*
 * Carries one import progress report. The status, item name and current and total counts are fixed
 * when it is built. FailedItems starts as an empty list that handlers can fill, and a handler can
 * set CancelAll to signal back to the raiser.
 */
using System;
using System.Collections.Generic;

namespace EVTARA.FIT.FiberChek.Application.Import
{
	public class ImportEventArgs : EventArgs
	{
		public ImportEventArgs(DataOperationStatus status, string itemName, int currentCount, int totalCount)
		{
			Status = status;
			ItemName = itemName;
			CurrentCount = currentCount;
			TotalCount = totalCount;
			FailedItems = new List<string>();
		}

		public DataOperationStatus Status { get; private set; }
		public string ItemName { get; private set; }
		public int CurrentCount { get; private set; }
		public int TotalCount { get; private set; }
		public IList<string> FailedItems { get; private set; }
		public bool CancelAll { get; set; }
	}
}
