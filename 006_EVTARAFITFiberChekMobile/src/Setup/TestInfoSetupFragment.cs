/*
 * Edits job and test info on a JobInfoSetup model: cable and connector IDs, comments, the fiber ID
 * name, next index and step, and auto-increment. OnCreateView binds each field to a model path and
 * keeps the bindings so OnDestroyView can dispose them. On tablets it caps the width of the field
 * labels to a fraction of the screen width. OnPause hides the soft keyboard.
 */
using Android.App;
using Android.Content;
using Android.OS;
using Android.Runtime;
using Android.Views;
using Android.Widget;
using EVTARA.FIT.Applications;
using EVTARA.FIT.FiberChek.Application.Setup;
using EVTARA.FIT.FiberChek.Mobile.Utils;
using System;
using System.Collections.Generic;

using EVTARA.FIT.DotNetCommons;

namespace EVTARA.FIT.FiberChek.Mobile.Setup
{
    public class TestInfoSetupFragment : SetupFragment
    {
        private JobInfoSetup _model;

        /// <summary>
        /// Holds the bindings created in OnCreateView until OnDestroyView disposes them.
        /// </summary>
        private List<IDisposable> _bindings = new List<IDisposable>();

        public TestInfoSetupFragment(JobInfoSetup model)
            : base(model)
        {
            _model = model;
        }

        
        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {

            var view = inflater.Inflate(Resource.Layout.TestInfoSetup_layout, null);


            // Without a model no bindings are made, and the view shows only its localized labels.
            if (_model != null)
            {
                // OneWayToSource text bindings write what the user types into the model, and the
                // model does not refill the fields.
                _bindings.Add(new TextViewBinding(_model, "UserInfo.CableID", view.FindViewById<TextView>(Resource.Id.TestInfoSetup_cableIdEditText), PropertyBinderMode.OneWayToSource, true));
                _bindings.Add(new TextViewBinding(_model, "UserInfo.ConnectorID", view.FindViewById<TextView>(Resource.Id.TestInfoSetup_connectorIdEditText), PropertyBinderMode.OneWayToSource, true));
                _bindings.Add(new TextViewBinding(_model, "UserInfo.TestCommentsField.Value", view.FindViewById<TextView>(Resource.Id.TestInfoSetup_commentsEditText), PropertyBinderMode.OneWayToSource, true));
                _bindings.Add(new TextViewBinding(_model, "UserInfo.FiberID.Name", view.FindViewById<TextView>(Resource.Id.TestInfoSetup_postfixEditText), PropertyBinderMode.OneWayToSource, true));
                // Index and Increment are integers, so these fields use the int variant of the
                // text binding.
                _bindings.Add(new TextViewIntBinding(_model, "UserInfo.FiberID.Index", view.FindViewById<TextView>(Resource.Id.TestInfoSetup_nextEditText), PropertyBinderMode.OneWayToSource, true));
                _bindings.Add(new TextViewIntBinding(_model, "UserInfo.FiberID.Increment", view.FindViewById<TextView>(Resource.Id.TestInfoSetup_incrementEditText), PropertyBinderMode.OneWayToSource, true));
                // The checkbox state flows into the model's AutoIncrement.
                _bindings.Add(new CompoundButtonBinding(_model, "AutoIncrement", view.FindViewById<CheckBox>(Resource.Id.TestInfoSetup_autoIncrementCheckBox), PropertyBinderMode.OneWayToSource));
                // OneWay from the model: CanChangeAutoIncrement enables or disables the same
                // checkbox that AutoIncrement is bound to.
                _bindings.Add(new PropertyBinder(_model, "CanChangeAutoIncrement", view.FindViewById<CheckBox>(Resource.Id.TestInfoSetup_autoIncrementCheckBox), "Enabled", PropertyBinderMode.OneWay));
            }


            view.FindViewById<TextView>(Resource.Id.TestInfoSetup_cableIdTextViewHeader).Text = "Cable ID".Localize();
            view.FindViewById<TextView>(Resource.Id.TestInfoSetup_connectorIdTextViewHeader).Text = "Connector ID".Localize();
            view.FindViewById<TextView>(Resource.Id.TestInfoSetup_commentsTextViewHeader).Text = "Test Comments".Localize();
            view.FindViewById<TextView>(Resource.Id.TestInfoSetup_fiberIdTextViewHeader).Text = "Fiber ID".Localize();
            // TrimEnd removes every trailing colon from the localized text, for example "Next:"
            // becomes "Next", while the lookup key keeps its colon.
            view.FindViewById<TextView>(Resource.Id.TestInfoSetup_jobInfoTextView).Text = "Job Info/Name:".Localize().TrimEnd(':');
            view.FindViewById<TextView>(Resource.Id.TestInfoSetup_nextTextView).Text = "Next:".Localize().TrimEnd(':');
            view.FindViewById<TextView>(Resource.Id.TestInfoSetup_incrementTextView).Text = "Step:".Localize().TrimEnd(':');
            view.FindViewById<TextView>(Resource.Id.TestInfoSetup_autoIncrementTextView).Text = "Auto Increment:".Localize();

            if (Resources.GetBoolean(Resource.Boolean.isTablet))
            {
                // The width is the screen width minus 10dp on each side, divided by 3.5, and
                // adding 0.5 before the int cast rounds it. Example: 1280px at a density where
                // 10dp is 20px gives (1280 − 40) / 3.5 = 354.29, which becomes 354.79 and then
                // 354.
                var maxWidth = (int)(((Resources.DisplayMetrics.WidthPixels - 2 * DroidUtils.DpToPx(10)) / 3.5) + 0.5);
                view.FindViewById<TextView>(Resource.Id.TestInfoSetup_cableIdTextViewHeader).SetMaxWidth(maxWidth);
                view.FindViewById<TextView>(Resource.Id.TestInfoSetup_connectorIdTextViewHeader).SetMaxWidth(maxWidth);
                view.FindViewById<TextView>(Resource.Id.TestInfoSetup_commentsTextViewHeader).SetMaxWidth(maxWidth);
                view.FindViewById<TextView>(Resource.Id.TestInfoSetup_jobInfoTextView).SetMaxWidth(maxWidth);
                view.FindViewById<TextView>(Resource.Id.TestInfoSetup_nextTextView).SetMaxWidth(maxWidth);
                view.FindViewById<TextView>(Resource.Id.TestInfoSetup_incrementTextView).SetMaxWidth(maxWidth);
                view.FindViewById<TextView>(Resource.Id.TestInfoSetup_autoIncrementTextView).SetMaxWidth(maxWidth);
            }            

            
            return view;
        }

        public override void OnPause()
        {
            base.OnPause();

            // Hide keyboard
            if (Activity.CurrentFocus != null)
            {
                var imm = (Android.Views.InputMethods.InputMethodManager)Android.App.Application.Context.GetSystemService (Android.App.Application.InputMethodService);
                imm.HideSoftInputFromWindow (Activity.CurrentFocus.WindowToken, (Android.Views.InputMethods.HideSoftInputFlags)0);
            }
        }

        public override void OnDestroyView()
        {
            base.OnDestroyView();

            // Disposing the bindings stops model and view updates from reaching the widgets of the
            // destroyed view.
            foreach (var b in _bindings)
            {
                b.Dispose();
            }
        }
    }
}
