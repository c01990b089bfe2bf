using Android.Content;
using Android.Views;
using Android.Widget;

using EVTARA.FIT.FiberChek.Mobile.UI;

namespace EVTARA.FIT.FiberChek.Mobile.Setup
{
	public class SetupListViewAdapter<T> : FCMListViewAdapter<T>
	{
		public SetupListViewAdapter(Context c)
		:base(c, Android.Resource.Layout.SimpleListItemActivated1, 0, null)
		{
		}

		public override View GetView (int position, View convertView, ViewGroup parent)
		{
			TextView v = (TextView)base.GetView(position, convertView, parent);
			v.SetBackgroundResource(Resource.Drawable.primary_bkgd_layerlist);
			v.SetTextColor(Context.Resources.GetColorStateList(Resource.Drawable.primary_txtwh_blk_state_list));

			return v;
		}

		/// <summary>Takes the item out of the list (if the list still holds it) and shows the list again.</summary>
		public void Remove(T item)
		{
			DataSource.Remove(item);
			NotifyDataSetChanged();
		}
	}
}
