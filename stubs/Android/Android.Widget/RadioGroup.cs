// Stand-in for the Android API (Mono.Android): only the members the project calls, with plain behaviour.
using System;
using Android.Content;
using Android.Util;
using Android.Views;

namespace Android.Widget
{
    /// <summary>Radio buttons of which one is checked: checking one unchecks the others and raises CheckedChange.</summary>
    public class RadioGroup : LinearLayout
    {
        public RadioGroup(Context context) : base(context)
        {
        }

        public RadioGroup(Context context, IAttributeSet attrs) : base(context, attrs)
        {
        }

        public event EventHandler<CheckedChangeEventArgs> CheckedChange;

        public int CheckedRadioButtonId { get; private set; } = -1;

        public override void AddView(View child, int index)
        {
            base.AddView(child, index);
            var button = child as RadioButton;
            if (button == null)
                return;
            button.CheckedChange += (s, e) => { if (e.IsChecked) Check(button.Id); };
            // Unlike Android, a checked button added here neither unchecks an earlier one nor
            // raises CheckedChange, and a button without an id gets none generated.
            if (button.Checked)
                CheckedRadioButtonId = button.Id;
        }

        public void Check(int id)
        {
            if (CheckedRadioButtonId == id)
                return;
            CheckedRadioButtonId = id;
            for (int i = 0; i < ChildCount; i++)
            {
                var button = GetChildAt(i) as RadioButton;
                if (button != null)
                    button.Checked = button.Id == id;
            }
            if (CheckedChange != null)
                CheckedChange(this, new CheckedChangeEventArgs(id));
        }

        public class CheckedChangeEventArgs : EventArgs
        {
            public CheckedChangeEventArgs(int checkedId)
            {
                CheckedId = checkedId;
            }

            public int CheckedId { get; private set; }
        }
    }
}
