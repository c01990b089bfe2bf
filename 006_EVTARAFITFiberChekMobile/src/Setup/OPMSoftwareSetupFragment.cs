/*
 * Edits the OPM software settings: whether OPM readings are linked to fiber analysis, whether auto
 * logging is on, the logging interval and the base name of the log file. The checkboxes and
 * base-name field are bound two ways to the model or its Settings. The file-name preview is bound
 * once, when the view is created. The interval spinner is wired by hand: its position is used as
 * an index into Settings.AvailableAutoLogIntervals. The base-name field also has an input filter
 * that blocks characters in _invalidChars.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Android.Content;
using Android.OS;
using Android.Views;
using Android.Views.InputMethods;
using Android.Widget;
using Android.Text;
using Java.Lang;
using EVTARA.FIT.Applications;
using EVTARA.FIT.DotNetCommons;
using EVTARA.FIT.FiberChek.Application.OPM;
using EVTARA.FIT.FiberChek.Mobile.Utils;
using Android.App;

namespace EVTARA.FIT.FiberChek.Mobile.Setup
{
    public class OPMSoftwareSetupFragment : SetupFragment, IInputFilter
    {
        /// <summary>
        /// Spinner labels only, localized before display. The spinner position is used as an index
        /// into AvailableAutoLogIntervals, so this order must match that list entry for entry.
        /// </summary>
        private static readonly string[] _IntervalKeys = new[]
        {
            "00:00:05", "00:00:15", "00:00:30", "00:01:00", "00:05:00", "00:15:00", "00:30:00"
        };

        private readonly OPMSoftwareSetup _model;
        private readonly EVTARA.FIT.FiberChek.NEW.Settings.IOPM _settings;
        private readonly List<IDisposable> _bindings;
        private Spinner _loggingIntervalSpinner;
        private EditText _baseNameField;
        private static readonly ICharSequence EMPTY_STRING = new Java.Lang.String("");
        /// <summary>
        /// Characters refused in the log file base name.
        /// </summary>
        private const string _invalidChars = "\\/:*?|<>";

        public OPMSoftwareSetupFragment(OPMSoftwareSetup model)
            : base(model)
        {
            _model = model;
            _settings = _model.Settings;
            _bindings = new List<IDisposable>();
        }

        #region SetupFragment Overrides

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            View retView = inflater.Inflate(Resource.Layout.OPMSoftwareSetupFragment, container, false);
            _baseNameField = retView.FindViewById<EditText>(Resource.Id.fileNameField);
            _baseNameField.SetFilters(new[] { this });

            Spinner updateInterval = retView.FindViewById<Spinner>(Resource.Id.updateIntervalSpinner);
            ArrayAdapter<string> adapter = new ArrayAdapter<string>(
                Activity,
                Android.Resource.Layout.SimpleSpinnerItem,
                _IntervalKeys.Select(s => s.Localize()).ToArray()
                );
            adapter.SetDropDownViewResource(Android.Resource.Layout.SimpleSpinnerDropDownItem);
            updateInterval.Adapter = adapter;

            // IndexOf returns -1 when the current interval is not in the list; the spinner's
            // selection is then left unchanged.
            var selectedInterval = _model.Settings.AvailableAutoLogIntervals.IndexOf(_model.Settings.AutoLoggingInterval);
            if (selectedInterval >= 0)
            {
                updateInterval.SetSelection(selectedInterval);
            }
            updateInterval.ItemSelected += spinner_ItemSelected;
            _loggingIntervalSpinner = updateInterval;

            CheckBox linkOpmWithReportChk = retView.FindViewById<CheckBox>(Resource.Id.linkOPMWithReportChk);
            CheckBox enableAutoLoggingtChk = retView.FindViewById<CheckBox>(Resource.Id.enableAutoLoggingChk);

            // TwoWayImmediate is used for the two checkboxes and the base-name field, so changes
            // flow in both directions between each control and its model property.
            _bindings.Add(new CompoundButtonBinding(_model, "LinkOPMWithReport", linkOpmWithReportChk, PropertyBinderMode.TwoWayImmediate));
            _bindings.Add(new CompoundButtonBinding(_settings, "IsAutoLoggingEnabled", enableAutoLoggingtChk, PropertyBinderMode.TwoWayImmediate));
            // The base name is bound to the settings object, while the preview below is bound to
            // the model and only copied once.
            _bindings.Add(new TextViewBinding(_settings, "LogFileBaseName", _baseNameField, PropertyBinderMode.TwoWayImmediate, true));
            _bindings.Add(new TextViewBinding(_model, "LogFileNamePreview", retView.FindViewById<TextView>(Resource.Id.FileNameReview), PropertyBinderMode.OneTime, false));

            linkOpmWithReportChk.Text = "Link OPM readings with fiber analysis".Localize();
            enableAutoLoggingtChk.Text = "Enable Auto Logging".Localize();

            retView.FindViewById<TextView>(Resource.Id.updateIntervalLbl).Text = "Auto Logging Interval:".Localize();
            retView.FindViewById<TextView>(Resource.Id.fileNameLbl).Text = "File Base Name:".Localize();
            retView.FindViewById<TextView>(Resource.Id.FileNameReviewLbl).Text = "File Name Preview:".Localize();
            return retView;
        }

        void spinner_ItemSelected(object sender, AdapterView.ItemSelectedEventArgs e)
        {
            var selectedIndex = _loggingIntervalSpinner.SelectedItemPosition;
            // Checks the position against the interval list, so a position with no matching
            // interval, such as -1, changes nothing.
            if (0 <= selectedIndex && selectedIndex < _settings.AvailableAutoLogIntervals.Count)
            {
                _settings.AutoLoggingInterval =
                    _settings.AvailableAutoLogIntervals[selectedIndex];
            }
        }

        public override void OnPause()
        {
            base.OnPause();

            // Hides the soft keyboard on pause, but only if some view holds focus, since its
            // window token is needed.
            if (Activity.CurrentFocus != null)
            {
                InputMethodManager imm =
                (InputMethodManager)Android.App.Application.Context.GetSystemService(Context.InputMethodService);
                imm.HideSoftInputFromWindow(Activity.CurrentFocus.WindowToken,
                                            HideSoftInputFlags.None);
            }
        }

        public override void OnDestroyView()
        {
            base.OnDestroyView();

            // Disposes the bindings, removes the spinner handler and clears the filter, undoing
            // the wiring done in OnCreateView.
            foreach (var binding in _bindings)
            {
                binding.Dispose();
            }

            _loggingIntervalSpinner.ItemSelected -= spinner_ItemSelected;
            _baseNameField.SetFilters(new IInputFilter[] { });
        }
        #endregion

        #region IInputFilter Overrides
        ICharSequence IInputFilter.FilterFormatted(ICharSequence source, int start, int end, ISpanned dest, int dstart, int dend)
        {
            // Scans only the newly inserted range. If any character is in _invalidChars, the whole
            // insertion is dropped. For example, pasting "a/b" inserts nothing because of the "/".
            for (int i = start; i < end; i++)
            {
                char c = source.CharAt(i);
                if (_invalidChars.IndexOf(c) > -1)
                {
                    return EMPTY_STRING;
                }
            }

            // Null tells Android to accept the inserted text as typed.
            return null;
        }
        #endregion
    }
}
