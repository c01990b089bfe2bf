/*
 * Test screen with an app toolbar, a zoom-pan image and a list of four zones whose rows are sized
 * so that exactly four fill the list. A layout change of the list sets MyAdapter.RowHeight to a
 * quarter of the list height, which redraws the rows. When a touch scroll or fling ends, the list
 * is smoothly scrolled so a row edge lines up with the top. The button resets the zoom-pan image.
 */
using System;
using System.Collections.Generic;

using Android.App;
using Android.Content;
using Android.OS;
using Android.Support.V7.App;
using Android.Runtime;
using Android.Views;
using Android.Widget;
using Android.Support.V7.Widget;
using Android.Graphics.Drawables;

using EVTARA.FIT.DotNetCommons;
using EVTARA.FIT.FiberChek.Mobile.UI;

namespace EVTARA.FIT.FiberChek.Mobile
{
	[Activity (
        Label = "Scratch Pad 5", 
        Icon = "@drawable/fcm_logo", 
        Theme = "@style/MyTheme")]
    public class ScratchPadActivity5 : AppCompatActivity
	{
		ListView _listView;
		MyAdapter _adapter;
		bool _scrolling;

		protected override void OnCreate(Bundle savedInstanceState)
		{
			base.OnCreate(savedInstanceState);
			this.SetContentView(Resource.Layout.ScratchPadActivity5);

            var toolbar = this.FindViewById<Android.Support.V7.Widget.Toolbar>(Resource.Id.myToolbar);
            SetSupportActionBar(toolbar);

			var items = new List<String>
			{
				"Zone A",
				"Zone B",
				"Zone C",
				"Zone D"
			};
			
			_adapter = new MyAdapter(this);
			_adapter.DataSource = items;

			// listView is a stock ListView
			_listView = FindViewById<ListView>(Resource.Id.zoneListView);
			_listView.Adapter = _adapter;

			_listView.ScrollStateChanged += listView_ScrollStateChanged;
			_listView.LayoutChange += listView_LayoutChange;
			// A transparent selector hides the press highlight on rows.
			_listView.Selector = new ColorDrawable(Android.Graphics.Color.Transparent);
			_listView.Enabled = false;

			FindViewById<Button>(Resource.Id.btn1).Click += (o, e) => {
				FindViewById<ZoomPanImageView>(Resource.Id.zoomPanImage).Reset();
			};
		}

		void listView_LayoutChange(object sender, View.LayoutChangeEventArgs e)
		{
			// Properties that get set on load: Left, Right, Top, Bottom, OldLeft, OldRight, OldTop, OldBottom
			if (e.Left == e.OldLeft && e.Right == e.OldRight && e.Top == e.OldTop &&
			    e.Bottom == e.OldBottom)
				return;
			
			// Reached only when the list's bounds changed. Math.Round uses banker's rounding, so a
			// 1002 px list gives 250.5 and rows of 250 px.
			_adapter.RowHeight = (int)Math.Round(_listView.Height / 4.0);
		}

		void listView_ScrollStateChanged(object sender, AbsListView.ScrollStateChangedEventArgs e)
		{
			switch (e.ScrollState)
			{
				case ScrollState.TouchScroll:
				case ScrollState.Fling: 
				    // Records that the list moved, so the next Idle can snap it.
				    _scrolling = true;
				    break;
				case ScrollState.Idle:
				    if (_scrolling)
					{
						// Child 0 is the topmost visible row, and its Top is zero or negative when
						// it is partly scrolled off. With 250 px rows and Top = -100, Bottom is
						// 150; the top is nearer, so scrollBy is -100 and the row comes fully
						// back. With Top = -200 and Bottom = 50, the list scrolls 50 px forward so
						// the next row starts at the top.
						var view = ((AbsListView)e.View).GetChildAt(0);
						var awayFromTop = Math.Abs(view.Top);
						var awayFromBottom = Math.Abs(view.Bottom);
						var scrollBy = (awayFromTop < awayFromBottom) ? -awayFromTop : awayFromBottom;
						
						if (scrollBy != 0)
						{
							// Posted so the smooth scroll starts after this scroll-state callback
							// returns; the scroll runs over 400 ms.
							UIApp.Handler.Post(() => e.View.SmoothScrollBy(scrollBy, 400));
						}
					}
				    // Cleared on every Idle, so an idle without a preceding touch scroll or fling
				    // does not snap.
				    _scrolling = false;
				    break;
			}
		}

		/// <summary>
		/// Adapter over the zone strings that forces every row to the current RowHeight, which is
		/// 50 px until the first layout change.
		/// </summary>
		class MyAdapter : FCMListViewAdapter<String>
		{
			int _rowHeight = 50;
			
			public MyAdapter(Android.Content.Context c) : base(c, Resource.Layout.SinglelineTextListRow)
			{
			}
			
			// This technique is used to be able to change the height of rows. 
			public override View GetView (int position, View convertView, ViewGroup parent)
			{
				var v = base.GetView(position, convertView, parent);
				
				// Copies the row's existing parameters into list-specific ones and overrides only
				// the height, for new and recycled rows alike.
				var layoutParams = new AbsListView.LayoutParams(v.LayoutParameters);
				layoutParams.Height = _rowHeight;
				v.LayoutParameters = layoutParams;

				return v;
			}
			
			public int RowHeight
			{
				get { return _rowHeight; }
				set 
				{ 
					// Notifying only on a real change means assigning the same height again
					// triggers no extra refresh of the rows.
					var notify = _rowHeight != value;
					_rowHeight = value;
					if (notify)
						NotifyDataSetChanged();
				}
			}
		}

		void fo(object o, EventArgs e)
		{
			FindViewById<ZoomPanImageView>(Resource.Id.zoomPanImage).Reset();
		}
	}
}
