/*
 * Pairs a file handle string with its smart fiber file status.
 */
using System;

namespace EVTARA.FIT.SmartClassFiber
{
	public class StoreFileStatus
	{
		public String Handle { get; set; }
		public SmartFiberFileStatus Status { get; set; }
	}
}
