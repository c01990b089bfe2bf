/*
 * Draws a filled triangular arrow in a normalized 12 by 16 shape view and recolors it as the
 * enabled and pressed states change. Press handling also acts as an auto-repeat timer. Each
 * Pressed set bumps a counter, and a delayed callback bound to that count keeps posting itself
 * again while the same press lasts. Derived classes call Initialize themselves, so their
 * overridden InitColors and OnDirectionChanged can rely on their own state.
 */
using System;
using Android.Content;
using Android.Graphics;
using Android.OS;
using Android.Util;
using Android.Widget;

namespace EVTARA.FIT.FiberChek.Mobile.UI
{
    /// <summary>
    /// A button drawn as an arrow pointing in its Direction, coloured by its state (normal, pressed, disabled).
    /// With IsRepeatEnabled, holding it pressed raises Repeated after RepeatDelay ms, then every RepeatInterval ms.
    /// </summary>
    public class ArrowButton : FrameLayout
    {
        ShapeView _arrowView;
        Polygon _arrow;
        ArrowDirection _direction;
        Handler _handler;
        /// <summary>
        /// A pending repeat callback compares the count it captured with this one to know whether
        /// its press is still current.
        /// </summary>
        int _pressCount;

        // A derived button calls Initialize from its own constructor, once its fields are set.
        public ArrowButton(Context context)
            : base(context)
        {
            // Checking the exact type keeps base construction from running the virtual setup on a
            // subclass whose fields are not set yet.
            if (GetType() == typeof(ArrowButton))
                Initialize(null);
        }

        public ArrowButton(Context context, IAttributeSet attrs)
            : base(context, attrs)
        {
            if (GetType() == typeof(ArrowButton))
                Initialize(attrs);
        }

        public ArrowButton(Context context, IAttributeSet attrs, int defStyle)
            : base(context, attrs, defStyle)
        {
            if (GetType() == typeof(ArrowButton))
                Initialize(attrs);
        }

        protected virtual void Initialize(IAttributeSet attrs)
        {
            _handler = new Handler();
            // The normalized 12 by 16 coordinates let the arrow points below scale to whatever
            // size the view is laid out at.
            _arrowView = new ShapeView(Context) { NormalizeCoordinates = true, NormalizingWidth = 12, NormalizingHeight = 16 };
            _arrow = new Polygon { Fill = true };
            _arrowView.Shapes.Add(_arrow);
            AddView(_arrowView, 0);
            InitColors();
            // Sets the points for the starting direction, Left, the enum's first value. Without
            // this call the polygon would have no points.
            OnDirectionChanged();
            UpdateColor();
        }

        public event EventHandler Repeated;

        public ArrowDirection Direction
        {
            get { return _direction; }
            set
            {
                if (_direction != value)
                {
                    _direction = value;
                    OnDirectionChanged();
                }
            }
        }

        public Color NormalColor { get; set; }

        public Color PressedColor { get; set; }

        public Color DisabledColor { get; set; }

        public bool IsRepeatEnabled { get; set; }

        public int RepeatDelay { get; set; }

        public int RepeatInterval { get; set; }

        public override bool Enabled
        {
            get { return base.Enabled; }
            set
            {
                base.Enabled = value;
                UpdateColor();
            }
        }

        public override bool Pressed
        {
            get { return base.Pressed; }
            set
            {
                base.Pressed = value;
                UpdateColor();
                // Every set, press or release, starts a new generation. A release after a press
                // raises the count, so that press's pending callback sees a mismatch and stops.
                int press = ++_pressCount;
                if (value && IsRepeatEnabled)
                    _handler.PostDelayed(() => Repeat(press), RepeatDelay);
            }
        }

        void Repeat(int press)
        {
            // Stops the chain when a newer press or release has happened, the button is no longer
            // pressed, or it was disabled in the meantime.
            if (press != _pressCount || !Pressed || !Enabled)
                return;
            if (Repeated != null)
                Repeated(this, EventArgs.Empty);
            // After the first RepeatDelay the chain posts itself every RepeatInterval. With a
            // delay of 500 and an interval of 100, events come at 500, 600 and 700 ms while the
            // button is held.
            _handler.PostDelayed(() => Repeat(press), RepeatInterval);
        }

        protected virtual void InitColors()
        {
            NormalColor = Color.Black;
            PressedColor = Color.Argb(255, 128, 128, 128);
            DisabledColor = Color.Argb(255, 192, 192, 192);
        }

        protected virtual void OnDirectionChanged()
        {
            // The points are x,y pairs in the 12 by 16 space. Left has its tip at (0,8) and its
            // base on the right edge; Right mirrors it with its tip at (12,8).
            if (_direction == ArrowDirection.Left)
                _arrow.SetPoints(new float[] { 12, 0, 0, 8, 12, 16 });
            else
                _arrow.SetPoints(new float[] { 0, 0, 12, 8, 0, 16 });
            _arrowView.Invalidate();
        }

        void UpdateColor()
        {
            // Guards calls made before Initialize has created the arrow.
            if (_arrow == null)
                return;
            // Disabled takes precedence over pressed, and pressed over normal.
            _arrow.Color = !Enabled ? DisabledColor : Pressed ? PressedColor : NormalColor;
            _arrowView.Invalidate();
        }

        protected override void OnLayout(bool changed, int left, int top, int right, int bottom)
        {
            base.OnLayout(changed, left, top, right, bottom);
            // The shape view fills the whole button.
            _arrowView.Layout(0, 0, right - left, bottom - top);
        }
    }
}
