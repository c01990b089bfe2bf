// Stand-in for the Android API (Mono.Android): only the members the project calls, with plain behaviour.
using System;
using Android.Content;
using Android.Util;

namespace Android.Views
{
    /// <summary>
    /// A view: keeps its state (id, visibility, enabled, focus, frame) and, when the host taps it (PerformClick), calls its
    /// click listener: the Click handlers or the IOnClickListener, whichever was set last. Drawing does nothing.
    /// </summary>
    public class View : Java.Lang.Object
    {
        private ViewStates _visibility = ViewStates.Visible;
        private EventHandler _click;
        private IOnClickListener _listener;

        public View(Context context)
        {
            Context = context;
            Enabled = true;
        }

        public View(Context context, IAttributeSet attrs) : this(context)
        {
            var xml = attrs as XmlAttributeSet;
            if (xml == null)
                return;
            if (xml["id"] != null)
                Id = Android.Content.Res.Resources.GetIdentifier(xml["id"]);
            if (xml["visibility"] != null)
                Visibility = (ViewStates)Enum.Parse(typeof(ViewStates), xml["visibility"], true);
            Enabled = xml["enabled"] != "false";
        }

        public View(Context context, IAttributeSet attrs, int defStyleAttr) : this(context, attrs)
        {
        }

        public View(Context context, IAttributeSet attrs, int defStyleAttr, int defStyleRes) : this(context, attrs)
        {
        }

        public event EventHandler Click
        {
            add
            {
                _click += value;
                _listener = null;
            }
            remove { _click -= value; }
        }

        public void SetOnClickListener(IOnClickListener l)
        {
            _listener = l;
            _click = null;
        }

        public bool HasOnClickListeners { get { return _listener != null || _click != null; } }

        public Context Context { get; private set; }

        public virtual int Id { get; set; }

        public virtual ViewStates Visibility
        {
            get { return _visibility; }
            set { _visibility = value; }
        }

        public virtual bool Enabled { get; set; }

        public virtual bool Activated { get; set; }

        public virtual bool Pressed { get; set; }

        public Java.Lang.Object Tag { get; set; }

        public Android.Graphics.Drawables.Drawable Background { get; set; }

        public void SetBackgroundResource(int resid)
        {
            Background = Context.Resources.GetDrawable(resid);
        }

        public IViewParent Parent { get; internal set; }

        public virtual ViewGroup.LayoutParams LayoutParameters { get; set; }

        public int Left { get; private set; }

        public int Top { get; private set; }

        public int Right { get; private set; }

        public int Bottom { get; private set; }

        public int Width { get { return Right - Left; } }

        public int Height { get { return Bottom - Top; } }

        public float GetX()
        {
            return Left;
        }

        public float GetY()
        {
            return Top;
        }

        public int MeasuredWidth { get; private set; }

        public int MeasuredHeight { get; private set; }

        public void Measure(int widthMeasureSpec, int heightMeasureSpec)
        {
            // The spec's size is taken whatever its mode; Android's default measuring uses the
            // suggested minimum size when the mode is UNSPECIFIED.
            MeasuredWidth = MeasureSpec.GetSize(widthMeasureSpec);
            MeasuredHeight = MeasureSpec.GetSize(heightMeasureSpec);
        }

        /// <summary>The host's tap.</summary>
        public virtual bool PerformClick()
        {
            // A disabled view ignores the tap here; Android's performClick calls the listener
            // whether or not the view is enabled.
            if (!Enabled)
                return false;
            if (_listener != null)
                _listener.OnClick(this);
            else if (_click != null)
                _click(this, EventArgs.Empty);
            else
                return false;
            return true;
        }

        private bool _isFocused;

        public event EventHandler<FocusChangeEventArgs> FocusChange;

        public bool IsFocused
        {
            get { return _isFocused; }
            private set
            {
                if (_isFocused == value)
                    return;
                _isFocused = value;
                if (FocusChange != null)
                    FocusChange(this, new FocusChangeEventArgs(value));
            }
        }

        public class FocusChangeEventArgs : EventArgs
        {
            public FocusChangeEventArgs(bool hasFocus)
            {
                HasFocus = hasFocus;
            }

            public bool HasFocus { get; private set; }
        }

        /// <summary>Takes the focus from the other views of its window (the host gives it to the view it types in).</summary>
        public bool RequestFocus()
        {
            // Any view takes the focus here and the call returns true; Android refuses, returning
            // false, when the view is not focusable or not visible.
            View root = this;
            while (root.Parent is View)
                root = (View)root.Parent;
            var focused = root.FindFocus();
            if (focused != null)
                focused.IsFocused = false;
            IsFocused = true;
            return true;
        }

        public void ClearFocus()
        {
            IsFocused = false;
        }

        public View FindFocus()
        {
            return FindViewTraversal(v => v.IsFocused);
        }

        /// <summary>
        /// Always null here; on Android an attached view has a window token.
        /// </summary>
        public Android.OS.IBinder WindowToken { get { return null; } }

        public View FindViewById(int id)
        {
            return FindViewTraversal(v => v.Id == id);
        }

        public T FindViewById<T>(int id) where T : View
        {
            return (T)FindViewById(id);
        }

        internal virtual View FindViewTraversal(Predicate<View> match)
        {
            return match(this) ? this : null;
        }

        public static View Inflate(Context context, int resource, ViewGroup root)
        {
            return LayoutInflater.From(context).Inflate(resource, root);
        }

        public void Layout(int l, int t, int r, int b)
        {
            bool changed = l != Left || t != Top || r != Right || b != Bottom;
            var old = new LayoutChangeEventArgs(l, t, r, b, Left, Top, Right, Bottom);
            Left = l;
            Top = t;
            Right = r;
            Bottom = b;
            OnLayout(changed, l, t, r, b);
            if (changed && LayoutChange != null)
                LayoutChange(this, old);
        }

        protected virtual void OnLayout(bool changed, int left, int top, int right, int bottom)
        {
        }

        public event EventHandler<LayoutChangeEventArgs> LayoutChange;

        protected virtual Android.OS.IParcelable OnSaveInstanceState()
        {
            return BaseSavedState.EmptyState;
        }

        protected virtual void OnRestoreInstanceState(Android.OS.IParcelable state)
        {
        }

        /// <summary>
        /// Does nothing here; Android schedules the view to be redrawn.
        /// </summary>
        public void Invalidate()
        {
        }

        /// <summary>Draws the view; the stand-in draws nothing, so it is not called.</summary>
        protected virtual void OnDraw(Android.Graphics.Canvas canvas)
        {
        }

        /// <summary>
        /// Does nothing here; Android schedules a new layout pass of the view tree.
        /// </summary>
        public void RequestLayout()
        {
        }

        public class LayoutChangeEventArgs : EventArgs
        {
            public LayoutChangeEventArgs(int left, int top, int right, int bottom, int oldLeft, int oldTop, int oldRight, int oldBottom)
            {
                Left = left;
                Top = top;
                Right = right;
                Bottom = bottom;
                OldLeft = oldLeft;
                OldTop = oldTop;
                OldRight = oldRight;
                OldBottom = oldBottom;
            }

            public int Left { get; private set; }

            public int Top { get; private set; }

            public int Right { get; private set; }

            public int Bottom { get; private set; }

            public int OldLeft { get; private set; }

            public int OldTop { get; private set; }

            public int OldRight { get; private set; }

            public int OldBottom { get; private set; }
        }

        /// <summary>A view's saved state, kept with the state of its base class.</summary>
        public class BaseSavedState : Java.Lang.Object, Android.OS.IParcelable
        {
            internal static readonly BaseSavedState EmptyState = new BaseSavedState((Android.OS.IParcelable)null);

            public BaseSavedState(Android.OS.IParcelable superState)
            {
                SuperState = superState;
            }

            /// <summary>
            /// Reads nothing from the parcel, so SuperState stays null; Android reads the
            /// superclass state back from it.
            /// </summary>
            public BaseSavedState(Android.OS.Parcel source)
            {
            }

            public Android.OS.IParcelable SuperState { get; private set; }

            /// <summary>
            /// Writes nothing here; Android writes the super state to dest.
            /// </summary>
            public virtual void WriteToParcel(Android.OS.Parcel dest, Android.OS.ParcelableWriteFlags flags)
            {
            }
        }

        public interface IOnClickListener : Android.Runtime.IJavaObject
        {
            void OnClick(View v);
        }
    }
}
