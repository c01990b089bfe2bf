using System;

namespace EVTARA.FIT.FiberChek.Mobile
{
	public class StaticConfig
	{
		/// <summary>
		/// Set this to true to show just a test/scratchpad page instead of the normal
		/// FIT app UI.
		/// </summary>
		public const bool ShowTestPage = false;

		/// <summary>
		/// If ShowTestPage=true and TestPageType==null, you can specify a layout id
		/// here to inflate and show instead of the FIT app. Generally you should instead
		/// set TestPageType to an Activity subclass whose layout you can then manipulate
		/// via the visual designer.
		/// </summary>
		public const int TestLayoutId = 0;

		/// <summary>
		/// If ShowTestPage=true, if you set this to non-null, this page will be loaded and
		/// shown instead of the FIT app.
		/// </summary>
		public static readonly Type TestPageType = typeof(Scratchpad10);

		/// <summary>
		/// Causes App.UseMock=true irrespective of the startup arguments.
		/// </summary>
		public const bool UseMockObjects = false;

		/// <summary>
		/// Causes the application to start normally. If false, the startup arguments are
		/// checked to determine if the main application page should be loaded. Under-the-hood
		/// unit tests may not be run if this is false.
		/// </summary>
		public const bool StartApplication = true;
	}
}
