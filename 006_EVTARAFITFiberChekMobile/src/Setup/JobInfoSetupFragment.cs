/*
 * Builds the job-information setup page. It inflates a layout, ties the customer, location, job ID
 * and comment text boxes to property paths on the shared UserInfoSetup model, localizes the labels
 * and, on tablets, caps the label widths. The auto-fill button hands UpdateLocationField off the
 * click handler. That method reads the location service's last known fix, turns it into an address
 * and writes it into the location box, posting each UI change through UIApp.InvokeOnUIThread.
 * Bindings made in OnCreateView are held in a list until OnDestroyView disposes them.
 */
using System;
using System.Diagnostics;
using System.Collections.Generic;
using Android.App;
using Android.OS;
using Android.Util;
using Android.Views;
using Android.Views.InputMethods;
using Android.Widget;
using Android.Graphics;
using Android.Content;
using EVTARA.FIT.FiberChek.Mobile.Setup;
using EVTARA.FIT.FiberChek.Mobile.Utils;
using EVTARA.FIT.FiberChek.Application.Setup;
using EVTARA.FIT.Analytics;
using EVTARA.FIT.Applications.Setup;
using EVTARA.FIT.DotNetCommons;
using EVTARA.FIT.FiberChek.Application;
using EVTARA.FIT.FiberChek.Application.LocationService;

using Location = EVTARA.FIT.FiberChek.Application.LocationService.Location;
using Log = Android.Util.Log;

namespace EVTARA.FIT.FiberChek.Mobile.Setup
{
    public class JobInfoSetupFragment : SetupFragment
    {
        public JobInfoSetupFragment(UserInfoSetup model, BusyOverlay busyOverlay, ILocationService locSvc)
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
        /// Every TextViewBinding made in OnCreateView is kept here so that OnDestroyView can
        /// dispose it when the view is torn down.
        /// </summary>
        private List<IDisposable> _bindings = new List<IDisposable>();

        /// <summary>
        /// This is the same TextView that is bound to UserInfo.Location, and UpdateLocationField
        /// writes the looked-up address into it.
        /// </summary>
        private TextView _locationField;
        private Button _jobLocationBtn;

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            var view = inflater.Inflate(Resource.Layout.JobInfoSetup, null);
            // With a null model no bindings are made, but the labels, the button and auto-fill are
            // still set up, since UpdateLocationField does not read _model.
            if (_model != null)
            {
                _bindings.Add(new TextViewBinding(_model, "UserInfo.Customer", view.FindViewById<TextView>(Resource.Id.JobInfoCustomerTxtBx)));
                _bindings.Add(new TextViewBinding(_model, "UserInfo.Location", view.FindViewById<TextView>(Resource.Id.JobInfoLocationTxtBx)));
                _bindings.Add(new TextViewBinding(_model, "UserInfo.JobID", view.FindViewById<TextView>(Resource.Id.JobInfoJobIDTxtBx)));
                _bindings.Add(new TextViewBinding(_model, "UserInfo.JobComments", view.FindViewById<TextView>(Resource.Id.JobCommentsTxtBx)));
            }
            _locationField = view.FindViewById<TextView>(Resource.Id.JobInfoLocationTxtBx);
            _jobLocationBtn = view.FindViewById<Button>(Resource.Id.JobLocationBtn);
            _jobLocationBtn.Click += jobLocationBtn_Click;

            view.FindViewById<TextView>(Resource.Id.JobInformationTxtView).Text = "Job Information".Localize();
            view.FindViewById<TextView>(Resource.Id.CustomerTxtView).Text = "Customer".Localize();
            view.FindViewById<TextView>(Resource.Id.LocationTxtView).Text = "Location".Localize();
            view.FindViewById<TextView>(Resource.Id.JobIDTxtView).Text = "Job ID".Localize();
            view.FindViewById<TextView>(Resource.Id.JobCommentsLabel).Text = "Job Comments".Localize();
            _jobLocationBtn.Text = "Auto-fill Location".Localize();

            bool isTablet = Resources.GetBoolean(Resource.Boolean.IsTablet);
            if (isTablet)
            {
                // The screen width, less twice DpToPx(10), is divided by 3.5, and adding 0.5
                // before the int cast rounds to the nearest pixel. For example, a width of 1280 px
                // with DpToPx(10) returning 20 gives (1280 - 40) / 3.5 = 354.29, plus 0.5 is
                // 354.79, which truncates to 354.
                int labelWidth = (int)((Resources.DisplayMetrics.WidthPixels - 2 * DroidUtils.DpToPx(10)) / 3.5 + 0.5);
                view.FindViewById<TextView>(Resource.Id.JobInformationTxtView).SetMaxWidth(labelWidth);
                view.FindViewById<TextView>(Resource.Id.CustomerTxtView).SetMaxWidth(labelWidth);
                view.FindViewById<TextView>(Resource.Id.LocationTxtView).SetMaxWidth(labelWidth);
                view.FindViewById<TextView>(Resource.Id.JobIDTxtView).SetMaxWidth(labelWidth);
                view.FindViewById<TextView>(Resource.Id.JobCommentsLabel).SetMaxWidth(labelWidth);
            }
            return view;
        }

        private void jobLocationBtn_Click(object sender, EventArgs e)
        {
            // The click returns at once, and the lookup, which waits on GetAddress, is queued
            // through UIApp.BeginInvokeOnBackgroundThread.
            UIApp.BeginInvokeOnBackgroundThread(UpdateLocationField);
        }

        /// <summary>
        /// Because this runs off the click handler, every touch of the overlay, toast or text box
        /// is posted through UIApp.InvokeOnUIThread. The overlay is shown first, and each of the
        /// three exits hides it again.
        /// </summary>
        public void UpdateLocationField()
        {
            UIApp.InvokeOnUIThread(() => { _busyOverlay.Show(); });

            Location location = _locSvc.LastKnownLocation;
            // With no fix available, the overlay is hidden, a toast is shown and a NoLocation
            // event is recorded before returning.
            if (location == null)
            {
                UIApp.InvokeOnUIThread(() =>
                {
                    _busyOverlay.Hide();
                    Toast.MakeText(Activity, "Location unavailable", ToastLength.Short).Show();
                });
                var extraInfo1 = new Dictionary<string, string>()
                { { "type", "UserInfo.Location" }, { "status", "NoLocation" } };
                ActivityMonitor.Instance.TrackEvent("Software Setup", "Get Address", extraInfo1);
                return;
            }
            // Reverse lookup of the fix, with 10000 passed as given. A null result means no
            // address came back.
            string address = _locSvc.GetAddress(location, 10000);
            // This path shows its toast only while the fragment still has an Activity, and it
            // records no analytics event.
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

            // On success the address replaces whatever was in the location box, and an OK event is
            // recorded afterwards.
            UIApp.InvokeOnUIThread(() =>
            {
                _busyOverlay.Hide();
                _locationField.Text = address;
            });
            var extraInfo2 = new Dictionary<string, string>()
            { { "type", "UserInfo.Location" }, { "status", "OK" } };
            ActivityMonitor.Instance.TrackEvent("Software Setup", "Get Address", extraInfo2);
        }

        public override void OnPause()
        {
            base.OnPause();
            // The soft keyboard is hidden when the page pauses, using the window token of
            // whichever view holds focus. With nothing focused there is no token to use, so the
            // step is skipped.
            if (Activity.CurrentFocus != null)
            {
                var imm = (InputMethodManager)Android.App.Application.Context.GetSystemService("input_method");
                imm.HideSoftInputFromWindow(Activity.CurrentFocus.WindowToken, 0);
            }
        }

        public override void OnDestroyView()
        {
            base.OnDestroyView();
            // Releases each binding created in OnCreateView.
            foreach (var binding in _bindings)
                binding.Dispose();
        }
    }
}
