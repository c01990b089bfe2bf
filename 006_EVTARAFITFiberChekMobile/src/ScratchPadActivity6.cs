/*
 * An activity that loads the MainPage layout, makes its toolbar the action bar, and wires three
 * buttons. Two buttons toggle the enabled and pressed states of an image whose drawable is a
 * StateListDrawable, so the picture follows those states. The third button logs three text views'
 * sizes and the display densities to the console. Each handler looks its views up again on every
 * click instead of keeping references.
 */
using Android.App;
using Android.Content;
using Android.Runtime;
using Android.Views;
using Android.Widget;
using Android.OS;
using Android.Graphics.Drawables;
using Android.Util;
using System.Linq;
using Android.Support.V7.Widget;
using Android.Support.V7.App;  // Main new wrapper for action bar support and Google's Material Design
using Button = Android.Widget.Button;
using View = Android.Views.View;

namespace EVTARA.FIT.FiberChek.Mobile 
{
	[Activity (Label = "Scratch Pad 6", Icon = "@drawable/fcm_logo", Theme = "@style/MyTheme")]
	public class ScratchPadActivity6 : AppCompatActivity
	{
        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            // The toolbar can only be found after SetContentView, because before that there is no
            // layout to search.
            SetContentView(Resource.Layout.MainPage);
            var toolbar = FindViewById<Android.Support.V7.Widget.Toolbar>(Resource.Id.toolbar);
            SetSupportActionBar(toolbar);

            {
                var btn = FindViewById<Android.Widget.Button>(Resource.Id.button1);
                btn.Click += Btn1_Click;
                var btn2 = FindViewById<Android.Widget.Button>(Resource.Id.button2);
                btn2.Click += Btn2_Click;

                {
                    var imgView1 = FindViewById<Android.Widget.ImageView>(Resource.Id.imageView1);

                    // A StateListDrawable shows the first added entry whose state set matches the
                    // view's current states, so order matters: a view that is both pressed and
                    // disabled shows the pressed image.
                    var dstate = new Android.Graphics.Drawables.StateListDrawable();

                    dstate.AddState(new int[] { Android.Resource.Attribute.StatePressed }, Resources.GetDrawable(Resource.Drawable.btn_add_disable));
                    // A negated attribute id matches when that state is absent, so this entry
                    // applies while the view is disabled.
                    dstate.AddState(new int[] { -Android.Resource.Attribute.StateEnabled }, Resources.GetDrawable(Resource.Drawable.btn_add_disable_empty));
                    // The wildcard state set matches any state, so as the last entry it is the
                    // default; added earlier, it would shadow the entries after it.
                    dstate.AddState(StateSet.WildCard.ToArray(), Resources.GetDrawable(Resource.Drawable.list_header_in));

                    imgView1.SetImageDrawable(dstate);
                }

                var btn3 = FindViewById<Android.Widget.Button>(Resource.Id.button3);
                btn3.Click += Btn3_Click;
            }

        }

        void Btn1_Click(object sender, System.EventArgs e) {
            var imgView1 = FindViewById<Android.Widget.ImageView>(Resource.Id.imageView1) as View;
            // Toggling Enabled changes the drawable state, so the image switches between the
            // disabled entry and the default unless it is also pressed.
            imgView1.Enabled = !imgView1.Enabled;
        }

        void Btn2_Click(object sender, System.EventArgs e) {
            var imgView1 = FindViewById<Android.Widget.ImageView>(Resource.Id.imageView1) as View;
            // Pressed is set in code, not by touch, so the pressed image stays until this button
            // is clicked again.
            imgView1.Pressed = !imgView1.Pressed;
        }

        void Btn3_Click(object sender, System.EventArgs e) {
            var tv1 = FindViewById<Android.Widget.TextView>(Resource.Id.textView1);
            var tv2 = FindViewById<Android.Widget.TextView>(Resource.Id.textView2);
            var tv3 = FindViewById<Android.Widget.TextView>(Resource.Id.textView3);
            // TextSize is in pixels; with the densities logged below, an sp size can be checked,
            // e.g. 14sp at ScaledDensity 2 reads 28.
            System.Console.WriteLine(">>> textView1.TextSize " + tv1.TextSize);
            System.Console.WriteLine(">>> textView2.TextSize " + tv2.TextSize);
            System.Console.WriteLine(">>> textView3.TextSize " + tv3.TextSize);
            System.Console.WriteLine(">>> DisplayMetrics.ScaledDensity " + Resources.DisplayMetrics.ScaledDensity);
            System.Console.WriteLine(">>> DisplayMetrics.Density " + Resources.DisplayMetrics.Density);
        }
	}
}
