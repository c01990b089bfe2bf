/*
 * Test screen with four buttons around a data folder and an image fragment. OnCreate makes sure a
 * nested folder exists under the public Downloads directory, wires the buttons and relabels the
 * third and fourth. The first button prints the contents of Test.txt from that folder. The third
 * and fourth swap a Fragment1 showing an apple or banana image into the scratchPadA container.
 */
using System;
using System.IO;

using Android.App;
using Android.Content;
using Android.OS;
using Android.Views;
using Android.Widget;

using EVTARA.FIT.DotNetCommons;

namespace EVTARA.FIT.FiberChek.Mobile
{
	[Activity (Label = "Scratch Pad Activity 4", Theme="@android:style/Theme.Holo.Light")]
    public class ScratchPadActivity4 : Activity
	{
        string _downloadsDir;
        string _appDataDir;

        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            SetContentView(Resource.Layout.ScratchPadActivity4);

            _downloadsDir = Android.OS.Environment.GetExternalStoragePublicDirectory(
                Android.OS.Environment.DirectoryDownloads).AbsolutePath;
            _appDataDir = Path.Combine(_downloadsDir, "Zalronex", "FiberChekMOBILE");
            // CreateDirectory creates each missing level and does nothing if the folder already
            // exists, so repeated launches need no check.
            Directory.CreateDirectory(_appDataDir);

            FindViewById<Button>(Resource.Id.btn1).Click += btn1_Click;
            FindViewById<Button>(Resource.Id.btn2).Click += btn2_Click;
            FindViewById<Button>(Resource.Id.btn3).Click += btn3_Click;
            FindViewById<Button>(Resource.Id.btn4).Click += btn4_Click;

            FindViewById<Button>(Resource.Id.btn3).Text = "Apples";
            FindViewById<Button>(Resource.Id.btn4).Text = "Bananas";
        }

        void btn1_Click(object sender, EventArgs e)
        {
            var path = Path.Combine(_appDataDir, "Test.txt");
            // A missing file is reported on the console instead of being read.
            if (File.Exists(path))
                Console.WriteLine(">>> " + File.ReadAllText(path));
            else
                Console.WriteLine(">>> (Does not exist)");
        }

        void btn2_Click(object sender, EventArgs e)
        {
        }

        void btn3_Click(object sender, EventArgs e)
        {
            // The image id travels in the Arguments bundle under the "ImageResId" key, which
            // Fragment1 reads when it creates its view.
            var args = new Bundle();
            args.PutInt("ImageResId", Resource.Drawable.apple);
            var f = new Fragment1();
            f.Arguments = args;
            var ft = FragmentManager.BeginTransaction();
            // Putting the replacement on the back stack lets the Back button restore the previous
            // fragment, so alternating clicks build a history.
            ft.AddToBackStack("Apples");
            ft.Replace(Resource.Id.scratchPadA, f);
            ft.Commit();
        }

        void btn4_Click(object sender, EventArgs e)
        {
            var args = new Bundle();
            args.PutInt("ImageResId", Resource.Drawable.banana);
            var f = new Fragment1();
            f.Arguments = args;
            var ft = FragmentManager.BeginTransaction();
            ft.AddToBackStack("Bananas");
            ft.Replace(Resource.Id.scratchPadA, f);
            ft.Commit();
        }
	}
}
