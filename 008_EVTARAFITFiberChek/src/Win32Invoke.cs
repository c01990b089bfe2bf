/*
 * Declares static PreventSleep and KeepSystemAwake methods whose bodies take no action.
 */
namespace EVTARA.FIT.FiberChek {
	public class Win32Invoke {
		
		public static void PreventSleep () {
		}
		
		
		public static void KeepSystemAwake () {
		}
	}
}
