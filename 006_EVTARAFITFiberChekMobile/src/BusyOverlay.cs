/*
 * A FrameLayout that inflates a layout into itself and shows or hides itself as a whole. It also
 * has an optional message label, which is shown only while its text is non-null. Both constructors
 * call Initialize, so the label reference is set before StatusText is read or written.
 */
using Android.App;
using Android.Content;
using Android.OS;
using Android.Views;
using Android.Widget;
using Android.Util;

namespace EVTARA.FIT.FiberChek.Mobile
{
    public class BusyOverlay : FrameLayout
    {
        // constructors

        public BusyOverlay(Context context) : base(context)
        {
            Initialize();
        }

        public BusyOverlay(Context context, IAttributeSet attrs) : base(context, attrs)
        {
            Initialize();
        }

        // initialize
        TextView _statusLabel;

        /// <summary>
        /// Inflating with this as the root attaches the layout's views as children, so FindViewById
        /// can find the message label; the label starts hidden until StatusText gets a non-null
        /// value.
        /// </summary>
        private void Initialize()
        {
            // inflate the content of this view
            View.Inflate(Context, Resource.Layout.BusyOverlay, this);
            _statusLabel = FindViewById<TextView>(Resource.Id.MessageLabel);
            _statusLabel.Visibility = ViewStates.Invisible;
        }
        
        // public api
        public bool IsVisible
        {
            get
            {
                return Visibility == ViewStates.Visible;
            }
            set
            {
                // Hiding uses Gone rather than Invisible, so the overlay takes no layout space;
                // the getter is true only for Visible, so a view made Invisible elsewhere also
                // reads false.
                Visibility = value ? ViewStates.Visible : ViewStates.Gone;
            }
        }

        public void Show()
        {
            IsVisible = true;
        }

        public void Hide()
        {
            IsVisible = false;
        }

        public string StatusText
        {
            get
            {
                return _statusLabel.Text;
            }
            set
            {
                _statusLabel.Text = value;
                // Only null hides the label, and Invisible keeps its space; an empty string still
                // shows it.
                _statusLabel.Visibility = (value == null) ? ViewStates.Invisible : ViewStates.Visible;
            }
        }

    }
}
