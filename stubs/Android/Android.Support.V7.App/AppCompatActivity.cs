// Stand-in for the Android API (Mono.Android): only the members the project calls, with plain behaviour.
using Android.App;
using Android.Support.V7.Widget;

namespace Android.Support.V7.App
{
    public class AppCompatActivity : Activity
    {
        public ActionBar SupportActionBar { get; private set; }

        public void SetSupportActionBar(Toolbar toolbar)
        {
            SupportActionBar = new ActionBar(toolbar);
        }
    }
}
