/*
 * Fragment that shows one image whose drawable id comes from the "ImageResId" argument; without
 * that key the layout's own image stays. Arguments must be set before the view is created.
 */
using Android.OS;
using Android.App;
using Android.Views;
using Android.Widget;

using EVTARA.FIT.DotNetCommons;

namespace EVTARA.FIT.FiberChek.Mobile
{
	public class Fragment1 : Fragment
	{	
		public override void OnCreate (Bundle savedInstanceState)
		{
			base.OnCreate (savedInstanceState);
		}        
		
		public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
		{
			var view = inflater.Inflate(Resource.Layout.Fragment1, container, false);

			var imageView = view.FindViewById<ImageView>(Resource.Id.image);
			if (this.Arguments.ContainsKey("ImageResId"))
			{
				imageView.SetImageResource(this.Arguments.GetInt("ImageResId"));
			}
			
			return view;
		}
	}
}
