using System.Collections.Generic;
using System.Linq;
using Android.Content;
using Android.Content.Res;
using Android.OS;
using Android.Views;
using EVTARA.FIT.DotNetCommons;

namespace EVTARA.FIT.FiberChek.Mobile.Utils
{
	public static class DroidUtils
	{
		/// <summary>
		/// Gets the ancestors - all parent views of the specified view.
		/// </summary>
		/// <param name="view">View.</param>
		public static IEnumerable<ViewGroup> GetAncestors(View view)
		{
			var retResult = EnumeratorUtils.Accumulate(view, item => item == null ? null : ((item.Parent as View) ?? null));
			return retResult.OfType<ViewGroup>();
		}
	}
}
