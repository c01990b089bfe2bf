/*
 * Test screen for FCMListViewAdapter bound to an ObservableCollection of strings. OnCreate builds
 * six items, binds them to the list and wires four buttons that add, remove, insert and replace
 * items, so each kind of collection change can be watched in the list. The selection button and
 * the item click handler print the adapter's selection or the clicked position to the console.
 * CustomRowView is a row type that shows an item's text in red.
 */
using System;
using System.Collections.ObjectModel;
using System.ComponentModel;

using Android.App;
using Android.OS;
using Android.Widget;
using Android.Views;
using Android.Runtime;
using Android.Util;

using EVTARA.FIT.DotNetCommons;
using EVTARA.FIT.FiberChek.Mobile.UI;

namespace EVTARA.FIT.FiberChek.Mobile
{
	#region ScratchPadActivity2
	[Activity (Label = "Scratch Pad Activity", MainLauncher = false, Theme = "@android:style/Theme.Holo.Light")]
	public class ScratchPadActivity2 : Activity
	{
		ObservableCollection<String> _items;
		ListView _listView;
        FCMListViewAdapter<String> _adapter;

		protected override void OnCreate (Bundle savedInstanceState)
		{
			base.OnCreate (savedInstanceState);

			SetContentView (Resource.Layout.ScratchPadActivity2);

			this._items = new ObservableCollection<String>()
			{
				"Vegetables",
				"Fruits",
				"Flower Buds",
				"Legumes",
				"Bulbs",
				"Tubers"
			};

			// The collection instance itself is passed to the adapter, and the buttons later edit
			// it in place.
			_adapter = new FCMListViewAdapter<String>(this, Android.Resource.Layout.SimpleSelectableListItem, this._items);

			_listView = FindViewById<ListView>(Resource.Id.listView);
			_listView.ChoiceMode = ChoiceMode.None;
			_listView.DividerHeight = 0;
			_listView.ItemClick += listView_ItemClick;
            _listView.Adapter = _adapter;

			var addBtn = FindViewById<Button>(Resource.Id.btn1);
			addBtn.Click += addBtn_Click;

			var removeBtn = FindViewById<Button>(Resource.Id.btn2);
			removeBtn.Click += removeBtn_Click;

			var insertBtn = FindViewById<Button>(Resource.Id.btn3);
			insertBtn.Click += insertBtn_Click;

			var replaceBtn = FindViewById<Button>(Resource.Id.btn4);
			replaceBtn.Click += replaceBtn_Click;

		    var selectionBtn = FindViewById<Button>(Resource.Id.selectionBtn);
		    selectionBtn.Click += (o, e) => {
                Console.WriteLine(">>> {0}, {1}", _adapter.SelectedIndex, _adapter.SelectedItem ?? "(null)");
		    };
		}

		void listView_ItemClick(object sender, AdapterView.ItemClickEventArgs e)
		{
			Console.WriteLine(">>> listView_ItemClick " + e.Position);
		}

        void adapter_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            switch (e.PropertyName)
            {
                case "SelectedItem":
                    Console.WriteLine(">>> SelectedItem: " + _adapter.SelectedItem);
                    break;
                case "SelectedIndex":
                    Console.WriteLine(">>> SelectedIndex: " + _adapter.SelectedIndex);
                    break;
            }
        }

		void addBtn_Click(object sender, EventArgs e)
		{
			// The label comes from the list's current row count, e.g. six rows adds "600".
			this._items.Add((_listView.Count * 100).ToString());
		}

		void removeBtn_Click(object sender, EventArgs e)
		{
			// Needs at least one item, because RemoveAt(0) on an empty collection throws
			// ArgumentOutOfRangeException.
			this._items.RemoveAt(0);
		}

		void insertBtn_Click(object sender, EventArgs e)
		{
			// The hex form of the current time's binary value gives each inserted row its own
			// label at the top of the list.
			this._items.Insert(0, DateTime.Now.ToBinary().ToString("x"));
		}

		void replaceBtn_Click(object sender, EventArgs e)
		{
			// Replaces an item only when the checked position lies inside the list; for example,
			// the item at position 2 would become "200".
			if (_listView.CheckedItemPosition >= 0 && _listView.CheckedItemPosition < _listView.Count)
				this._items[_listView.CheckedItemPosition] = (_listView.CheckedItemPosition * 100).ToString();
		}
	}

    /// <summary>
    /// Row built in code: a single TextView fills the row and is updated whenever the base class
    /// reports a new data item.
    /// </summary>
    public class CustomRowView : FCMListViewRow
    {
        TextView _textView;

        public CustomRowView(Android.Content.Context c)
            : base(c)
        {
            _textView = new TextView(c);
            _textView.LayoutParameters = new ViewGroup.LayoutParams(
                ViewGroup.LayoutParams.MatchParent, ViewGroup.LayoutParams.MatchParent);
            _textView.SetTextColor(Android.Graphics.Color.Red);
            this.AddView(_textView);
        }

        protected override void OnDataItemChanged(Object oldItem, Object newItem)
        {
            // The new item's ToString becomes the row text.
            _textView.Text = newItem.ToString();
        }
    }
	#endregion
}
