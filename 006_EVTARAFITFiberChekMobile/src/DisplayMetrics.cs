/*
 * Diagnostic screen that gathers display and device figures into one text block and shows it in a
 * TextView. OnCreate only sets the layout. OnStart posts PrintMetrics with a 100 ms delay.
 * PrintMetrics then reads the resource display metrics, the real display metrics, measured view
 * sizes, build fields and the key/value lists from SystemInfo, appending each section to a
 * StringBuilder and writing the whole string once at the end.
 */
using System;

using Android.App;
using Android.Content;
using Android.OS;
using Android.Views;
using Android.Widget;

using EVTARA.FIT.DotNetCommons;
using EVTARA.FIT.FiberChek.Diagnostics;

namespace EVTARA.FIT.FiberChek.Mobile
{
	[Activity (Label="Display Metrics")]			
    public class DisplayMetrics : Activity
	{
        protected override void OnCreate(Bundle savedInstanceState)
        {
			base.OnCreate (savedInstanceState);

            SetContentView(Resource.Layout.DisplayMetrics);
        }

        protected override void OnStart()
        {
            base.OnStart();

            // The delay gives the layout pass time to run, so the root view and the fixed-width
            // view report measured sizes instead of zero. Each OnStart posts again, so returning
            // to the screen refreshes the text.
            UIApp.Handler.PostDelayed(PrintMetrics, 100);
        }

        private void PrintMetrics()
        {
            // Resource metrics describe the area available to the app. The real metrics in the
            // second section can be larger because GetRealMetrics includes system decoration areas
            // such as a navigation bar.
            var metrics = this.Resources.DisplayMetrics;
            var NL = System.Environment.NewLine;
            var rootView = FindViewById(Resource.Id.rootView);
            var sb = new System.Text.StringBuilder();

            sb.AppendLine("-- Resouces DisplayMetrics -- ");
            sb.AppendFormat("Screen Size (px): {0} x {1}{2}", metrics.WidthPixels, metrics.HeightPixels, NL);
            sb.AppendFormat("Root View Size (px): {0} x {1}{2}", rootView.Width, rootView.Height, NL);
            sb.AppendFormat("DisplayMetrics Density: {0}{1}", metrics.Density, NL);
            sb.AppendFormat("DisplayMetrics Density DPI: {0}{1}", metrics.DensityDpi, NL);
            sb.AppendFormat("Actual DPI: {0:f1} x {1:f1}{2}", metrics.Xdpi, metrics.Ydpi, NL);
            sb.AppendLine();

            sb.AppendLine("-- Real Metrics --");
            // A fresh object is filled by GetRealMetrics. The root view size is printed again
            // unchanged so the two sections can be compared line by line.
            metrics = new Android.Util.DisplayMetrics();
            this.WindowManager.DefaultDisplay.GetRealMetrics(metrics);
            sb.AppendFormat("Screen Size (px): {0} x {1}{2}", metrics.WidthPixels, metrics.HeightPixels, NL);
            sb.AppendFormat("Root View Size (px): {0} x {1}{2}", rootView.Width, rootView.Height, NL);
            sb.AppendFormat("DisplayMetrics Density: {0}{1}", metrics.Density, NL);
            sb.AppendFormat("DisplayMetrics Density DPI: {0}{1}", metrics.DensityDpi, NL);
            sb.AppendFormat("Actual DPI: {0:f1} x {1:f1}{2}", metrics.Xdpi, metrics.Ydpi, NL);
            sb.AppendLine();

            // The label takes this view to be 100 dp wide, so the printed pixel count is 100 times
            // the density, e.g. 275 px at density 2.75.
            sb.AppendFormat("100 dp = {0} px{1}", FindViewById(Resource.Id.fixedWidthView).Width, NL);
            sb.AppendLine();

            sb.AppendLine("-- Device Info --");
            sb.AppendFormat("Manufacturer: {0}{1}", Android.OS.Build.Manufacturer, NL);
            sb.AppendFormat("Model: {0}{1}", Android.OS.Build.Model, NL);
            sb.AppendFormat("Product: {0}{1}", Android.OS.Build.Product, NL);
            // SdkInt is an enum, so it is cast to show the numeric API level instead of its name.
            sb.AppendFormat("API Level: {0}{1}", (Int32)Android.OS.Build.VERSION.SdkInt, NL);
            sb.AppendLine();

            sb.AppendLine("-- Device Info --");
            foreach (var pair in SystemInfo.GetGeneralInfo())
                sb.AppendFormat("{0}: {1}{2}", pair.Key, pair.Value, NL);
            sb.AppendLine();

            sb.AppendLine("-- OS Info --");
            foreach (var pair in SystemInfo.GetOSInfo())
                sb.AppendFormat("{0}: {1}{2}", pair.Key, pair.Value, NL);
            sb.AppendLine();

            sb.AppendLine("-- Display Info --");
            foreach (var pair in SystemInfo.GetDisplayInfo(this))
                sb.AppendFormat("{0}: {1}{2}", pair.Key, pair.Value, NL);

            var textView = FindViewById<TextView>(Resource.Id.textView);
            textView.Text = sb.ToString();
        }
	}
}
