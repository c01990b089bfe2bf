// Stand-in for the Android API (Mono.Android): only the members the project calls, with plain behaviour.
using System;

namespace Android.Content
{
    /// <summary>An activity class of the app.</summary>
    public sealed class ComponentName : Java.Lang.Object
    {
        public ComponentName(Context pkg, Type cls)
        {
            ClassName = cls.AssemblyQualifiedName;
        }

        public string ClassName { get; private set; }

        public override string ToString()
        {
            return ClassName;
        }
    }
}
