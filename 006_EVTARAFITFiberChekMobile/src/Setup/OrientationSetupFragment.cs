/*
 * Lets the user lock the screen to its current orientation or defer to the system setting. Each
 * choice is written straight into UIApp.Current and applied to the hosting activity. The
 * constructor snapshots the starting settings. The two control handlers update UIApp, reapply
 * RequestedOrientation and call OnSettingChanged to refresh the label and the lock toggle.
 * OnChangesCommitted compares the current settings against the snapshot and reports any difference
 * to analytics.
 */
using Android.App;
using Android.Widget;
using EVTARA.FIT.DotNetCommons;
using EVTARA.FIT.FiberChek.NEW.Settings;

namespace EVTARA.FIT.FiberChek.Mobile.Setup
{
	public class OrientationSetupFragment : Fragment
	{
		private TextView _curOrientationTxtView;
		private ToggleButton _lockToggleBtn;
		private FrameLayout _lockToggleBtnFrame;
		private CheckBox _useSysSettingChkBx;

		private ScreenOrientation _curOrientation = ScreenOrientation.NotSet;

		/// <summary>
		/// These are the settings as they were when the fragment was built. RetainInstance keeps
		/// this snapshot across activity recreation, so OnChangesCommitted compares against the
		/// real starting point.
		/// </summary>
		private ScreenOrientation _initPreferredOrientation;
		private bool _initUseSysSetting;

		public OrientationSetupFragment()
		{
			_initPreferredOrientation = UIApp.Current.PreferredOrientation;
			_initUseSysSetting = UIApp.Current.UseSystemOrientation;
		}

		public override void OnCreate(Android.OS.Bundle savedInstanceState)
		{
			base.OnCreate(savedInstanceState);

			this.RetainInstance = true;
		}

		public override Android.Views.View OnCreateView(Android.Views.LayoutInflater inflater, Android.Views.ViewGroup container, Android.OS.Bundle savedInstanceState)
		{
			var view = inflater.Inflate(Resource.Layout.OrientationSetupFragment, container, false);

			_curOrientationTxtView = view.FindViewById<TextView>(Resource.Id.current_orientation_text);
			_lockToggleBtn = view.FindViewById<ToggleButton>(Resource.Id.lock_toggle_button);
			_lockToggleBtnFrame = view.FindViewById<FrameLayout>(Resource.Id.lock_toggle_button_frame);
			_useSysSettingChkBx = view.FindViewById<CheckBox>(Resource.Id.use_sys_setting_check_box);

			// This value is read once per view creation, and it is the orientation the label
			// shows.
			_curOrientation = UIApp.Current.ActualOrientation;

			_lockToggleBtn.TextOn = "Unlock Current Orientation".Localize();
			_lockToggleBtn.TextOff = "Lock Current Orientation".Localize();

			// Initial states are set before the handlers are attached, so setting them does not
			// write back to UIApp. A preferred orientation other than NotSet counts as locked.
			_lockToggleBtn.Checked = UIApp.Current.PreferredOrientation != ScreenOrientation.NotSet;
			_useSysSettingChkBx.Checked = UIApp.Current.UseSystemOrientation;
			OnSettingChanged();

			_lockToggleBtn.CheckedChange += lockToggleBtn_CheckedChange;
			_useSysSettingChkBx.CheckedChange += useSysSettingChkBx_CheckedChange;

			view.FindViewById<TextView>(Resource.Id.current_orientation_text_label).Text = "Current Orientation".Localize() + ":";
			_useSysSettingChkBx.Text = "Use System Settings".Localize();

			return view;
		}

		private void useSysSettingChkBx_CheckedChange(object sender, CompoundButton.CheckedChangeEventArgs e)
		{
			UIApp.Current.UseSystemOrientation = _useSysSettingChkBx.Checked;
			Activity.RequestedOrientation = UIApp.Current.GetEffectiveUIOrientation();

			OnSettingChanged();
		}

		private void lockToggleBtn_CheckedChange(object sender, CompoundButton.CheckedChangeEventArgs e)
		{
			// Locking pins the orientation the device reports at this moment, not the one held in
			// _curOrientation. Unlocking stores NotSet.
			UIApp.Current.PreferredOrientation = _lockToggleBtn.Checked ? UIApp.Current.ActualOrientation : ScreenOrientation.NotSet;
			Activity.RequestedOrientation = UIApp.Current.GetEffectiveUIOrientation();

			OnSettingChanged();
		}

		private void OnSettingChanged()
		{
			string orientationStr;
			switch(_curOrientation)
			{
				case ScreenOrientation.Portrait:
					orientationStr = "Portrait".Localize();
					break;
				case ScreenOrientation.Landscape:
					orientationStr = "Landscape".Localize();
					break;
				case ScreenOrientation.ReversePortrait:
					orientationStr = "Reverse Portrait".Localize();
					break;
				case ScreenOrientation.ReverseLandscape:
					orientationStr = "Reverse Landscape".Localize();
					break;
				default:
					// Other values, such as NotSet, are shown by their enum name without
					// localization.
					orientationStr = _curOrientation.ToString();
					break;
			}
			string lockedStr;
			if (_lockToggleBtn.Checked)
				lockedStr = "(Locked)".Localize();
			else if (_useSysSettingChkBx.Checked)
				lockedStr = "(System Determined)".Localize();
			else
				lockedStr = "(Auto-Rotate)".Localize();

			_curOrientationTxtView.Text = orientationStr + " " + lockedStr;

			// The system setting overrides the lock. Once the handlers are attached, unchecking
			// here fires lockToggleBtn_CheckedChange, which stores NotSet and reruns this method.
			// For example, checking the system box while locked first writes "(Locked)", and the
			// nested call then overwrites it with "(System Determined)". In the first call from
			// OnCreateView no handler is attached yet, so only the button changes.
			if (_useSysSettingChkBx.Checked) 
			{
				_lockToggleBtn.Checked = false;
			}
			_lockToggleBtn.Enabled = !_useSysSettingChkBx.Checked;
			// A disabled toggle is covered with black at alpha 102 of 255, about 40 percent, so it
			// looks greyed out.
			_lockToggleBtnFrame.Foreground = _lockToggleBtn.Enabled ? null : new Android.Graphics.Drawables.ColorDrawable(new Android.Graphics.Color(0, 0, 0, 102));
		}

		public void OnChangesCommitted()
		{
			// An event is reported only when a setting differs from the snapshot. Keys ending in 0
			// hold the starting values and keys ending in 1 hold the current ones.
			if(_initUseSysSetting != UIApp.Current.UseSystemOrientation || _initPreferredOrientation != UIApp.Current.PreferredOrientation)
			{
				try
				{
					var customVariables = new System.Collections.Generic.Dictionary<string, string>
					{
						{ "useSysSetting0", _initUseSysSetting.ToString() },
						{ "useSysSetting1", UIApp.Current.UseSystemOrientation.ToString() },
						{ "prefOrient0", _initPreferredOrientation.ToString() },
						{ "prefOrient1", UIApp.Current.PreferredOrientation.ToString() }
					};
					// Any exception from tracking is swallowed, so analytics cannot interrupt the
					// commit.
					Analytics.ActivityMonitor.Instance.TrackEvent("Software Setup", "Change Orientation Settings", customVariables, false);
				}
				catch
				{
				}
			}
		}
	}
}
