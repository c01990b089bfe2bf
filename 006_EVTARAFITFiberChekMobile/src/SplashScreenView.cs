/*
 * Splash view that inflates a logo image and a progress bar, then repositions the logo after each
 * layout pass. The logo keeps a fixed aspect ratio. It is sized from the view's width in landscape
 * or its height in portrait, and is centered horizontally.
 */
using Android.Content;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.OS;
using Android.Views;
using Android.Widget;

namespace EVTARA.FIT.FiberChek.Mobile
{
	public class SplashScreenView : FrameLayout
	{
		/// <summary>
		/// The two aspect ratios are reciprocals, giving the logo's width over height and its
		/// height over width.
		/// </summary>
		private const double _AspectRatioLand = 1.865794;
		private const double _AspectRatioPort = 0.535965;
		private const double _WidthRatio = 0.417277;
		private const double _HeightRatio = 0.223646;
		private const double _TopRatio = 0.330161;
		private bool _centerLogosTogether = false;
		private ImageView _logos;
		private ProgressBar _progressBar;

		public SplashScreenView(Context c) : base(c)
		{
			Inflate(c, Resource.Layout.SplashScreenView, this);
			_logos = FindViewById<ImageView>(Resource.Id.Logos);
			_progressBar = FindViewById<ProgressBar>(Resource.Id.ProgressBar);
		}

		public ProgressBar ProgressBar
		{
			get { return _progressBar; }
		}

		protected override void OnLayout(bool changed, int left, int top, int right, int bottom)
		{
			// Base layout runs first, and the logo frame set afterwards replaces where it placed
			// the image. Adding 0.5 before each int cast rounds non-negative values to the nearest
			// pixel.
			base.OnLayout(changed, left, top, right, bottom);

			var w = right - left;
			var h = bottom - top;
			var r = new System.Drawing.Rectangle();
			if (w > h)
			{
				// In landscape mode.
				r.Width = (int)(_WidthRatio * w + 0.5);
				// At 1920x1080 this gives width 801, height 429, X 560 and Y 214.
				r.Height = (int)(_AspectRatioPort * r.Width + 0.5);
				r.X = (int)(0.5 * (w - r.Width) + 0.5);
				if (_centerLogosTogether)
					r.Y = (int)(0.5 * (h - r.Height) + 0.5);
				else
					r.Y = (int)(_TopRatio * w - 0.5 * (w - h) + 0.5);
			}
			else
			{
				// In portrait mode.
				r.Height = (int)(_HeightRatio * h + 0.5);
				// At 1080x1920 this gives height 429, width 800, X 140 and Y 634.
				r.Width = (int)(_AspectRatioLand * r.Height + 0.5);
				r.X = (int)(0.5 * (w - r.Width) + 0.5);
				if (_centerLogosTogether)
					r.Y = (int)(0.5 * (h - r.Height) + 0.5);
				else
					r.Y = (int)(_TopRatio * h + 0.5);
			}
			_logos.SetFrame(r);
		}
	}
}
