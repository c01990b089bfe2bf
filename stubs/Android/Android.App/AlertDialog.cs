// Stand-in for the Android API (Mono.Android): only the members the project calls, with plain behaviour.
using System;
using System.Collections.Generic;
using Android.Content;
using Android.OS;
using Android.Views;
using Android.Widget;

namespace Android.App
{
    /// <summary>
    /// A dialog of a title, a message, a view or a list of items, and up to three buttons (ids android:id/button1..3 for
    /// positive, negative, neutral): a button calls its handler, then dismisses the dialog; a list item calls the items' handler.
    /// </summary>
    public class AlertDialog : Dialog
    {
        private readonly Dictionary<int, KeyValuePair<string, EventHandler<DialogClickEventArgs>>> _buttons =
            new Dictionary<int, KeyValuePair<string, EventHandler<DialogClickEventArgs>>>();
        private string _message;
        private View _view;
        private string[] _items;
        private int _checkedItem = -1;
        private EventHandler<DialogClickEventArgs> _itemsHandler;

        protected AlertDialog(Context context) : base(context)
        {
        }

        public int IconId { get; private set; }

        public void SetMessage(string message)
        {
            _message = message;
            var text = FindViewById<TextView>(Android.Resource.Id.Message);
            if (text != null)
            {
                text.Text = message;
                text.Visibility = ViewStates.Visible;
            }
        }

        public void SetIcon(int resId)
        {
            // The id is only recorded, and the content built in OnCreate shows no icon, unlike
            // Android, which shows it beside the title.
            IconId = resId;
        }

        public void SetView(View view)
        {
            _view = view;
        }

        public void SetButton(int whichButton, string text, EventHandler<DialogClickEventArgs> handler)
        {
            _buttons[whichButton] = new KeyValuePair<string, EventHandler<DialogClickEventArgs>>(text, handler);
        }

        public Button GetButton(int whichButton)
        {
            return FindViewById<Button>(ButtonId(whichButton));
        }

        private static int ButtonId(int whichButton)
        {
            return Android.Resource.Id.Button1 - 1 - whichButton;
        }

        protected override void OnCreate(Bundle savedInstanceState)
        {
            var root = new LinearLayout(Context);
            if (Title != null)
                root.AddView(new TextView(Context) { Id = Android.Resource.Id.Title, Text = Title });
            // The message view is there (hidden while there is no message) for a message set after the dialog is shown.
            root.AddView(new TextView(Context) { Id = Android.Resource.Id.Message, Text = _message, Visibility = _message != null ? ViewStates.Visible : ViewStates.Gone });
            if (_view != null)
                root.AddView(_view);
            if (_items != null)
            {
                var list = new ListView(Context) { Id = Android.Resource.Id.List, ChoiceMode = ChoiceMode.Single };
                list.Adapter = new ArrayAdapter<string>(Context, Android.Resource.Layout.SimpleListItemSingleChoice, _items);
                list.SetItemChecked(_checkedItem, true);
                // A null items handler is still called here when an item is clicked, whereas
                // Android sets no item listener when the handler is null.
                list.ItemClick += (s, e) => _itemsHandler(this, new DialogClickEventArgs(e.Position));
                root.AddView(list);
            }
            foreach (var b in _buttons)
            {
                var button = new Button(Context) { Id = ButtonId(b.Key), Text = b.Value.Key };
                int which = b.Key;
                var handler = b.Value.Value;
                button.SetOnClickListener(new ButtonListener(() =>
                {
                    if (handler != null)
                        handler(this, new DialogClickEventArgs(which));
                    Dismiss();
                }));
                root.AddView(button);
            }
            SetContentView(root);
        }

        private sealed class ButtonListener : Java.Lang.Object, View.IOnClickListener
        {
            private readonly Action _click;

            public ButtonListener(Action click)
            {
                _click = click;
            }

            public void OnClick(View v)
            {
                _click();
            }
        }

        public class Builder : Java.Lang.Object
        {
            private readonly AlertDialog _dialog;

            public Builder(Context context)
            {
                _dialog = new AlertDialog(context);
            }

            public Builder SetTitle(string title) { _dialog.SetTitle(title); return this; }

            public Builder SetMessage(string message) { _dialog.SetMessage(message); return this; }

            public Builder SetIcon(int iconId) { _dialog.SetIcon(iconId); return this; }

            public Builder SetView(View view) { _dialog.SetView(view); return this; }

            public Builder SetCancelable(bool cancelable) { _dialog.SetCancelable(cancelable); return this; }

            public Builder SetPositiveButton(string text, EventHandler<DialogClickEventArgs> handler)
            {
                _dialog.SetButton((int)DialogButtonType.Positive, text, handler);
                return this;
            }

            public Builder SetNegativeButton(string text, EventHandler<DialogClickEventArgs> handler)
            {
                _dialog.SetButton((int)DialogButtonType.Negative, text, handler);
                return this;
            }

            public Builder SetNeutralButton(string text, EventHandler<DialogClickEventArgs> handler)
            {
                _dialog.SetButton((int)DialogButtonType.Neutral, text, handler);
                return this;
            }

            public Builder SetSingleChoiceItems(string[] items, int checkedItem, EventHandler<DialogClickEventArgs> handler)
            {
                _dialog._items = items;
                _dialog._checkedItem = checkedItem;
                _dialog._itemsHandler = handler;
                return this;
            }

            public AlertDialog Create()
            {
                // Each call returns the one dialog this builder has been filling in, whereas
                // Android's create builds a new AlertDialog each time.
                return _dialog;
            }
        }
    }
}
