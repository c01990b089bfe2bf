// Stand-in for the Android API (Mono.Android): only the members the project calls, with plain behaviour.
namespace Android
{
    /// <summary>The framework's resource ids that the project names (values as in framework-res.apk).</summary>
    public sealed class Resource
    {
        public sealed class Attribute
        {
            public const int StateEnabled = 0x0101009e;
            public const int StatePressed = 0x010100a7;
        }

        public sealed class Id
        {
            public const int Content = 0x01020002;
            public const int List = 0x0102000a;
            public const int Message = 0x0102000b;
            public const int Text1 = 0x01020014;
            public const int Title = 0x01020016;
            public const int Button1 = 0x01020019;
            public const int Button2 = 0x0102001a;
            public const int Button3 = 0x0102001b;
        }

        public sealed class Layout
        {
            public const int SimpleSpinnerItem = 0x01090008;
            public const int SimpleSpinnerDropDownItem = 0x01090009;
            public const int SimpleListItemSingleChoice = 0x0109000f;
            public const int SimpleSelectableListItem = 0x01090015;
            public const int SimpleListItemActivated1 = 0x01090016;
        }
    }
}
