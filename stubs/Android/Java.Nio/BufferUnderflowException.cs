// Stand-in for the Android API (Mono.Android): only the members the project calls, with plain behaviour.
using System;

namespace Java.Nio
{
    public class BufferUnderflowException : Exception
    {
    }
}
