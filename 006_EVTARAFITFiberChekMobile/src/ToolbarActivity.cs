using Android.OS;
using Android.Support.V7.App;
using Android.Views;
using Android.Widget;

namespace EVTARA.FIT.FiberChek.Mobile
{
    /// <summary>
    /// An activity with the app's toolbar as its action bar above its content: the view LoadContentView makes, put in
    /// the content frame (mainFragment), which a derived class may also fill with a fragment.
    /// </summary>
    public abstract class ToolbarActivity : AppCompatActivity
    {
        public Android.Support.V7.Widget.Toolbar Toolbar { get; private set; }

        protected abstract View LoadContentView();

        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            SetContentView(Resource.Layout.ToolbarActivity);
            Toolbar = FindViewById<Android.Support.V7.Widget.Toolbar>(Resource.Id.toolbar);
            SetSupportActionBar(Toolbar);
            var content = LoadContentView();
            if (content != null)
                FindViewById<FrameLayout>(Resource.Id.mainFragment).AddView(content);
        }
    }
}
