/*
 * Test page holding a ribbon connector grid, a seek bar and a button. OnCreate fills the grid with
 * twelve cells in a single column. Moving the seek bar sets equal left and right margins on a
 * frame layout. The button prints the widths of the grid's cell views to the console.
 */
using System.Linq;

using System.Timers;

using Android.App;
using Android.Content.PM;
using Android.OS;
using Android.Views;
using Android.Widget;

using Button = Android.Widget.Button;

using EVTARA.FIT.FiberChek.Application.Inspection;
using EVTARA.FIT.FiberChek.Mobile.FiberView;
using EVTARA.FIT.FiberChek.Measurement;

using ThreadMarshallerService = EVTARA.FIT.DotNetCommons.Threading.ThreadMarshallerService;
using System;

namespace EVTARA.FIT.FiberChek.Mobile
{
	[Activity(Label = "Scratchpad10")]
	public class Scratchpad10 : ToolbarActivity
	{
		private LinearLayout _root;
		private FrameLayout _frameLayout;
		private SeekBar _seekBar;
		private RibbonConnectorGrid _ribbonGrid;

		protected override View LoadContentView()
		{
			return LayoutInflater.Inflate(Resource.Layout.Scratchpad10, null);
		}

		protected override void OnCreate(Bundle savedInstanceState)
		{
			base.OnCreate(savedInstanceState);
			_root = FindViewById<LinearLayout>(Resource.Id.RootLinearLayout);
			_frameLayout = FindViewById<FrameLayout>(Resource.Id.FrameLayout);
			_seekBar = FindViewById<SeekBar>(Resource.Id.SeekBar);
			_seekBar.ProgressChanged += seekBar_ProgressChanged;
			_ribbonGrid = FindViewById<RibbonConnectorGrid>(Resource.Id.RibbonConnectorGrid);
			// In the 12-by-1 array, cell i gets Index i and Name i+1, so the names run from 1 to
			// 12, all with normal polarity.
			IRibbonConnectorCell[,] cells = new IRibbonConnectorCell[12, 1];
			for (int i = 0; i < 12; i++)
			{
				cells[i, 0] = new RibbonConnectorCell()
				{
					Index = i,
					Name = (i+1).ToString(),
					State = RibbonConnectorCellState.PolarityNormal
				};
			}
			_ribbonGrid.SetCellData(cells);

			((Button)FindViewById<Button>(Resource.Id.Button)).Click += button1_Click;
		}

		private void button1_Click(object sender, EventArgs e)
		{
			// Only children that are RibbonConnectorGridCell views are kept; their widths are
			// joined with commas, for example "80, 80, 80".
			Console.WriteLine(String.Join(", ", DroidUtils.GetChildren(_ribbonGrid).OfType<RibbonConnectorGridCell>().Select(c => c.Width)));
		}

		private void seekBar_ProgressChanged(object sender, SeekBar.ProgressChangedEventArgs e)
		{
			var lp0 = (LinearLayout.LayoutParams)_frameLayout.LayoutParameters;
			// Built from a plain ViewGroup.LayoutParams, this constructor copies only width and
			// height, so the margins are set explicitly below.
			var lp = new LinearLayout.LayoutParams(_frameLayout.LayoutParameters);
			lp.Width = LinearLayout.LayoutParams.MatchParent;
			// With zero height and weight 1, the frame's height comes from the LinearLayout's
			// spare space when the layout is vertical.
			lp.Height = 0;
			lp.Weight = 1;
			// Progress is used directly as pixels: progress 40 insets both sides by 40 px.
			lp.LeftMargin = e.Progress;
			lp.RightMargin = e.Progress;
			// Top and bottom margins are carried over from the current params so that only the
			// side margins change.
			lp.TopMargin = lp0.TopMargin;
			lp.BottomMargin = lp0.BottomMargin;
			_root.UpdateViewLayout(_frameLayout, lp);
		}
	}
}
