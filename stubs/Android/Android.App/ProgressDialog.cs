// Stand-in for the Android API (Mono.Android): only the members the project calls, with plain behaviour.
using Android.Content;
using Android.Widget;

namespace Android.App
{
    /// <summary>An alert dialog with a progress bar.</summary>
    public class ProgressDialog : AlertDialog
    {
        private readonly ProgressBar _bar;

        public ProgressDialog(Context context) : base(context)
        {
            _bar = new ProgressBar(context);
            SetView(_bar);
        }

        public int Progress
        {
            get { return _bar.Progress; }
            set { _bar.Progress = value; }
        }

        public int Max
        {
            get { return _bar.Max; }
            set { _bar.Max = value; }
        }

        public bool Indeterminate { get; set; }

        public void SetProgressStyle(ProgressDialogStyle style)
        {
        }

        public void SetProgressNumberFormat(string format)
        {
        }

        public void SetProgressPercentFormat(Java.Text.NumberFormat format)
        {
        }
    }
}
