// Stand-in for Prism 4 events (Microsoft.Practices.Prism.Events): only the members the project calls, with working behaviour.
using System;

namespace Microsoft.Practices.Prism.Events
{
    /// <summary>A subscriber's action and filter, called on the publisher's thread.</summary>
    internal class EventSubscription<TPayload> : IEventSubscription
    {
        private readonly IDelegateReference _actionReference;
        private readonly IDelegateReference _filterReference;

        /// <summary>
        /// This stub accepts a null filter reference and checks no delegate types, whereas Prism
        /// throws for a null reference or a wrong target type.
        /// </summary>
        public EventSubscription(IDelegateReference actionReference, IDelegateReference filterReference)
        {
            _actionReference = actionReference;
            _filterReference = filterReference;
        }

        public Action<TPayload> Action
        {
            get { return (Action<TPayload>)_actionReference.Target; }
        }

        public SubscriptionToken SubscriptionToken { get; set; }

        public Action<object[]> GetExecutionStrategy()
        {
            Action<TPayload> action = Action;
            Predicate<TPayload> filter = _filterReference == null ? null : (Predicate<TPayload>)_filterReference.Target;
            if (action == null || (_filterReference != null && filter == null))
            {
                return null;
            }

            return arguments =>
            {
                TPayload payload = arguments != null && arguments.Length > 0 && arguments[0] != null ? (TPayload)arguments[0] : default(TPayload);
                if (filter == null || filter(payload))
                {
                    action(payload);
                }
            };
        }
    }
}
