// Stand-in for the Android API (Mono.Android): only the members the project calls, with plain behaviour.
namespace Java.Lang
{
    /// <summary>A Java string: holds a managed string.</summary>
    public sealed class String : Object, ICharSequence
    {
        private readonly string _value;

        public String(string value)
        {
            _value = value;
        }

        public char CharAt(int index)
        {
            return _value[index];
        }

        public ICharSequence SubSequenceFormatted(int start, int end)
        {
            return new String(_value.Substring(start, end - start));
        }

        public override string ToString()
        {
            return _value;
        }
    }
}
