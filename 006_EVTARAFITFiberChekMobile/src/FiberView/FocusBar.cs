/*
 * Draws a green bar that fills the frame from the bottom up in proportion to a focus-quality
 * ratio. Setting Source moves the subscription to the new source. Each NewFocusMetrics event posts
 * Update to the handler made at construction. Update re-runs the layout so the bar's height
 * follows Fraction.
 */
using System;
using Android.Content;
using Android.Graphics;
using Android.OS;
using Android.Util;
using Android.Widget;
using EVTARA.FIT.FiberChek.Application;

namespace EVTARA.FIT.FiberChek.Mobile.FiberView
{
    /// <summary>
    /// A bar whose length shows the focus quality of its Source (the current focus quality over its maximum).
    /// </summary>
    public class FocusBar : FrameLayout
    {
        IFocusMetricsSource _source;
        Android.Views.View _bar;
        Handler _handler;

        public FocusBar(Context context)
            : base(context)
        {
            Initialize();
        }

        public FocusBar(Context context, IAttributeSet attrs)
            : base(context, attrs)
        {
            Initialize();
        }

        void Initialize()
        {
            _handler = new Handler();
            _bar = new Android.Views.View(Context);
            _bar.Background = new Android.Graphics.Drawables.ColorDrawable(Color.Argb(255, 0, 200, 0));
            AddView(_bar);
        }

        public IFocusMetricsSource Source
        {
            get { return _source; }
            set
            {
                if (_source != null)
                    _source.NewFocusMetrics -= source_NewFocusMetrics;
                _source = value;
                if (_source != null)
                    _source.NewFocusMetrics += source_NewFocusMetrics;
                Update();
            }
        }

        /// <summary>The part of the bar that is filled, from 0 to 1.</summary>
        public double Fraction
        {
            get
            {
                // The !(x > 0) test returns 0 for a NaN maximum as well as for zero or a negative
                // one, so the division below never gets such a divisor.
                if (_source == null || !(_source.CurrentFocusQualityMax > 0))
                    return 0;
                // Clamped to 0..1: quality 30 over a maximum of 40 gives 0.75, and 50 over 40
                // gives 1.
                return Math.Max(0, Math.Min(1, _source.CurrentFocusQuality / _source.CurrentFocusQualityMax));
            }
        }

        void source_NewFocusMetrics(object sender, FocusMetricsEventArgs e)
        {
            _handler.Post(Update);
        }

        void Update()
        {
            // Without a source the bar is made invisible rather than gone, so it keeps its space
            // in the layout.
            Visibility = _source == null ? Android.Views.ViewStates.Invisible : Android.Views.ViewStates.Visible;
            // Calls OnLayout directly with the current bounds, resizing the bar without waiting
            // for a layout pass.
            OnLayout(false, Left, Top, Right, Bottom);
        }

        protected override void OnLayout(bool changed, int left, int top, int right, int bottom)
        {
            int height = bottom - top;
            // Example: height 200 and Fraction 0.75 give 150 filled pixels, so the bar spans y 50
            // to 200, anchored at the bottom.
            int filled = (int)Math.Round(height * Fraction);
            _bar.Layout(0, height - filled, right - left, height);
        }
    }
}
