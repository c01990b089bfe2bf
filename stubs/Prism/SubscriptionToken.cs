// Stand-in for Prism 4 events (Microsoft.Practices.Prism.Events): only the members the project calls, with working behaviour.
using System;

namespace Microsoft.Practices.Prism.Events
{
    /// <summary>Identifies one subscription; disposing it unsubscribes it.</summary>
    public class SubscriptionToken : IDisposable
    {
        private Action<SubscriptionToken> _unsubscribe;

        public SubscriptionToken(Action<SubscriptionToken> unsubscribe)
        {
            _unsubscribe = unsubscribe;
        }

        public void Dispose()
        {
            var unsubscribe = _unsubscribe;
            _unsubscribe = null;
            if (unsubscribe != null)
            {
                unsubscribe(this);
            }
        }
    }
}
