/*
 * Inflates the microscope layout and wraps its buttons in three helper objects, one per bar. Each
 * helper finds its buttons by id and gives them localized captions through the static Button
 * helper. IsLive decides which top bar is visible: one of the live and inspected bars is shown,
 * and the other is Gone so it takes no room. Inside the live bar, IsCaptureWorkflow likewise shows
 * either Freeze or Test. The view binds nothing itself; its owner attaches commands and selections
 * to the exposed CommandButtons.
 */
using Android.Content;
using Android.Views;
using Android.Widget;
using EVTARA.FIT.DotNetCommons;

namespace EVTARA.FIT.FiberChek.Mobile.UI.Microscope
{
    /// <summary>
    /// The microscope tab's view: the fiber view between a top bar (the live bar while live, else the inspected bar)
    /// and the bottom bar (profile, tip, connector and the result table).
    /// </summary>
    public class MicroscopeView : LinearLayout
    {
        private bool _isLive = true;

        public MicroscopeView(Context context)
            : base(context)
        {
            Inflate(context, Resource.Layout.MicroscopeView, this);
            FiberView = FindViewById<FiberView.FiberView>(Resource.Id.Microscope_fiberView);
            // The bars are built after inflation because each looks its buttons up in the inflated
            // views. Both top bars must exist before IsLive is set, since the setter touches both
            // of them.
            TopBarLive = new LiveBar(this);
            TopBarInspected = new InspectedBar(this);
            BottomBar = new Bottom(this);
            // The property is set, not just the field, so that the bars' visibility is applied.
            // Until this runs, both bars keep whatever visibility the layout gives them.
            IsLive = true;
        }

        public FiberView.FiberView FiberView { get; private set; }

        public LiveBar TopBarLive { get; private set; }

        public InspectedBar TopBarInspected { get; private set; }

        public Bottom BottomBar { get; private set; }

        /// <summary>
        /// The flag is stored only in the fiber view; this view keeps no copy of it.
        /// </summary>
        public bool IsSidewinder
        {
            get { return FiberView.IsSidewinder; }
            set { FiberView.IsSidewinder = value; }
        }

        public bool IsLive
        {
            get { return _isLive; }
            set
            {
                _isLive = value;
                TopBarLive.View.Visibility = value ? ViewStates.Visible : ViewStates.Gone;
                TopBarInspected.View.Visibility = value ? ViewStates.Gone : ViewStates.Visible;
            }
        }

        /// <summary>
        /// The lookup runs under parent, so an id is searched only within that bar. FindViewById
        /// returns null for a missing id, and the Text assignment then throws.
        /// </summary>
        private static CommandButton Button(View parent, int id, string text)
        {
            var button = parent.FindViewById<CommandButton>(id);
            button.Text = text.Localize();
            return button;
        }

        /// <summary>The buttons over the live image: Test, or Freeze in the capture workflow.</summary>
        public class LiveBar
        {
            internal LiveBar(View parent)
            {
                View = parent.FindViewById(Resource.Id.Microscope_liveBar);
                MagBtn = Button(View, Resource.Id.Live_magBtn, "MAG");
                AutoCenterBtn = Button(View, Resource.Id.Live_autoCenterBtn, "CENTER");
                FocusBtn = Button(View, Resource.Id.Live_focusBtn, "FOCUS");
                TestBtn = Button(View, Resource.Id.Live_testBtn, "TEST");
                FreezeBtn = Button(View, Resource.Id.Live_freezeBtn, "FREEZE");
                SaveBtn = Button(View, Resource.Id.Live_saveBtn, "SAVE");
                // Starts outside the capture workflow, with Test visible and Freeze gone.
                IsCaptureWorkflow = false;
            }

            public View View { get; private set; }
            public CommandButton MagBtn { get; private set; }
            public CommandButton AutoCenterBtn { get; private set; }
            public CommandButton FocusBtn { get; private set; }
            public CommandButton TestBtn { get; private set; }
            public CommandButton FreezeBtn { get; private set; }
            public CommandButton SaveBtn { get; private set; }

            public bool IsCaptureWorkflow
            {
                // The mode has no field of its own and is read back from Freeze's visibility.
                // Changing FreezeBtn.Visibility directly therefore changes what this reports.
                get { return FreezeBtn.Visibility == ViewStates.Visible; }
                set
                {
                    FreezeBtn.Visibility = value ? ViewStates.Visible : ViewStates.Gone;
                    TestBtn.Visibility = value ? ViewStates.Gone : ViewStates.Visible;
                }
            }
        }

        /// <summary>The buttons over an inspected (or frozen) image.</summary>
        public class InspectedBar
        {
            internal InspectedBar(View parent)
            {
                // This bar and the live bar both have Save, Mag and Focus buttons, but they are
                // separate views with their own ids, so each button needs its own bindings.
                View = parent.FindViewById(Resource.Id.Microscope_inspectedBar);
                LiveBtn = Button(View, Resource.Id.Inspected_liveBtn, "LIVE");
                SaveBtn = Button(View, Resource.Id.Inspected_saveBtn, "SAVE");
                MagBtn = Button(View, Resource.Id.Inspected_magBtn, "MAG");
                OverlaysBtn = Button(View, Resource.Id.Inspected_overlaysBtn, "OVERLAYS");
                FocusBtn = Button(View, Resource.Id.Inspected_focusBtn, "FOCUS");
            }

            public View View { get; private set; }
            public CommandButton LiveBtn { get; private set; }
            public CommandButton SaveBtn { get; private set; }
            public CommandButton MagBtn { get; private set; }
            public CommandButton OverlaysBtn { get; private set; }
            public CommandButton FocusBtn { get; private set; }
        }

        /// <summary>The profile, tip and connector buttons and the result table.</summary>
        public class Bottom
        {
            internal Bottom(View parent)
            {
                // Bottom has no container view of its own, so its buttons are looked up in the
                // whole microscope view.
                ProfileBtn = Button(parent, Resource.Id.Bottom_profileBtn, "PROFILE");
                TipBtn = Button(parent, Resource.Id.Bottom_tipBtn, "TIP");
                ConnectorBtn = Button(parent, Resource.Id.Bottom_connectorBtn, "CONNECTOR");
                ResultTable = parent.FindViewById<InspectionResultTable>(Resource.Id.Bottom_resultTable);
            }

            public CommandButton ProfileBtn { get; private set; }
            public CommandButton TipBtn { get; private set; }
            public CommandButton ConnectorBtn { get; private set; }
            public InspectionResultTable ResultTable { get; private set; }
        }
    }
}
