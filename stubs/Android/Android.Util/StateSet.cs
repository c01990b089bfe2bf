// Stand-in for the Android API (Mono.Android): only the members the project calls, with plain behaviour.
using System.Collections.Generic;

namespace Android.Util
{
    public static class StateSet
    {
        public static readonly IList<int> WildCard = new int[0];
    }
}
