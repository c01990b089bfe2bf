// Stand-in for the Android API (Mono.Android): only the members the project calls, with plain behaviour.
using Android.Content;
using Android.Widget;

namespace Android.Views
{
    /// <summary>A window: its views hang under DecorView (a FrameLayout with the id android:id/content).</summary>
    public class Window : Java.Lang.Object
    {
        private readonly Context _context;

        public Window(Context context)
        {
            _context = context;
            DecorView = new FrameLayout(context) { Id = Android.Resource.Id.Content };
            Attributes = new WindowManagerLayoutParams();
        }

        public View DecorView { get; private set; }

        public WindowManagerLayoutParams Attributes { get; set; }

        public void SetContentView(int layoutResID)
        {
            ((ViewGroup)DecorView).RemoveAllViews();
            LayoutInflater.From(_context).Inflate(layoutResID, (ViewGroup)DecorView);
        }

        public void SetContentView(View view)
        {
            ((ViewGroup)DecorView).RemoveAllViews();
            ((ViewGroup)DecorView).AddView(view);
        }

        public bool RequestFeature(WindowFeatures featureId)
        {
            return true;
        }

        public void SetSoftInputMode(SoftInput mode)
        {
        }
    }
}
