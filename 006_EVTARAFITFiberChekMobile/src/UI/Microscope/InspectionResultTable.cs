/*
 * Shows an inspection evaluation result as an overall pass/fail label and image above a scrolling
 * list of per-zone rows. The result can be set directly through InspectionResult, or it can come
 * from a document model: whenever the model's CurrentFiberImage changes, the current inspection's
 * combined evaluation is read on the UI thread and assigned to InspectionResult, which repopulates
 * the views. The row height is recomputed from the list height on each layout change so that four
 * or six rows fill the list, and it is carried across instance-state save and restore. When a
 * touch scroll or fling ends, the list snaps so that a whole row sits at the top.
 */
using Android.App;
using Android.Content;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.OS;
using Android.Runtime;
using Android.Support.Percent;
using Android.Util;
using Android.Views;
using Android.Widget;
using EVTARA.FIT.FiberChek.Evaluation;
using System;
using EVTARA.FIT.DotNetCommons;
using EVTARA.FIT.FiberChek.Mobile.UI.Microscope;
using Unity;
using EVTARA.FIT.FiberChek.Application.Inspection;
using EVTARA.FIT.FiberChek.Measurement;
using Java.Interop;


namespace EVTARA.FIT.FiberChek.Mobile.UI.Microscope
{
    public class InspectionResultTable : PercentRelativeLayout
    {
        /// <summary>
        /// Each row shows the zone name, and the name and defect-count views are disabled for a
        /// zone that does not pass, so the row layout can style failing zones differently.
        /// </summary>
        class ZonesListAdapter : FCMListViewAdapter<ZoneEvaluationResult>
        {
            /// <summary>
            /// Row height in pixels. It stays 50 until a layout change or restored state replaces
            /// it.
            /// </summary>
            private int _rowHeight = 50;

            public ZonesListAdapter(Context c)
                : base(c, Resource.Layout.InspectionResultTableItem, Resource.Id.name, null)
            {
                DisplayStringFunc = (z) => z.Name;
            }

            public override View GetView(int position, View convertView, ViewGroup parent)
            {
                View result = base.GetView(position, convertView, parent);
                // Copies the row's existing layout parameters and overrides only the height, so
                // recycled rows also take the current RowHeight.
                result.LayoutParameters = new AbsListView.LayoutParams(result.LayoutParameters) { Height = _rowHeight };

                ZoneEvaluationResult zone = GetItem(position);
                result.FindViewById(Resource.Id.name).Enabled = zone.PassesAll;
                result.FindViewById(Resource.Id.defectCount).Enabled = zone.PassesAll;

                return result;
            }

            public int RowHeight
            {
                get { return _rowHeight; }
                set { _rowHeight = value; }
            }
        }

        #region private fields

        private EvaluationResult _inspectionResult;

        private ZonesListAdapter _zonesAdapter;
        private ListView _zonesList;
        /// <summary>
        /// True from a TouchScroll or Fling state until the next Idle, so snapping happens only
        /// after a scroll has actually occurred.
        /// </summary>
        private bool _scrolling;
        private ImageView _overrallImage;
        private TextView _overallLabel;
        /// <summary>
        /// Fixed once in Initialize from the inflated layout; it selects four rows per screen
        /// instead of six and enables the zone-count rule in Populate.
        /// </summary>
        private bool _isHorizontalLayout;
        private IEndfaceDocumentModel _docModel;

        #endregion

        #region c'tor

        public InspectionResultTable(Context context)
            : base(context)
        {
            Initialize();
        }

        public InspectionResultTable(Context context, IAttributeSet attrs)
            : base(context, attrs)
        {
            Initialize();
        }

        #endregion

        #region private functions

        private void Initialize()
        {
            // Must run before every FindViewById below, because the child views exist only after
            // inflation.
            Inflate(Context, Resource.Layout.InspectionResultTable, this);

            _zonesAdapter = new ZonesListAdapter(Context);
            _zonesList = FindViewById<ListView>(Resource.Id.zones);
            _zonesList.Adapter = _zonesAdapter;
            _zonesList.Selector = new ColorDrawable(Color.Transparent);
            _zonesList.LayoutChange += listView_LayoutChange;
            _zonesList.ScrollStateChanged += listView_ScrollStateChanged;
            _overrallImage = FindViewById<ImageView>(Resource.Id.overallImage);
            _overallLabel = FindViewById<TextView>(Resource.Id.overallLabel);
            // The horizontal layout is recognised by whether the inflated layout contains an
            // hSeparator view.
            _isHorizontalLayout = FindViewById(Resource.Id.hSeparator) != null;

            // With no result yet, this hides the overall views and disables the list.
            Populate();
        }

        public IEndfaceDocumentModel DocumentModel
        {
            get
            {
                return _docModel;
            }
            set
            {
                // The old model is unsubscribed before the new one is subscribed, so no handler is
                // left attached twice. A null model is allowed and clears the table.
                if (_docModel != value)
                {
                    if (_docModel != null)
                        _docModel.PropertyChanged -= docModel_PropertyChanged;
                    _docModel = value;
                    if (_docModel != null)
                        _docModel.PropertyChanged += docModel_PropertyChanged;
                    UpdateEvaluationResult();
                }
            }
        }

        private void docModel_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            // Only changes to CurrentFiberImage trigger a refresh; other property changes are
            // ignored.
            if(e.PropertyName=="CurrentFiberImage")
                UpdateEvaluationResult();
        }

        private void UpdateEvaluationResult()
        {
            // The model can raise PropertyChanged on any thread, and this method touches views, so
            // it re-enters itself on the UI thread.
            if (!UIApp.IsMainThread())
            {
                UIApp.InvokeOnUIThread(() => this.UpdateEvaluationResult());
                return;
            }
            EvaluationResult res = null;
            if (_docModel != null)
            {
                // The result stays null, which clears the table, if the current image is not an
                // IFiberInspection or has no inspection.
                IFiberInspection inspection = _docModel.CurrentFiberImage as IFiberInspection;
                if (inspection != null && inspection.Inspection != null)
                    res = inspection.Inspection.CombinedEvaluation;                
            }                    
            this.InspectionResult = res;
        }
        

        public EvaluationResult InspectionResult
        {
            get
            {
                return _inspectionResult;
            }
            set
            {
                // This is a reference comparison. Assigning the same object again does not
                // repopulate, so changes made inside that object are not shown.
                if (_inspectionResult != value)
                {
                    _inspectionResult = value;
                    Populate();
                }
            }
        }

        void Populate()
        {
            if (_inspectionResult != null)
            {
                _zonesAdapter.DataSource = _inspectionResult.Zones;
                _overrallImage.Enabled = _overallLabel.Enabled = _inspectionResult.PassesAll;
                _overallLabel.Text = _inspectionResult.PassesAll ? "PASS".Localize() : "FAIL".Localize();
                _overrallImage.Visibility = _overallLabel.Visibility = ViewStates.Visible;

                // In the horizontal layout four rows fill the list, so the list is enabled only
                // when there are more than four zones.
                if (_isHorizontalLayout)
                    _zonesList.Enabled = _inspectionResult.Zones.Count > 4;
            }
            else
            {
                _zonesAdapter.DataSource = null;
                _overrallImage.Visibility = _overallLabel.Visibility = ViewStates.Invisible;
                _zonesList.Enabled = false;
            }
        }

        void listView_LayoutChange(object sender, LayoutChangeEventArgs e)
        {
            // Layout passes that leave the bounds unchanged are ignored, so the row height is
            // recomputed only when the size or position changes.
            if (e.Left == e.OldLeft && e.Right == e.OldRight && e.Top == e.OldTop && e.Bottom == e.OldBottom)
                return;

            double row_count = _isHorizontalLayout ? 4 : 6;
            // Example: a list 300 px high in the horizontal layout gives round(300 / 4) - 1 = 74,
            // and 4 × 74 = 296 fits within 300. In the vertical layout the same height gives
            // round(300 / 6) - 1 = 49.
            _zonesAdapter.RowHeight = (int)Math.Round((_zonesList.Height) / row_count) - 1;
        }

        void listView_ScrollStateChanged(object sender, AbsListView.ScrollStateChangedEventArgs e)
        {
            switch (e.ScrollState)
            {
                case ScrollState.Idle:
                    if (_scrolling)
                    {
                        // The first child is the topmost visible row, which may be partly scrolled
                        // off. Its Top is then zero or negative.
                        View firstVisible = ((ViewGroup)e.View).GetChildAt(0);
                        int distance_to_top = (int)Math.Abs(firstVisible.Top),
                            distance_to_bottom = (int)Math.Abs(firstVisible.Bottom);

                        // The list snaps to the nearer row edge. Example: Top -20 and Bottom 30
                        // give 20 < 30, so scrollBy is -20 and the partly hidden row is brought
                        // fully back into view. With Top -40 and Bottom 10, it scrolls forward 10
                        // to the next row.
                        int scrollBy = (distance_to_top < distance_to_bottom) ? -distance_to_top : distance_to_bottom;

                        if (scrollBy != 0)
                            UIApp.BeginInvokeOnUIThread(() => e.View.SmoothScrollBy(scrollBy, 400));
                    }

                    _scrolling = false;
                    break;
                case ScrollState.TouchScroll:
                case ScrollState.Fling:
                    _scrolling = true;
                    break;
            }
        }

        #endregion

        #region state save / restore

        /// <summary>
        /// Adds the adapter's row height to the base view state, so a restored view keeps its rows
        /// sized before the next layout change.
        /// </summary>
        class SavedState : View.BaseSavedState
        {
            /// <summary>
            /// Exposes the static CREATOR field that Android looks up to rebuild this type from a
            /// Parcel.
            /// </summary>
            [ExportField("CREATOR")]
            public static SavedStateCreator InititalizeCreator()
            {
                return new SavedStateCreator();
            }

            public int RowHeight { get; set; }

            public SavedState(IParcelable superState)
                : base(superState)
            {
            }

            private SavedState(Parcel p)
                : base(p)
            {
                // Reads must follow the write order in WriteToParcel: the base state first, then
                // the row height.
                RowHeight = p.ReadInt();
            }

            public override void WriteToParcel(Parcel dest, [GeneratedEnum] ParcelableWriteFlags flags)
            {
                base.WriteToParcel(dest, flags);
                dest.WriteInt(RowHeight);
            }

            public class SavedStateCreator : Java.Lang.Object, IParcelableCreator
            {
                public Java.Lang.Object CreateFromParcel(Parcel source)
                {
                    return new SavedState(source);
                }

                public Java.Lang.Object[] NewArray(int size)
                {
                    return new Java.Lang.Object[size];
                }
            }
        }

        protected override IParcelable OnSaveInstanceState()
        {
            return new SavedState(base.OnSaveInstanceState()) { RowHeight = _zonesAdapter.RowHeight };
        }

        protected override void OnRestoreInstanceState(IParcelable state)
        {
            SavedState savedState = state as SavedState;
            // A state object from a different source is passed to the base class unchanged.
            if (savedState == null)
                base.OnRestoreInstanceState(state);
            else
            {
                // The base class receives only its own wrapped state, not the SavedState wrapper.
                base.OnRestoreInstanceState(savedState.SuperState);
                _zonesAdapter.RowHeight = savedState.RowHeight;
            }
        }

        #endregion
    }
}
