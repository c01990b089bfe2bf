// Stand-in for the Android API (Mono.Android): only the members the project calls, with plain behaviour.
using System;
using Android.Content;
using Android.Util;
using Android.Views;

namespace Android.Widget
{
    /// <summary>A list of rows, optionally checkable (ChoiceMode): a tapped row is checked as the mode says.</summary>
    public abstract class AbsListView : AdapterView<IListAdapter>
    {
        private readonly SparseBooleanArray _checked = new SparseBooleanArray();

        protected AbsListView(Context context) : base(context)
        {
        }

        protected AbsListView(Context context, IAttributeSet attrs) : base(context, attrs)
        {
            var xml = attrs as XmlAttributeSet;
            if (xml != null && xml["choiceMode"] != null)
                ChoiceMode = (ChoiceMode)Enum.Parse(typeof(ChoiceMode), xml["choiceMode"].Replace("Choice", ""), true);
        }

        public event EventHandler<ScrollStateChangedEventArgs> ScrollStateChanged;

        public ChoiceMode ChoiceMode { get; set; }

        public Android.Graphics.Drawables.Drawable Selector { get; set; }

        public int CheckedItemPosition
        {
            get { return ChoiceMode == ChoiceMode.Single && _checked.Size() > 0 ? _checked.KeyAt(0) : -1; }
        }

        public SparseBooleanArray CheckedItemPositions
        {
            get { return ChoiceMode == ChoiceMode.None ? null : _checked; }
        }

        public void SetItemChecked(int position, bool value)
        {
            if (ChoiceMode == ChoiceMode.None)
                return;
            if (value && ChoiceMode == ChoiceMode.Single)
                _checked.Clear();
            // Unchecking deletes the row's key here, so CheckedItemPositions holds only checked
            // rows; in multiple mode Android keeps the row with the value false.
            if (value)
                _checked.Put(position, true);
            else
                _checked.Delete(position);
        }

        public void ClearChoices()
        {
            _checked.Clear();
        }

        public override bool PerformItemClick(View view, int position, long id)
        {
            if (ChoiceMode == ChoiceMode.Multiple)
                SetItemChecked(position, !_checked.Get(position));
            else if (ChoiceMode == ChoiceMode.Single)
                SetItemChecked(position, true);
            return base.PerformItemClick(view, position, id);
        }

        /// <summary>
        /// This does nothing here, while Android scrolls the list; nothing in this stub ever raises
        /// ScrollStateChanged.
        /// </summary>
        public void SmoothScrollBy(int distance, int duration)
        {
        }

        public class ScrollStateChangedEventArgs : EventArgs
        {
            public ScrollStateChangedEventArgs(AbsListView view, ScrollState scrollState)
            {
                View = view;
                ScrollState = scrollState;
            }

            public AbsListView View { get; private set; }

            public ScrollState ScrollState { get; private set; }
        }

        public override ViewGroup.LayoutParams GenerateLayoutParams(IAttributeSet attrs)
        {
            return new LayoutParams(base.GenerateLayoutParams(attrs));
        }

        public new class LayoutParams : ViewGroup.LayoutParams
        {
            public LayoutParams(ViewGroup.LayoutParams source) : base(source)
            {
            }
        }
    }
}
