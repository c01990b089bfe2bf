/*
 * Shows the NTSC setup values, fiber kind and cladding diameter, with an Apply button that runs
 * the model's Apply command. The views are wired to the model through binding objects created in
 * OnCreateView. Those bindings are kept in _bindings and disposed in OnDestroyView, so the views
 * stop tracking the model once the view is torn down.
 */
using System;
using System.Collections.Generic;
using Android.OS;
using Android.Views;
using Android.Widget;
using EVTARA.FIT.Applications;
using EVTARA.FIT.DotNetCommons;
using EVTARA.FIT.DotNetCommons.Threading;
using EVTARA.FIT.FiberChek.Application.Inspection;
using EVTARA.FIT.FiberChek.Mobile.Utils;
using Math = System.Math;

namespace EVTARA.FIT.FiberChek.Mobile.Setup
{
    public class NTSCSetupFragment : SetupFragment
    {
        public NTSCSetupFragment(NTSCSetup model)
            : base(model)
        {
            _model = model;
            _bindings = new List<IDisposable>();
        }

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            View retView = inflater.Inflate(Resource.Layout.NTSCSetupFragment, container, false);
            // The thread marshaller is passed to both property bindings so that they write to the
            // views on the right thread.
            IThreadMarshaller threadMarshaller = ThreadMarshallerService.GetThreadMarshaller();

            Button applyBtn = retView.FindViewById<Button>(Resource.Id.ntscApplyBtn);

            // OneTime copies the model value into the view once, when the binding is created;
            // later model changes are not shown.
            _bindings.Add(new PropertyBinder(_model, "FiberKind", retView.FindViewById(Resource.Id.fiberKindTxt), "Text", PropertyBinderMode.OneTime, null, null, null, threadMarshaller));
            // The cladding diameter is turned into text through MiscUtils.TryToString before it is
            // put in the TextView.
            _bindings.Add(new PropertyBinder(_model, "CladdingDiameter", retView.FindViewById(Resource.Id.claddingDiameterTxt), "Text", PropertyBinderMode.OneTime, (o) => MiscUtils.TryToString(o), null, null, threadMarshaller));
            // Ties the model's Apply command to the button, so a click runs that command.
            _bindings.Add(new CommandBinding(_model, "Apply", applyBtn, true));

            retView.FindViewById<TextView>(Resource.Id.fiberKindLbl).Text = "Fiber Kind:".Localize();
            retView.FindViewById<TextView>(Resource.Id.claddingDiameterLbl).Text = "Cladding Diameter:".Localize();
            retView.FindViewById<TextView>(Resource.Id.applyLbl).Text = "Apply values from current Profile and Optical Setting.".Localize();
            applyBtn.Text = "Apply".Localize();

            return retView;
        }

        void applyBtn_Click(object sender, EventArgs e)
        {
            _model.Apply.Execute();
        }

        public override void OnDestroyView()
        {
            base.OnDestroyView();

            // Disposes every binding made in OnCreateView, detaching the views from the model.
            foreach (IDisposable binding in _bindings)
            {
                binding.Dispose();
            }
        }

        private NTSCSetup _model;
        private IList<IDisposable> _bindings;
    }
}
