// Stand-in for the Android API (Mono.Android): only the members the project calls, with plain behaviour.
using System;
using System.Collections.Generic;
using Android.OS;

namespace Android.Content
{
    /// <summary>A request to start an activity: of the app (Component) or of another app (Action, Data, Type, Extras).</summary>
    public class Intent : Java.Lang.Object
    {
        public const string ActionChooser = "android.intent.action.CHOOSER";
        public const string ActionSend = "android.intent.action.SEND";
        public const string ActionSendMultiple = "android.intent.action.SEND_MULTIPLE";
        public const string ActionView = "android.intent.action.VIEW";
        public const string ExtraEmail = "android.intent.extra.EMAIL";
        public const string ExtraIntent = "android.intent.extra.INTENT";
        public const string ExtraStream = "android.intent.extra.STREAM";
        public const string ExtraSubject = "android.intent.extra.SUBJECT";
        public const string ExtraText = "android.intent.extra.TEXT";
        public const string ExtraTitle = "android.intent.extra.TITLE";

        public Intent()
        {
            // Extras is never null in this stub, unlike Android, where it is null until an extra
            // has been added.
            Extras = new Bundle();
        }

        public Intent(string action) : this()
        {
            Action = action;
        }

        public Intent(string action, Android.Net.Uri uri) : this(action)
        {
            Data = uri;
        }

        public Intent(Context packageContext, Type type) : this()
        {
            Component = new ComponentName(packageContext, type);
        }

        public string Action { get; private set; }

        public Android.Net.Uri Data { get; private set; }

        public string Type { get; private set; }

        internal Java.Lang.Object RetainedInstance { get; set; }

        public ComponentName Component { get; private set; }

        public ActivityFlags Flags { get; private set; }

        public Bundle Extras { get; private set; }

        public static Intent CreateChooser(Intent target, string title)
        {
            var chooser = new Intent(ActionChooser);
            chooser.Extras.Put(ExtraIntent, target);
            chooser.Extras.Put(ExtraTitle, title);
            return chooser;
        }

        public Intent AddFlags(ActivityFlags flags)
        {
            Flags |= flags;
            return this;
        }

        public Intent SetAction(string action)
        {
            Action = action;
            return this;
        }

        public Intent SetType(string type)
        {
            // Data is kept in this stub, unlike Android, where SetType clears any data set
            // earlier.
            Type = type;
            return this;
        }

        public Intent SetDataAndType(Android.Net.Uri data, string type)
        {
            Data = data;
            Type = type;
            return this;
        }

        public Intent PutExtra(string name, int value) { Extras.Put(name, value); return this; }

        public Intent PutExtra(string name, string value) { Extras.Put(name, value); return this; }

        public Intent PutExtra(string name, string[] value) { Extras.Put(name, value); return this; }

        public Intent PutExtra(string name, IParcelable value) { Extras.Put(name, value); return this; }

        public Intent PutParcelableArrayListExtra(string name, IList<IParcelable> value) { Extras.Put(name, value); return this; }

        public override string ToString()
        {
            return "Intent { act=" + Action + " dat=" + Data + " typ=" + Type + " cmp=" + Component + " " + Extras + " }";
        }
    }
}
