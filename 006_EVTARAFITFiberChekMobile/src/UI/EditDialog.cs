/*
 * Builds an alert dialog around a text field prefilled with the value in invariant format. OK
 * parses the text and passes the number to the callback; Cancel just closes.
 */
using System;
using Android.App;
using Android.OS;
using Android.Widget;
using EVTARA.FIT.DotNetCommons;

namespace EVTARA.FIT.FiberChek.Mobile.UI
{
    /// <summary>
    /// Lets the user edit a whole number; OK hands the number typed to the action.
    /// </summary>
    public class EditDialog : FCMDialog
    {
        private readonly int _value;
        private readonly string _title;
        private readonly int _iconResId;
        private readonly Action<int> _valueEditedAction;
        private EditText _editText;

        public EditDialog(int value, string title, int iconResId, Action<int> valueEditedAction)
        {
            _value = value;
            _title = title;
            _iconResId = iconResId;
            _valueEditedAction = valueEditedAction;
        }

        protected override Dialog CreateDialog(Bundle savedInstanceState)
        {
            // The fixed Id gives the field an identity for Android's saving of view state.
            _editText = new EditText(Activity) { Id = Resource.Id.EditDialog_value, Text = _value.ToInvariantString() };
            var bldr = new AlertDialog.Builder(Activity);
            bldr.SetTitle(_title);
            bldr.SetIcon(_iconResId);
            bldr.SetView(_editText);
            bldr.SetNegativeButton("Cancel".Localize(), (o, e) => Dismiss());
            bldr.SetPositiveButton("OK".Localize(), (o, e) =>
            {
                int value;
                // Text that does not parse, such as empty text, "12a" or a number beyond int's
                // range, skips the callback, but the dialog still closes.
                if (int.TryParse(_editText.Text, out value))
                    _valueEditedAction(value);
                Dismiss();
            });
            return bldr.Create();
        }
    }
}
