/*
 * Samples the Java runtime heap, every five seconds by default, and publishes used and maximum
 * memory in mebibytes. Updated is raised only when either value changes. Polling starts at
 * construction if the app is active, then follows the app's activation and deactivation events.
 * Start also takes one sample immediately.
 */
using System;
using System.Timers;

using Java.Lang;

using ElapsedEventArgs = System.Timers.ElapsedEventArgs;

namespace EVTARA.FIT.FiberChek.Mobile
{
	/// <summary>
	/// Monitors real-time performance of the app.
	/// </summary>
	public class PerformanceMonitor : IPerformanceMonitor
	{
		private System.Timers.Timer _pollTimer;

		public PerformanceMonitor()
		{
			_pollTimer = new System.Timers.Timer();
			_pollTimer.Interval = 5000;
			_pollTimer.Elapsed += pollTimer_Elapsed;
			UIApp.Current.AppActivated += uiApp_AppActivated;
			UIApp.Current.AppDeactivated += uiApp_AppDeactivated;
			if (UIApp.Current.IsActive)
				Start();
		}

		public void Start()
		{
			_pollTimer.Start();
			IsRunning = true;
			// Sample synchronously so the values and Updated are available without waiting a full
			// interval; sender and args are null here.
			pollTimer_Elapsed(null, null);
		}

		public void Stop()
		{
			_pollTimer.Stop();
			IsRunning = false;
		}

		public bool IsRunning
		{
			get; private set;
		}

		public int UpdateIntervalMS
		{
			get { return (int)_pollTimer.Interval; }
			set { _pollTimer.Interval = value; }
		}

		public event EventHandler Updated;

		public double UsedMemory
		{
			get; private set;
		}

		public double MaxMemory
		{
			get; private set;
		}

		/// <summary>
		/// System.Timers.Timer ticks run on a thread-pool thread, so Updated is raised off the UI
		/// thread.
		/// </summary>
		private void pollTimer_Elapsed(object sender, ElapsedEventArgs e)
		{
			var runtime = Runtime.GetRuntime();
			// Used heap is allocated minus free; 1048576 is 2^20, so 50331648 used bytes gives
			// 48.0.
			var used = (runtime.TotalMemory() - runtime.FreeMemory()) / 1048576.0;
			var max = runtime.MaxMemory() / 1048576.0;

			if (used != UsedMemory || max != MaxMemory)
			{
				UsedMemory = used;
				MaxMemory = max;
				if (Updated != null)
					Updated(this, EventArgs.Empty);
			}
		}

		private void uiApp_AppActivated(object sender, EventArgs e)
		{
			_pollTimer.Start();
		}

		private void uiApp_AppDeactivated(object sender, EventArgs e)
		{
			_pollTimer.Stop();
		}
	}
}
