/*
 * Carries a pass flag together with a Version value, with no logic.
 */
using System;

namespace EVTARA.FIT.SmartClassFiber
{
	public class TinyInfo
	{
		public bool Pass { get; set; }
		public Version Version { get; set; }
	}
}
