// Stand-in for the Android API (Mono.Android): only the members the project calls, with plain behaviour.
namespace Android.Support.V7.App
{
    /// <summary>The activity's app bar: its title is its toolbar's.</summary>
    public class ActionBar : Java.Lang.Object
    {
        private readonly Android.Support.V7.Widget.Toolbar _toolbar;

        internal ActionBar(Android.Support.V7.Widget.Toolbar toolbar)
        {
            _toolbar = toolbar;
        }

        public string Title
        {
            get { return _toolbar.Title; }
            set { _toolbar.Title = value; }
        }

        public bool DisplayHomeAsUpEnabled { get; private set; }

        public void SetDisplayHomeAsUpEnabled(bool showHomeAsUp)
        {
            DisplayHomeAsUpEnabled = showHomeAsUp;
        }

        public void SetHomeButtonEnabled(bool enabled)
        {
            _toolbar.Enabled = enabled;
        }
    }
}
