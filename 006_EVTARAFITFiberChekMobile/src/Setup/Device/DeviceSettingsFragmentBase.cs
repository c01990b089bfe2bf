/*
 * Builds a shared device-settings screen from one layout. It hides the date/time, auto-off and
 * screen-dim sections that the derived class reports as unsupported, sets localized labels, and
 * fills four spinners with the localized AutoOffTime values. Derived classes supply the three
 * Supports flags and override BindViewToModel to attach bindings, adding them to _bindings so that
 * OnDestroyView disposes them. OnCreateView works in a fixed order: find the controls, hide
 * sections, localize, then bind.
 */
using System;
using System.Collections.Generic;
using Android.App;
using Android.OS;
using Android.Runtime;
using Android.Views;
using Android.Widget;
using EVTARA.FIT.Applications;
using EVTARA.FIT.Applications.Setup;
using EVTARA.FIT.SmartClassFiber;
using EVTARA.FIT.DotNetCommons;
using System.Linq;
using EVTARA.FIT.FiberChek.Mobile.Utils;

namespace EVTARA.FIT.FiberChek.Mobile.Setup.Device
{
    /// <summary>
    /// Abstract base class: a subclass decides only which sections appear and how the controls bind
    /// to its model.
    /// </summary>
    public abstract class DeviceSettingsFragmentBase : SetupFragment
    {
        /// <summary>
        /// These controls are exposed to derived classes. They are assigned in OnCreateView and are
        /// null before it runs, so BindViewToModel is the first point where a subclass can rely on
        /// them.
        /// </summary>
        protected TextView _dateTimeTxtView;
        protected Button _syncDateTimeBtn;
        protected Spinner _autoOffOnBattSpinner;
        protected Spinner _autoOffOnPowerSpinner;
        protected Spinner _screenDimOnBattSpinner;
        protected Spinner _screenDimOnPowerSpinner;
                
        /// <summary>
        /// Holds the disposables registered by derived classes. The list is created in the
        /// constructor, so it exists before any view does.
        /// </summary>
        protected IList<IDisposable> _bindings;

        /// <summary>
        /// These flags are read only during OnCreateView. A false value hides the matching section
        /// with Gone, so it takes no layout space, but its controls are still looked up and stay
        /// non-null.
        /// </summary>
        protected abstract bool SupportsDateTime { get; }
        protected abstract bool SupportsScreensaver { get; }
        protected abstract bool SupportsAutoOff { get; }

        public DeviceSettingsFragmentBase(ISetupGroup model) : base(model)
        {
            _bindings = new List<IDisposable>();
        }

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            // attachToRoot is false because the fragment returns the view and the host attaches it
            // to the container.
            var view = inflater.Inflate(Resource.Layout.device_mgmt_settings_fragment, container, false);

            _dateTimeTxtView = view.FindViewById<TextView>(Resource.Id.dateTimeTxtView);
            _syncDateTimeBtn = view.FindViewById<Button>(Resource.Id.syncDateTimeBtn);
            // The text view and button were found above even if this section is hidden, so derived
            // code may use them without a null check.
            if (!SupportsDateTime)
            {
                view.FindViewById(Resource.Id.upperHeader).Visibility = ViewStates.Gone;
                view.FindViewById(Resource.Id.upperLayout).Visibility = ViewStates.Gone;
            }

            _autoOffOnBattSpinner = view.FindViewById<Spinner>(Resource.Id.autoOffOnBattSpinner);
            _autoOffOnPowerSpinner = view.FindViewById<Spinner>(Resource.Id.autoOffOnPowerSpinner);
            _screenDimOnBattSpinner = view.FindViewById<Spinner>(Resource.Id.screenDimOnBattSpinner);
            _screenDimOnPowerSpinner = view.FindViewById<Spinner>(Resource.Id.screenDimOnPowerSpinner);
            if (!SupportsAutoOff)
            {
                view.FindViewById(Resource.Id.autoOffHeader).Visibility = ViewStates.Gone;
                view.FindViewById(Resource.Id.autoOffHeaderDivider).Visibility = ViewStates.Gone;
                view.FindViewById(Resource.Id.autoOffLayout).Visibility = ViewStates.Gone;
            }
            if (!SupportsScreensaver)
            {
                view.FindViewById(Resource.Id.screenDimHeaderDivider).Visibility = ViewStates.Gone;
                view.FindViewById(Resource.Id.screenDimHeader).Visibility = ViewStates.Gone;
                view.FindViewById(Resource.Id.lowerLayout).Visibility = ViewStates.Gone;
            }

            // Localize sets the spinner adapters, so it must run after the spinner fields are
            // assigned.
            Localize(view);

            // Runs after Localize, so the spinners already hold their item lists when a derived
            // class binds to them.
            BindViewToModel(view);

            return view;
        }

        /// <summary>
        /// Sets every label's text and gives each spinner its own adapter over one shared array of
        /// localized choices.
        /// </summary>
        private void Localize (View view)
        {
            view.FindViewById<TextView>(Resource.Id.upperHeader).Text = "Date and Time".Localize();
            ((Button)view.FindViewById<Button>(Resource.Id.syncDateTimeBtn)).Text = "Synchronize".Localize();

            view.FindViewById<TextView>(Resource.Id.powerOptionsHeader).Text = "Power Options".Localize();

            view.FindViewById<TextView>(Resource.Id.autoOffHeaderTxtView).Text = "Auto Off".Localize();
            // The colon is appended after localization, so translations contain only the bare
            // words.
            view.FindViewById<TextView>(Resource.Id.autoOffOnBattLabelTxtView).Text = "On Battery".Localize() + ":";
            view.FindViewById<TextView>(Resource.Id.autoOffOnPowerLabelTxtView).Text = "Plugged In".Localize() + ":";

            view.FindViewById<TextView>(Resource.Id.screenDimHeaderTxtView).Text = "Screen Dim".Localize();
            view.FindViewById<TextView>(Resource.Id.screenDimOnBattLabelTxtView).Text = "On Battery".Localize() + ":";
            view.FindViewById<TextView>(Resource.Id.screenDimOnPowerLabelTxtView).Text = "Plugged In".Localize() + ":";

            // Enum values come back sorted by their underlying values, so spinner position i
            // stands for the i-th AutoOffTime in that order. Any derived mapping between positions
            // and values must use the same order.
            var autoOffList = ((AutoOffTime[]) typeof (AutoOffTime).GetEnumValues())
                .Select(e => e.Localize()).ToArray();

            // Each spinner gets a separate adapter, but all four adapters share the same string
            // array.
            var autoOffAdapter = new ArrayAdapter<string>(Activity, Android.Resource.Layout.SimpleSpinnerItem, autoOffList);
            autoOffAdapter.SetDropDownViewResource(Android.Resource.Layout.SimpleSpinnerDropDownItem);
            _autoOffOnBattSpinner.Adapter = autoOffAdapter;

            autoOffAdapter = new ArrayAdapter<string>(Activity, Android.Resource.Layout.SimpleSpinnerItem, autoOffList);
            autoOffAdapter.SetDropDownViewResource(Android.Resource.Layout.SimpleSpinnerDropDownItem);
            _autoOffOnPowerSpinner.Adapter = autoOffAdapter;

            autoOffAdapter = new ArrayAdapter<string>(Activity, Android.Resource.Layout.SimpleSpinnerItem, autoOffList);
            autoOffAdapter.SetDropDownViewResource(Android.Resource.Layout.SimpleSpinnerDropDownItem);
            // The screen-dim spinners offer the same AutoOffTime choices as the auto-off spinners.
            _screenDimOnBattSpinner.Adapter = autoOffAdapter;
            autoOffAdapter = new ArrayAdapter<string>(Activity, Android.Resource.Layout.SimpleSpinnerItem, autoOffList);
            autoOffAdapter.SetDropDownViewResource(Android.Resource.Layout.SimpleSpinnerDropDownItem);
            _screenDimOnPowerSpinner.Adapter = autoOffAdapter;
        }

        /// <summary>
        /// Disposes every binding registered by the derived class once the view is torn down.
        /// </summary>
        public override void OnDestroyView()
        {
            base.OnDestroyView();

            foreach (var binding in _bindings)
            {
                binding.Dispose();
            }
        }

        /// <summary>
        /// To be implemented by a derived class.
        /// </summary>
        /// <param name="view"></param>
        protected virtual void BindViewToModel (View view)
        {

        }
    }
}
