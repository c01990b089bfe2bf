// Stand-in for the Android API (Mono.Android): only the members the project calls, with plain behaviour.
using System;
using Android.Content;
using Android.Util;
using Android.Views;

namespace Android.Widget
{
    /// <summary>A choice of one of its adapter's rows: tapping a row selects it; a change of selection raises ItemSelected.</summary>
    public class Spinner : AdapterView<ISpinnerAdapter>
    {
        private int _selected = -1;

        public Spinner(Context context) : base(context)
        {
        }

        public Spinner(Context context, IAttributeSet attrs) : base(context, attrs)
        {
        }

        public event EventHandler<ItemSelectedEventArgs> ItemSelected;

        public override ISpinnerAdapter Adapter
        {
            get { return base.Adapter; }
            set
            {
                base.Adapter = value;
                SetSelection(Count > 0 ? 0 : -1);
            }
        }

        public int SelectedItemPosition { get { return _selected; } }

        public void SetSelection(int position)
        {
            if (_selected == position)
                return;
            _selected = position;
            if (position >= 0 && ItemSelected != null)
                ItemSelected(this, new ItemSelectedEventArgs(this, GetChildAt(position), position, Adapter.GetItemId(position)));
        }

        public override bool PerformItemClick(View view, int position, long id)
        {
            SetSelection(position);
            return base.PerformItemClick(view, position, id);
        }
    }
}
