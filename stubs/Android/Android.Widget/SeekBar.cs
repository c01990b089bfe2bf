// Stand-in for the Android API (Mono.Android): only the members the project calls, with plain behaviour.
using System;
using Android.Content;
using Android.Util;

namespace Android.Widget
{
    /// <summary>A slider: setting Progress (as the host's drag does) raises ProgressChanged.</summary>
    public class SeekBar : ProgressBar
    {
        private int _progress;

        public SeekBar(Context context) : base(context)
        {
        }

        public SeekBar(Context context, IAttributeSet attrs) : base(context, attrs)
        {
        }

        public event EventHandler<ProgressChangedEventArgs> ProgressChanged;

        public override int Progress
        {
            get { return _progress; }
            set
            {
                _progress = Math.Max(0, Math.Min(Max, value));
                // Unlike Android, this fires even when the value is unchanged and always passes
                // FromUser true; Android passes false when code sets progress.
                if (ProgressChanged != null)
                    ProgressChanged(this, new ProgressChangedEventArgs(this, _progress, true));
            }
        }

        public class ProgressChangedEventArgs : EventArgs
        {
            public ProgressChangedEventArgs(SeekBar seekBar, int progress, bool fromUser)
            {
                SeekBar = seekBar;
                Progress = progress;
                FromUser = fromUser;
            }

            public SeekBar SeekBar { get; private set; }

            public int Progress { get; private set; }

            public bool FromUser { get; private set; }
        }
    }
}
