/*
 * Shows a live microscope feed in an ImageView, with left/right pan arrow buttons and a focus bar
 * drawn over it. Frames arrive through the video source's NewVideoFrame event, which may fire off
 * the UI thread. Each frame is posted to a Handler, turned into a bitmap there, and its pooled
 * byte buffer is returned once its reference count reaches zero. The pan buttons are only used in
 * sidewinder mode, and their visibility follows PhysicalPanX.CanExecute. A tap sends one AutoPanX
 * step, and holding a button sends repeated PhysicalPanX steps, with -1 for left and +1 for right.
 */
using Android.Content;
using Android.Graphics;
using Android.OS;
using Android.Util;
using Android.Widget;
using DRect = System.Drawing.Rectangle;

using IVideoSource = EVTARA.FIT.FiberChek.Application.IVideoSource;

namespace EVTARA.FIT.FiberChek.Mobile.FiberView
{
    public class LiveMicroscopeView : Android.Widget.FrameLayout
    {
        IVideoSource _videoSource;

        FiberChek.Application.ILiveMicroscopeControls _liveMicControls;

        ImageView _imageView;
        /// <summary>
        /// The bitmap currently on screen, kept so it can be disposed when the next frame replaces
        /// it.
        /// </summary>
        Bitmap _prevFrameBitmap;

        /// <summary>
        /// Created in Initialize, so it posts to the looper of the thread that builds the view;
        /// both frame and placeholder updates go through it.
        /// </summary>
        Handler _handler;

        /// <summary>
        /// Picks a 3:4 image frame instead of 4:3 and is the only mode in which the pan buttons can
        /// show.
        /// </summary>
        bool _isSidewinder;

        UI.ArrowButton _panLeftBtn;
        UI.ArrowButton _panRightBtn;

        FocusBar _focusBar;
        bool _isPhone;


        public LiveMicroscopeView(Context context)
            : base(context)
        {
            Initialize(null);
        }

        public LiveMicroscopeView(Context context, IAttributeSet attrs)
            : base(context, attrs)
        {
            Initialize(attrs);
        }

        public LiveMicroscopeView(Context context, IAttributeSet attrs, int defStyleAttr)
            : base(context, attrs, defStyleAttr)
        {
            Initialize(attrs);
        }

        private void Initialize(IAttributeSet attrs)
        {
            // Decides where OnLayout puts the focus bar: at the view's left edge on phones, inside
            // the image on larger screens.
            _isPhone = Context.Resources.GetBoolean(Resource.Bool.is_phone);

            _imageView = new ImageView(Context);
            _imageView.LayoutParameters = DroidUtils.MatchParentLayoutParams();
            AddView(_imageView);

            _panLeftBtn = new UI.ArrowButton(Context);
            // Click gives a single AutoPanX step on tap, while Repeated fires on hold and drives
            // PhysicalPanX.
            _panLeftBtn.IsRepeatEnabled = true;
            _panLeftBtn.RepeatDelay = 250;
            _panLeftBtn.RepeatInterval = 200;
            _panLeftBtn.Click += panLeftBtn_Tapped;
            _panLeftBtn.Repeated += panLeftBtn_Repeated;

            // Starts hidden; OnLayout and physicalPanX_CanExecuteChanged set the real visibility
            // later.
            _panLeftBtn.Visibility = Android.Views.ViewStates.Gone;
            AddView(_panLeftBtn);

            _panRightBtn = new UI.ArrowButton(Context) { Direction = UI.ArrowDirection.Right };
            _panRightBtn.IsRepeatEnabled = true;
            _panRightBtn.RepeatDelay = 250;
            _panRightBtn.RepeatInterval = 200;
            _panRightBtn.Click += panRightBtn_Tapped;
            _panRightBtn.Repeated += panRightBtn_Repeated;

            _panRightBtn.Visibility = Android.Views.ViewStates.Gone;
            AddView(_panRightBtn);

            _focusBar = new FocusBar(Context);
            AddView(_focusBar);

            _handler = new Handler();

            // The placeholder stays until the first valid frame is drawn.
            _imageView.SetImageResource(Resource.Drawable.no_microscope);
        }

        protected override void OnLayout(bool changed, int left, int top, int right, int bottom)
        {
            var width = right - left;
            var height = bottom - top;

            DRect imgFrame;
            if (!_isSidewinder)
            {
                // The pan buttons and focus bar are positioned from the returned rectangle, so
                // everything follows the image, not the whole view.
                imgFrame = Utils.FCMUtils.ComputeImageFrame(width, height, 4d / 3d);
                DroidUtils.SetFrame(_imageView, imgFrame);
            }
            else
            {
                imgFrame = Utils.FCMUtils.ComputeImageFrame(width, height, 3d / 4d);
                DroidUtils.SetFrame(_imageView, imgFrame);

                // The button is 30x40 dp and its right edge sits 5 dp left of the image (X - 35 +
                // 30). It is centred vertically in the view, and +0.5 rounds: height 600 px with
                // 40 dp = 80 px gives (600 - 80) / 2 + 0.5 = 260.5, truncated to 260.
                DroidUtils.SetFrame(_panLeftBtn, new DRect(imgFrame.X - DroidUtils.DpToPx(35),
                    (int)((height - DroidUtils.DpToPx(40)) / 2d + 0.5),
                    DroidUtils.DpToPx(30),
                    DroidUtils.DpToPx(40)));

                // Mirrors the left button: it starts 5 dp past the image's right edge.
                DroidUtils.SetFrame(_panRightBtn, new DRect(imgFrame.X + imgFrame.Width + DroidUtils.DpToPx(5),
                    (int)((height - DroidUtils.DpToPx(40)) / 2d + 0.5),
                    DroidUtils.DpToPx(30),
                    DroidUtils.DpToPx(40)));
            }

            // Recomputed on every layout, so toggling IsSidewinder (which requests layout) also
            // shows or hides the buttons.
            _panLeftBtn.Visibility = _panRightBtn.Visibility = GetPanBtnVisibility();

            var bar = new DRect();
            if (_isPhone)
            {
                bar.Width = DroidUtils.DpToPx(15);
                bar.Height = DroidUtils.DpToPx(100);
                bar.X = DroidUtils.DpToPx(10);
                bar.Y = imgFrame.Y + DroidUtils.DpToPx(10);
            }
            else
            {
                bar.Width = DroidUtils.DpToPx(20);
                bar.Height = DroidUtils.DpToPx(125);
                bar.X = imgFrame.X + DroidUtils.DpToPx(10);
                bar.Y = imgFrame.Y + DroidUtils.DpToPx(10);
            }

            DroidUtils.SetFrame(_focusBar, bar);
        }

        #region Properties
        public bool IsSidewinder
        {
            get
            {
                return _isSidewinder;
            }

            set
            {
                // Only triggers a relayout when the mode actually changes.
                if (_isSidewinder != value)
                {
                    _isSidewinder = value;
                    RequestLayout();
                }
            }
        }

        public FiberChek.Application.IVideoSource VideoSource
        {
            get
            {
                return _videoSource;
            }

            // Unhooks the old source before hooking the new one, so only one source feeds the
            // view; null just detaches.
            set
            {
                if (_videoSource != null)
                    _videoSource.NewVideoFrame -= videoSource_NewVideoFrame;

                _videoSource = value;

                if (_videoSource != null)
                    _videoSource.NewVideoFrame += videoSource_NewVideoFrame;
            }
        }

        void videoSource_NewVideoFrame(Microscopes.IVideoFrameData frame)
        {
            // The placeholder is queued but there is no return, so the sentinel still goes through
            // the validity check below.
            if (frame == Microscopes.SpecialFrames.NoMicroscope)
                ShowNoMicroscopeScreen();

            if (frame == null || frame.Width <= 0 || frame.Height <= 0 || frame.ImageBytes.Length == 0)
                return;

            // Holds a reference for the posted work; it is dropped after the bitmap is built, and
            // the buffer goes back to the pool when the count reaches zero.
            frame.ReferenceCount++;

            _handler.Post(() =>
                {
                    try
                    {
                        var bitmap = Graphix.GraphicsEngine.CreateBitmap(frame.Width,
                            frame.Height,
                            frame.ImageBytes,
                            frame.PixelFormat);

                        // Disposed before the new bitmap is set, so only one frame bitmap is kept
                        // alive.
                        if (_prevFrameBitmap != null)
                            _prevFrameBitmap.Dispose();

                        _imageView.SetImageBitmap(bitmap);
                        _prevFrameBitmap = bitmap;

                        frame.ReferenceCount--;

                        if (frame.ReferenceCount == 0)
                            Communication.ByteArrayPool.Release(frame.ImageBytes);
                    }
                    catch (System.Exception ex)
                    {
                        // Errors are reported to the app rather than thrown on the looper.
                        UIApp.Current.OnUnhandledException(ex, false, false);
                    }
                }
            );
        }
        private void ShowNoMicroscopeScreen()
        {
            _handler.Post(() =>
            {
                try
                {
                    // Any failure while showing the placeholder is silently ignored.
                    _imageView.SetImageResource(Resource.Drawable.no_microscope);
                }
                catch { }
            });
        }

        public FiberChek.Application.ILiveMicroscopeControls LiveMicroscopeControls
        {
            get
            {
                return _liveMicControls;
            }

            set
            {
                if (_liveMicControls != null)
                    _liveMicControls.PhysicalPanX.CanExecuteChanged -= physicalPanX_CanExecuteChanged;

                _liveMicControls = value;

                if (_liveMicControls != null)
                    _liveMicControls.PhysicalPanX.CanExecuteChanged += physicalPanX_CanExecuteChanged;

                // Refreshes the button visibility right away for the new controls; with null
                // controls in sidewinder mode this gives Invisible.
                physicalPanX_CanExecuteChanged(null, null);
            }
        }
        private void physicalPanX_CanExecuteChanged(object sender, System.EventArgs e)
        {
            // CanExecuteChanged can be raised on any thread, so the handler re-dispatches itself
            // to the UI thread before it touches the views.
            if (!UIApp.IsMainThread())
            {
                UIApp.BeginInvokeOnUIThread(() => { physicalPanX_CanExecuteChanged(null, null); });
                return;
            }

            _panLeftBtn.Visibility = _panRightBtn.Visibility = GetPanBtnVisibility();
        }
        /// <summary>
        /// Gone outside sidewinder mode, so the buttons take no space. Invisible in sidewinder mode
        /// when PhysicalPanX is unavailable, so they keep their slots. Visible only when
        /// PhysicalPanX can execute.
        /// </summary>
        private Android.Views.ViewStates GetPanBtnVisibility()
        {
            if (_isSidewinder)
            {
                if (_liveMicControls != null && _liveMicControls.PhysicalPanX.CanExecute)
                    return Android.Views.ViewStates.Visible;

                return Android.Views.ViewStates.Invisible;
            }
            else
            {
                return Android.Views.ViewStates.Gone;
            }
        }

        /// <summary>
        /// Passes straight through to the focus bar; the view keeps no copy.
        /// </summary>
        public FiberChek.Application.IFocusMetricsSource FocusMetricsSource
        {
            get { return _focusBar.Source; }
            set { _focusBar.Source = value; }
        }
        #endregion

        /// <summary>
        /// Each handler checks its command's CanExecute first, so taps or repeats while controls
        /// are null or unavailable do nothing.
        /// </summary>
        private void panLeftBtn_Tapped(object sender, System.EventArgs e)
        {
            if (_liveMicControls != null && _liveMicControls.AutoPanX.CanExecute)
                _liveMicControls.AutoPanX.Execute(-1);
        }

        private void panLeftBtn_Repeated(object sender, System.EventArgs e)
        {
            if (_liveMicControls != null && _liveMicControls.PhysicalPanX.CanExecute)
                _liveMicControls.PhysicalPanX.Execute(-1);
        }

        private void panRightBtn_Tapped(object sender, System.EventArgs e)
        {
            if (_liveMicControls != null && _liveMicControls.AutoPanX.CanExecute)
                _liveMicControls.AutoPanX.Execute(1);
        }

        private void panRightBtn_Repeated(object sender, System.EventArgs e)
        {
            if (_liveMicControls != null && _liveMicControls.PhysicalPanX.CanExecute)
                _liveMicControls.PhysicalPanX.Execute(1);
        }
    }
}
