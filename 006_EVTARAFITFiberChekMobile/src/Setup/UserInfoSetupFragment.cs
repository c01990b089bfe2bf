/*
 * Builds the user-information setup page. It inflates a layout, binds the company, address,
 * operator and operator ID text boxes to UserInfoSetup property paths, localizes the labels and
 * narrows them on tablets. The auto-fill button queues UpdateLocationField, which turns the
 * location service's last known fix into an address and puts it in the address box. Every UI
 * change is marshalled with UIApp.InvokeOnUIThread, and the no-fix and success outcomes are
 * reported to ActivityMonitor. The bindings live from OnCreateView until OnDestroyView disposes
 * them.
 */
using System;
using System.Diagnostics;
using System.Collections.Generic;
using Android.App;
using Android.Content;
using Android.OS;
using Android.Util;
using Android.Views;
using Android.Views.InputMethods;
using Android.Widget;
using EVTARA.FIT.Analytics;
using EVTARA.FIT.Applications.Setup;
using EVTARA.FIT.DotNetCommons;
using EVTARA.FIT.FiberChek.Mobile.Setup;
using EVTARA.FIT.FiberChek.Mobile.Utils;
using EVTARA.FIT.FiberChek.Application.Setup;
using EVTARA.FIT.FiberChek.Application;
using EVTARA.FIT.FiberChek.Application.LocationService;

using Location = EVTARA.FIT.FiberChek.Application.LocationService.Location;
using Log = Android.Util.Log;

namespace EVTARA.FIT.FiberChek.Mobile.Setup
{
    public class UserInfoSetupFragment : SetupFragment
    {
        public UserInfoSetupFragment(UserInfoSetup model, BusyOverlay busyOverlay, ILocationService locSvc)
            : base(model)
        {
            _model = model;
            _busyOverlay = busyOverlay;
            _locSvc = locSvc;
        }

        private UserInfoSetup _model;
        private BusyOverlay _busyOverlay;
        private ILocationService _locSvc;
        /// <summary>
        /// This list holds the TextViewBindings made in OnCreateView, so that OnDestroyView can
        /// release them.
        /// </summary>
        private List<IDisposable> _bindings = new List<IDisposable>();

        /// <summary>
        /// This refers to the AddressTxtBx view, which is also bound to UserInfo.Address and is the
        /// target of the auto-filled address.
        /// </summary>
        private TextView _addressField;
        private Button _autoFillBtn;

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            var view = inflater.Inflate(Resource.Layout.UserInfoSetup, null);
            // Binding happens only when a model was supplied. Auto-fill is wired either way,
            // because it does not touch _model.
            if (_model != null)
            {
                _bindings.Add(new TextViewBinding(_model, "UserInfo.Company", view.FindViewById<TextView>(Resource.Id.CompanyTxtBx)));
                _bindings.Add(new TextViewBinding(_model, "UserInfo.Address", view.FindViewById<TextView>(Resource.Id.AddressTxtBx)));
                _bindings.Add(new TextViewBinding(_model, "UserInfo.Operator", view.FindViewById<TextView>(Resource.Id.OperatorTxtBx)));
                _bindings.Add(new TextViewBinding(_model, "UserInfo.OperatorID", view.FindViewById<TextView>(Resource.Id.OperatorIDTxtBx)));
            }

            _addressField = view.FindViewById<TextView>(Resource.Id.AddressTxtBx);
            _autoFillBtn = view.FindViewById<Button>(Resource.Id.AutoFillBtn);
            _autoFillBtn.Click += autoFillBtn_Click;

            view.FindViewById<TextView>(Resource.Id.CompanyLabel).Text = "Report/Company Name".Localize();
            view.FindViewById<TextView>(Resource.Id.AddressLabel).Text = "Address".Localize();
            view.FindViewById<TextView>(Resource.Id.OperatorLabel).Text = "Operator".Localize();
            view.FindViewById<TextView>(Resource.Id.OperatorIDLabel).Text = "Operator ID".Localize();
            _autoFillBtn.Text = "Auto-fill Address".Localize();

            bool isTablet = Resources.GetBoolean(Resource.Boolean.IsTablet);
            if (isTablet)
            {
                // Usable width is the screen width minus twice DpToPx(10), split by 3.5 and
                // rounded by adding 0.5 before truncating. For example, 800 px with DpToPx(10) at
                // 15 gives (800 - 30) / 3.5 = 220.0, and 220.5 truncates to 220.
                int labelWidth = (int)((Resources.DisplayMetrics.WidthPixels - 2 * DroidUtils.DpToPx(10)) / 3.5 + 0.5);
                view.FindViewById<TextView>(Resource.Id.CompanyLabel).SetMaxWidth(labelWidth);
                view.FindViewById<TextView>(Resource.Id.AddressLabel).SetMaxWidth(labelWidth);
                view.FindViewById<TextView>(Resource.Id.OperatorLabel).SetMaxWidth(labelWidth);
                view.FindViewById<TextView>(Resource.Id.OperatorIDLabel).SetMaxWidth(labelWidth);
            }
            return view;
        }

        private void autoFillBtn_Click(object sender, EventArgs e)
        {
            // The handler returns immediately, and the blocking location and address lookup runs
            // in whatever UIApp.BeginInvokeOnBackgroundThread schedules.
            UIApp.BeginInvokeOnBackgroundThread(UpdateLocationField);
        }

        /// <summary>
        /// The overlay is shown before the lookup starts, and every exit below hides it. All view
        /// work goes through UIApp.InvokeOnUIThread because this code runs off the click handler.
        /// </summary>
        public void UpdateLocationField()
        {
            UIApp.InvokeOnUIThread(() => { _busyOverlay.Show(); });

            Location location = _locSvc.LastKnownLocation;
            // A missing last-known fix ends the lookup early with a toast and a NoLocation
            // analytics event.
            if (location == null)
            {
                UIApp.InvokeOnUIThread(() =>
                {
                    _busyOverlay.Hide();
                    Toast.MakeText(Activity, "Location unavailable", ToastLength.Short).Show();
                });
                var extraInfo1 = new Dictionary<string, string>()
                { { "type", "UserInfo.Address" }, { "status", "NoLocation" } };
                ActivityMonitor.Instance.TrackEvent("Software Setup", "Get Address", extraInfo1);
                return;
            }
            string address = _locSvc.GetAddress(location, 10000);
            // A null address means the reverse lookup produced nothing. The toast is skipped if
            // the fragment has lost its Activity, and no event is tracked here.
            if (address == null)
            {
                UIApp.InvokeOnUIThread(() =>
                {
                    _busyOverlay.Hide();
                    if (Activity != null)
                        Toast.MakeText(Activity, "Failed to get address for current location", ToastLength.Short).Show();
                });
                return;
            }

            // The result overwrites the address box, and a status OK event follows.
            UIApp.InvokeOnUIThread(() =>
            {
                _busyOverlay.Hide();
                _addressField.Text = address;
            });
            var extraInfo2 = new Dictionary<string, string>()
            { { "type", "UserInfo.Address" }, { "status", "OK" } };
            ActivityMonitor.Instance.TrackEvent("Software Setup", "Get Address", extraInfo2);
        }

        public override void OnPause()
        {
            base.OnPause();
            // Closes the soft keyboard on pause through the focused view's window token, and does
            // nothing when no view has focus.
            if (Activity.CurrentFocus != null)
            {
                var imm = (InputMethodManager)Android.App.Application.Context.GetSystemService("input_method");
                imm.HideSoftInputFromWindow(Activity.CurrentFocus.WindowToken, 0);
            }
        }

        public override void OnDestroyView()
        {
            base.OnDestroyView();
            // Each binding from OnCreateView is disposed here.
            foreach (var binding in _bindings)
                binding.Dispose();
        }
    }
}
