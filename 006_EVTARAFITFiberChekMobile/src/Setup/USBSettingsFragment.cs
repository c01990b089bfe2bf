/*
 * Shows the USB connection-type setting: the model is loaded in the constructor, and each view
 * binds the model's ConnectionMode one-way to a radio group offering AUTO, HIGH and FULL. The
 * helper and binding are created with the view and disposed with it.
 */
using Android.App;
using Android.Widget;
using Android.OS;
using Android.Views;
using EVTARA.FIT.Applications;
using EVTARA.FIT.Applications.Setup;
using EVTARA.FIT.DotNetCommons;
using EVTARA.FIT.DotNetCommons.Threading;
using EVTARA.FIT.FiberChek.Application.Inspection;
using EVTARA.FIT.FiberChek.Mobile.Utils;
using EVTARA.FIT.SmartClassFiber;

namespace EVTARA.FIT.FiberChek.Mobile.Setup
{
    public class USBSettingsFragment : SetupFragment
    {
        public USBSettingsFragment(USBSettings model) : base(model)
        {
            _model = model;
            _model.Load();
        }

        private USBSettings _model;
        private RadioGroupBindingHelper<USBConnectMode?> _helper;
        private PropertyBinder _binding;

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            var view = inflater.Inflate(Resource.Layout.SetupUSBSettings, container, false);
            var usbConnectOptions = new USBConnectMode?[] { USBConnectMode.AUTO, USBConnectMode.HIGH, USBConnectMode.FULL };
            _helper = new RadioGroupBindingHelper<USBConnectMode?>(view.FindViewById<RadioGroup>(Resource.Id.UsbConnectModeGroup), usbConnectOptions);
            // In OneWay mode the model's ConnectionMode drives the helper's SelectedItem; the
            // thread marshaller from ThreadMarshallerService is handed to the binder.
            _binding = new PropertyBinder(_model, nameof(_model.ConnectionMode), _helper, nameof(_helper.SelectedItem), PropertyBinderMode.OneWay, null, null, null, ThreadMarshallerService.GetThreadMarshaller());

            view.FindViewById<TextView>(Resource.Id.UsbConnectModeTextView).Text = "Connection Type".Localize();
            view.FindViewById<RadioButton>(Resource.Id.AutoButton).Text = "Auto".Localize();
            return view;
        }

        public override void OnDestroyView()
        {
            base.OnDestroyView();
            // Each OnCreateView builds a new helper and binding, so disposing them here keeps a
            // single pair per view.
            _helper.Dispose();
            _binding.Dispose();
        }
    }
}
