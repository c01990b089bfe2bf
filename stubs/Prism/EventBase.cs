// Stand-in for Prism 4 events (Microsoft.Practices.Prism.Events): only the members the project calls, with working behaviour.
using System;
using System.Collections.Generic;
using System.Linq;

namespace Microsoft.Practices.Prism.Events
{
    /// <summary>Keeps an event's subscriptions and calls them when it is published.</summary>
    public abstract class EventBase
    {
        private readonly List<IEventSubscription> _subscriptions = new List<IEventSubscription>();

        protected ICollection<IEventSubscription> Subscriptions
        {
            get { return _subscriptions; }
        }

        protected virtual SubscriptionToken InternalSubscribe(IEventSubscription eventSubscription)
        {
            // A null subscription fails here with a NullReferenceException in this stub, unlike
            // Prism, whose InternalSubscribe checks its argument first and throws
            // ArgumentNullException.
            eventSubscription.SubscriptionToken = new SubscriptionToken(Unsubscribe);
            lock (Subscriptions)
            {
                Subscriptions.Add(eventSubscription);
            }
            return eventSubscription.SubscriptionToken;
        }

        protected virtual void InternalPublish(params object[] arguments)
        {
            var executionStrategies = new List<Action<object[]>>();
            lock (Subscriptions)
            {
                foreach (var subscription in _subscriptions.ToList())
                {
                    var executionStrategy = subscription.GetExecutionStrategy();
                    if (executionStrategy == null)
                    {
                        // The subscriber is gone
                        _subscriptions.Remove(subscription);
                    }
                    else
                    {
                        executionStrategies.Add(executionStrategy);
                    }
                }
            }

            foreach (var executionStrategy in executionStrategies)
            {
                executionStrategy(arguments);
            }
        }

        public virtual void Unsubscribe(SubscriptionToken token)
        {
            lock (Subscriptions)
            {
                _subscriptions.RemoveAll(s => s.SubscriptionToken == token);
            }
        }
    }
}
