// Stand-in for the Android API (Mono.Android): only the members the project calls, with plain behaviour.
namespace Java.Lang
{
    public interface ICharSequence : Android.Runtime.IJavaObject
    {
        char CharAt(int index);

        ICharSequence SubSequenceFormatted(int start, int end);
    }
}
