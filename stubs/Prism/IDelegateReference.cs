// Stand-in for Prism 4 events (Microsoft.Practices.Prism.Events): only the members the project calls, with working behaviour.
using System;

namespace Microsoft.Practices.Prism.Events
{
    /// <summary>A delegate held strongly or weakly.</summary>
    public interface IDelegateReference
    {
        /// <summary>The delegate, or null when its target has been collected.</summary>
        Delegate Target { get; }
    }
}
