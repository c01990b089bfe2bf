/*
 * Overlay text showing an IPerformanceMonitor's used and maximum memory, each to one decimal
 * place. Assigning Model moves the Updated subscription to the new monitor and refreshes at once;
 * later updates are posted to the UI thread.
 */
using System;

using Android.Widget;

namespace EVTARA.FIT.FiberChek.Mobile
{
	/// <summary>
	/// An overlay UI element that shows the used memory and max memory.
	/// </summary>
	public class PerfMonBarUI : FrameLayout
	{
		private TextView _textView;
		private IPerformanceMonitor _model;

		public PerfMonBarUI(Android.Content.Context context) : base(context)
		{
			Inflate(Context, Resource.Layout.PerfMonBar, this);
			_textView = FindViewById<TextView>(Resource.Id.TextView);
		}

		public IPerformanceMonitor Model
		{
			get { return _model; }
			set
			{
				if (_model != value)
				{
					if (_model != null)
						_model.Updated -= model_Updated;
					_model = value;
					if (_model != null)
						_model.Updated += model_Updated;
					SyncWithModel();
				}
			}
		}

		private void model_Updated(object sender, EventArgs e)
		{
			// Updated can arrive off the UI thread (PerformanceMonitor raises it from its timer),
			// so the text view is only touched through the UI-thread dispatch.
			UIApp.BeginInvokeOnUIThread(SyncWithModel);
		}

		private void SyncWithModel()
		{
			// For 48.0 and 256.0 the text reads "48.0 / 256.0"; with no model the text is cleared.
			if (_model != null)
				_textView.Text = String.Format("{0:f1} / {1:f1}", _model.UsedMemory, _model.MaxMemory);
			else
				_textView.Text = "";
		}
	}
}
