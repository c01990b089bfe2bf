// Stand-in for Prism 4 events (Microsoft.Practices.Prism.Events): only the members the project calls, with working behaviour.
using System;

namespace Microsoft.Practices.Prism.Events
{
    /// <summary>One subscriber of an event.</summary>
    public interface IEventSubscription
    {
        SubscriptionToken SubscriptionToken { get; set; }

        /// <summary>The action that calls the subscriber with the published arguments, or null when the subscriber is gone.</summary>
        Action<object[]> GetExecutionStrategy();
    }
}
