/*
 * Shows and edits the microscope settings held by a MicroscopeSetup model. When the view is built,
 * the capture-button radio buttons and the outside-zones check box are set from the model.
 * Handlers attached afterwards write the user's changes straight back to the model. OnDestroyView
 * detaches those handlers from the widgets kept in the fields.
 */
using Android.App;
using Android.OS;
using Android.Runtime;
using Android.Views;
using Android.Widget;
using EVTARA.FIT.FiberChek.Application.Setup;
using EVTARA.FIT.DotNetCommons;
using EVTARA.FIT.FiberChek.Microscopes;
using EVTARA.FIT.Applications;
using EVTARA.FIT.DotNetCommons.Threading;


namespace EVTARA.FIT.FiberChek.Mobile.Setup
{
    /// <summary>
    /// Both handlers write through _model, so the fragment expects a model whenever the widgets can
    /// fire.
    /// </summary>
    public class MicroscopeSetupFragment : SetupFragment
    {

        private RadioButton _testRadBtn, _freezeRadBtn;
        private CheckBox _outsideZonesChkBx;
        private MicroscopeSetup _model;

        public MicroscopeSetupFragment(MicroscopeSetup model)
            : base(model)
        {
            _model = model;
        }



        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            var view = inflater.Inflate(Resource.Layout.MicroscopeSetup_layout, null);

            _testRadBtn = view.FindViewById<RadioButton>(Resource.Id.MicroscopeSetup_testFreezeRadioButton);
            _freezeRadBtn = view.FindViewById<RadioButton>(Resource.Id.MicroscopeSetup_freezeRadioButton);
            _outsideZonesChkBx = view.FindViewById<CheckBox>(Resource.Id.MicroscopeSetup_outsideZonesCheckBox);

            if (_model != null)
            {
                // Only FreezeImageOnly selects the freeze button, and every other behavior value
                // selects the test button.
                if (_model.MicroscopeSettings.CaptureButtonBehavior == MicroscopeBase.ButtonBehavior.FreezeImageOnly)
                    _freezeRadBtn.Checked = true;
                else
                    _testRadBtn.Checked = true;

                _outsideZonesChkBx.Checked = _model.MicroscopeSettings.P5000i.FindDefectsOutsizeZones;
            }
            // Handlers are attached only after the initial Checked values are set, so filling in
            // the view does not fire them and write the same values back to the model.
            _testRadBtn.CheckedChange += testRadBtn_CheckedChange;
            _outsideZonesChkBx.CheckedChange += outsideZonesChkBx_CheckedChange;

            view.FindViewById<TextView>(Resource.Id.MicroscopeSetup_captureButtonBehaviorTextView).Text = "Capture Button Behavior".Localize();
            view.FindViewById<TextView>(Resource.Id.MicroscopeSetup_p5000iSettingsTextViewHeader).Text = "P5000i Settings".Localize();
            _testRadBtn.Text = "Freeze and test".Localize();
            _freezeRadBtn.Text = "Freeze image".Localize();
            _outsideZonesChkBx.Text = "FindDefectsOutsizeZones".Localize();
            return view;
        }

        private void outsideZonesChkBx_CheckedChange(object sender, CompoundButton.CheckedChangeEventArgs e)
        {
            _model.MicroscopeSettings.P5000i.FindDefectsOutsizeZones = _outsideZonesChkBx.Checked;
        }

        /// <summary>
        /// Only the test button is watched, and its state alone picks either behavior: checked
        /// gives FreezeAndTest and unchecked gives FreezeImageOnly. This also covers the freeze
        /// button whenever checking it clears the test button.
        /// </summary>
        private void testRadBtn_CheckedChange(object sender, CompoundButton.CheckedChangeEventArgs e)
        {
            _model.MicroscopeSettings.CaptureButtonBehavior = _testRadBtn.Checked ? MicroscopeBase.ButtonBehavior.FreezeAndTest : MicroscopeBase.ButtonBehavior.FreezeImageOnly;
        }

        /// <summary>
        /// The handlers are removed from the widgets of the view being destroyed, because
        /// OnCreateView attaches them again to the new widgets.
        /// </summary>
        public override void OnDestroyView()
        {
            base.OnDestroyView();

            _testRadBtn.CheckedChange -= testRadBtn_CheckedChange;
            _outsideZonesChkBx.CheckedChange -= outsideZonesChkBx_CheckedChange;
        }
    }
}
