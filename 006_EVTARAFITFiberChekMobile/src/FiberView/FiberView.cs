/*
 * Hosts either a live microscope view or an endface inspection view inside a frame, swapping
 * between them as the single child at index 0. Both child views are built once in Initialize,
 * which every constructor calls. They are then reused on each switch rather than recreated. The
 * video source, microscope controls, focus metrics and sidewinder flag all pass straight through
 * to the live view, so they keep their values while the inspection view is on screen. Nothing is
 * displayed until one of the Show methods is called.
 */
using Android.Content;
using Android.Runtime;
using Android.Views;
using Android.Widget;
using Android.Util;
using EVTARA.FIT.FiberChek.Application;
using EVTARA.FIT.FiberChek.Application.Inspection;


namespace EVTARA.FIT.FiberChek.Mobile.FiberView
{
    public class FiberView : FrameLayout
    {
        #region Fields

        /// <summary>
        /// Created in Initialize and kept for the view's lifetime; the passthrough properties read
        /// and write it even while it is not attached.
        /// </summary>
        private LiveMicroscopeView _liveMicView;
        private EndfaceDocumentView _inspectionView;
        /// <summary>
        /// Starts false, so the live view's own flag is pushed only once a different value is
        /// assigned.
        /// </summary>
        private bool _isSidewinder;

        #endregion

        #region Properties

        public bool IsSidewinder
        {
            get
            {
                return _isSidewinder;
            }

            set
            {
                // Assigning the value already held does nothing and does not touch the live view.
                if (_isSidewinder != value)
                {
                    _isSidewinder = value;
                    _liveMicView.IsSidewinder = value;
                }
            }
        }
        
        /// <summary>
        /// The source for the video feed
        /// </summary>
        public IVideoSource VideoSource
        {
            get
            {
                return _liveMicView.VideoSource;                
            }

            set
            {
                _liveMicView.VideoSource = value;
            }
        }

        /// <summary>
        /// Control interface to the Live Microscope
        /// </summary>
        public ILiveMicroscopeControls LiveMicroscopeControls
        {
            set
            {
                _liveMicView.LiveMicroscopeControls = value;
            }
            get
            {
                return _liveMicView.LiveMicroscopeControls;
                
            }
        }

        /// <summary>
        /// Source of updates for the live microscope focus score
        /// </summary>
        public IFocusMetricsSource LiveFocusMetricsSource
        {
            get
            {
                return _liveMicView.FocusMetricsSource;
            }

            set
            {
                _liveMicView.FocusMetricsSource = value;
            }
        }

        #endregion

        #region Constructors

        public FiberView(Context context) : base(context)
        {
            Initialize(null);
        }

        public FiberView(Context context, IAttributeSet attrs) : base(context, attrs)
        {
            Initialize(attrs);
        }

        public FiberView(Context context, IAttributeSet attrs, int defStyle) : base(context, attrs, defStyle)
        {
            Initialize(attrs);
        }

        /// <summary>
        /// The attribute set is accepted but not read. Both views get match-parent layout so that
        /// whichever one is attached fills the frame.
        /// </summary>
        void Initialize(IAttributeSet attrs)
        {
            _liveMicView = new LiveMicroscopeView(this.Context);
            _liveMicView.LayoutParameters = DroidUtils.MatchParentLayoutParams();
            _inspectionView = new EndfaceDocumentView(this.Context);
            _inspectionView.LayoutParameters = DroidUtils.MatchParentLayoutParams();
        }

        #endregion

        #region Public Methods

        public void ShowLiveMicroscopeView()
        {
            // The live view is already showing, so returning here avoids removing it and adding it
            // back.
            if(GetChildAt(0) == _liveMicView)
            {
                return;
            }
            // With exactly one child present, that child is the other view; it is detached before
            // this one goes in at index 0.
            if(ChildCount == 1)
            {
                RemoveViewAt(0);
            }
            AddView(_liveMicView, 0);
        }

        public void ShowInspectionView(IInspectionDocumentModel docModel)
        {
            // The document is assigned before the early return, so calling again while the
            // inspection view is visible still updates what it shows.
            _inspectionView.CurrentDocument = docModel;
            if (GetChildAt(0) == _inspectionView)
            {
                return;
            }
            if (ChildCount == 1)
            {
                RemoveViewAt(0);
            }
            AddView(_inspectionView, 0);
        }

        /// <summary>
        /// Performs the same swap as the inspection-document overload, but passes the view an
        /// endface document through a different property.
        /// </summary>
        public void ShowInspectionView(IEndfaceDocumentModel docModel)
        {
            _inspectionView.CurrentEndfaceDocument = docModel;
            if (GetChildAt(0) == _inspectionView)
            {
                return;
            }
            if (ChildCount == 1)
            {
                RemoveViewAt(0);
            }
            AddView(_inspectionView, 0);
        }

        #endregion
    }
}
