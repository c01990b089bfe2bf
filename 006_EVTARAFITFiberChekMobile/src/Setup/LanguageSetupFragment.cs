/*
 * Lets the user pick the app language from the localization manager's available cultures, or
 * follow the system culture, and commits a change only after an OK/Cancel confirmation.
 * OnCreateView fills a single-choice list with each culture's native name, records the starting
 * index and the index of the effective system culture, and syncs the checkbox, the list's enabled
 * state and an overlay. Moving the adapter's selected index away from the starting one opens the
 * confirmation; OK stores the checkbox and culture and finishes the activity, while Cancel
 * restores both. OnDestroy saves a checkbox-only change that leaves the selection where it was.
 */
using System;
using System.ComponentModel;
using System.Linq;
using Android.App;
using Android.Content;
using Android.OS;
using Android.Views;
using Android.Widget;
using EVTARA.FIT.Applications;
using EVTARA.FIT.DotNetCommons;
using EVTARA.FIT.FiberChek.Mobile.UI;

namespace EVTARA.FIT.FiberChek.Mobile.Setup
{
    public class LanguageSetupFragment : Fragment
    {
        public LanguageSetupFragment(ILocalizationManager localizationMgr)
        {
            // RetainInstance keeps this instance when the activity is re-created, for example on
            // rotation, so the injected manager and the recorded indexes survive; the only
            // constructor takes the manager.
            RetainInstance = true;
            _localizationMgr = localizationMgr;
        }

        private ILocalizationManager _localizationMgr;
        private FCMListViewAdapter<string> _adapter;
        private CheckBox _useSystemSettingsChkBx;
        private View _listViewOverlay;
        private int _initialIndex;
        private int _sysSettingIndex;

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            var view = inflater.Inflate(Resource.Layout.SetupLanguage, container, false);

            var listView = view.FindViewById<ListView>(Resource.Id.LanguageListView);
            // The names come from AvailableCultures in order, so list positions and
            // AvailableCultures indexes match, which the IndexOf calls below and the lookup on OK
            // rely on.
            var cultureNames = _localizationMgr.AvailableCultures.Select(c => LocalizationManager.GetNativeName(c.Name)).ToArray();
            _adapter = new FCMListViewAdapter<string>(Activity, global::Android.Resource.Layout.SimpleListItemSingleChoice, cultureNames);
            _adapter.ListView = listView;
            // The selection is set before PropertyChanged is subscribed, so setting the starting
            // value cannot open the confirmation dialog.
            _adapter.SelectedIndex = _localizationMgr.AvailableCultures.IndexOf(_localizationMgr.SelectedCulture);
            _adapter.PropertyChanged += adapter_PropertyChanged;

            _initialIndex = _adapter.SelectedIndex;

            // The list jumps to this index when the checkbox is ticked.
            _sysSettingIndex = _localizationMgr.AvailableCultures.IndexOf(_localizationMgr.EffectiveSystemCulture);

            _useSystemSettingsChkBx = view.FindViewById<CheckBox>(Resource.Id.UseSystemSettingsChkBx);
            _useSystemSettingsChkBx.Checked = _localizationMgr.UseSystemCulture;
            _useSystemSettingsChkBx.CheckedChange += useSystemSettingsChkBx_CheckedChange;
            // When following the system setting, the list is disabled and the overlay is shown
            // over it; otherwise the list is enabled and the overlay is hidden.
            _adapter.ListView.Enabled = !_useSystemSettingsChkBx.Checked;
            _listViewOverlay = view.FindViewById(Resource.Id.LanguageListViewOverlay);
            _listViewOverlay.Visibility = _adapter.ListView.Enabled ? ViewStates.Invisible : ViewStates.Visible;

            // Localize
            _useSystemSettingsChkBx.Text = "Use System Settings".Localize();

            return view;
        }

        private void adapter_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // A return to the starting index does not prompt. For example, starting at 2, tapping
            // 0 prompts; Cancel sets the index back to 2, which passes through here silently.
            if (e.PropertyName == nameof(_adapter.SelectedIndex) && _adapter.SelectedIndex != _initialIndex)
            {
                var msg = "Are you sure you want to change the language?".Localize();
                UIApp.Current.ShowMessageBoxAsync(msg, "Change Language".Localize(), (MessageBoxResponse.OK | MessageBoxResponse.Cancel), OnMsgBoxResponse);
            }
        }

        private void OnMsgBoxResponse(MessageBoxResponse r)
        {
            if (r == MessageBoxResponse.OK)
            {
                // Both the checkbox state and the list selection are applied, then the setup
                // activity is closed.
                _localizationMgr.UseSystemCulture = _useSystemSettingsChkBx.Checked;
                _localizationMgr.TrySetSelectedCulture(_localizationMgr.AvailableCultures[_adapter.SelectedIndex]);
                Activity.Finish();
            }
            else
            {
                _adapter.SelectedIndex = _initialIndex;
                // Setting Checked raises CheckedChange, which applies the list's enabled state and
                // the overlay again.
                _useSystemSettingsChkBx.Checked = _localizationMgr.UseSystemCulture;
            }
        }

        private void useSystemSettingsChkBx_CheckedChange(object sender, CompoundButton.CheckedChangeEventArgs e)
        {
            // Ticking forces the selection to the system culture, and if that differs from the
            // starting index, the adapter change opens the confirmation. Unticking only re-enables
            // the list and keeps the current selection.
            if (_useSystemSettingsChkBx.Checked)
            {
                _adapter.ListView.Enabled = false;
                _adapter.SelectedIndex = _sysSettingIndex;
                _listViewOverlay.Visibility = ViewStates.Visible;
            }
            else
            {
                _adapter.ListView.Enabled = true;
                _listViewOverlay.Visibility = ViewStates.Invisible;
            }
        }

        public override void OnDestroy()
        {
            base.OnDestroy();
            // This covers the case where ticking the box does not change the index, so no
            // confirmation was shown. For example, if French is both selected and the system
            // culture, ticking leaves index 2 in place, and the flag is saved here instead.
            if (_useSystemSettingsChkBx.Checked != _localizationMgr.UseSystemCulture
                && _initialIndex == _sysSettingIndex)
            {
                _localizationMgr.UseSystemCulture = _useSystemSettingsChkBx.Checked;
            }
        }
    }
}
