// Stand-in for the Android API (Mono.Android): only the members the project calls, with plain behaviour.
namespace Android.Text
{
    /// <summary>Editable text (here without spans).</summary>
    public class SpannableStringBuilder : Java.Lang.Object, IEditable
    {
        private readonly Java.Lang.String _text;

        public SpannableStringBuilder(string text)
        {
            _text = new Java.Lang.String(text);
        }

        public char CharAt(int index)
        {
            return _text.CharAt(index);
        }

        public Java.Lang.ICharSequence SubSequenceFormatted(int start, int end)
        {
            return _text.SubSequenceFormatted(start, end);
        }

        public override string ToString()
        {
            return _text.ToString();
        }
    }
}
