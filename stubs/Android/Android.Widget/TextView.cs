// Stand-in for the Android API (Mono.Android): only the members the project calls, with plain behaviour.
using System;
using System.Linq;
using Android.Content;
using Android.Graphics;
using Android.Text;
using Android.Util;
using Android.Views;

namespace Android.Widget
{
    /// <summary>
    /// A text view: keeps its text. Setting Text (the host types by setting it) passes it through the input filters,
    /// then raises TextChanged and AfterTextChanged; OnEditorAction raises EditorAction.
    /// </summary>
    public class TextView : View
    {
        private string _text = "";
        private IInputFilter[] _filters = new IInputFilter[0];

        public TextView(Context context) : base(context)
        {
        }

        public TextView(Context context, IAttributeSet attrs) : base(context, attrs)
        {
            var xml = attrs as XmlAttributeSet;
            if (xml != null)
            {
                Text = xml["text"] ?? "";
                Hint = xml["hint"];
            }
        }

        public TextView(Context context, IAttributeSet attrs, int defStyleAttr) : this(context, attrs)
        {
        }

        public TextView(Context context, IAttributeSet attrs, int defStyleAttr, int defStyleRes) : this(context, attrs)
        {
        }

        public event EventHandler<TextChangedEventArgs> TextChanged;

        public event EventHandler<AfterTextChangedEventArgs> AfterTextChanged;

        public event EventHandler<EditorActionEventArgs> EditorAction;

        public virtual string Text
        {
            get { return _text; }
            set
            {
                var text = value ?? "";
                foreach (var filter in _filters)
                {
                    // Each filter gets the old text as dest, replaced from 0 to its end; Android's
                    // setText passes an empty dest with the range 0 to 0.
                    var filtered = filter.FilterFormatted(new Java.Lang.String(text), 0, text.Length, new SpannableStringBuilder(_text), 0, _text.Length);
                    if (filtered != null)
                        text = filtered.ToString();
                }
                var before = _text;
                _text = text;
                if (TextChanged != null)
                    TextChanged(this, new TextChangedEventArgs(text, 0, before.Length, text.Length));
                if (AfterTextChanged != null)
                    AfterTextChanged(this, new AfterTextChangedEventArgs(new SpannableStringBuilder(text)));
            }
        }

        public string Hint { get; set; }

        public Typeface Typeface { get; private set; } = Typeface.Default;

        public TypefaceStyle TypefaceStyle { get; private set; }

        public float TextSize { get; set; }

        public void SetTypeface(Typeface tf, TypefaceStyle style)
        {
            Typeface = tf;
            TypefaceStyle = style;
        }

        /// <summary>
        /// The drawables are ignored here, while Android draws them beside the text.
        /// </summary>
        public void SetCompoundDrawablesWithIntrinsicBounds(int left, int top, int right, int bottom)
        {
        }

        public void SetFilters(IInputFilter[] filters)
        {
            _filters = filters;
        }

        public int MaxWidth { get; private set; }

        public void SetMaxWidth(int maxPixels)
        {
            MaxWidth = maxPixels;
        }

        /// <summary>
        /// The color is dropped and kept nowhere, while Android applies it to the text.
        /// </summary>
        public void SetTextColor(Color color)
        {
        }

        public void SetTextColor(Android.Content.Res.ColorStateList colors)
        {
        }

        /// <summary>The host's press of the keyboard's action key: raises EditorAction.</summary>
        public void OnEditorAction(Android.Views.InputMethods.ImeAction actionCode)
        {
            if (EditorAction != null)
                EditorAction(this, new EditorActionEventArgs(true, actionCode, null));
        }

        public class EditorActionEventArgs : EventArgs
        {
            public EditorActionEventArgs(bool handled, Android.Views.InputMethods.ImeAction actionId, KeyEvent e)
            {
                Handled = handled;
                ActionId = actionId;
                Event = e;
            }

            public Android.Views.InputMethods.ImeAction ActionId { get; private set; }

            public KeyEvent Event { get; private set; }

            public bool Handled { get; set; }
        }
    }
}
