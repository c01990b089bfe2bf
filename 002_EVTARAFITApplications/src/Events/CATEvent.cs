/*
 * Extends Prism's CompositePresentationEvent so that subscribers are grouped by
 * SubscriptionPrecedence, and so that a handler can stop delivery by setting Handled on the
 * payload. Every Subscribe overload funnels into the five-argument one. That overload lets the
 * base class create the subscription, finds the new subscription by diffing the base Subscriptions
 * against a snapshot, and files it under its precedence in _subscriptionsMap. Publish skips the
 * base dispatch: InternalPublish walks the precedence groups from the highest value to the lowest,
 * prunes dead subscriptions, and invokes each execution strategy until the payload reports
 * Handled.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Practices.Prism.Events;
using EVTARA.FIT.Applications.Events;
using EVTARA.FIT.DotNetCommons.Collections;

namespace EVTARA.FIT.Applications.Events
{
    public class CATEvent<TEventArgs> : CompositePresentationEvent<TEventArgs> where TEventArgs : CATEventArgs
    {

        #region Public method

        /// <summary>
        /// Calls that reach this base override carry no precedence, so their subscriptions are
        /// filed under Normal.
        /// </summary>
        public override SubscriptionToken Subscribe(Action<TEventArgs> action, ThreadOption threadOption, bool keepSubscriberReferenceAlive, Predicate<TEventArgs> filter)
        {
            return Subscribe(action, threadOption, keepSubscriberReferenceAlive, filter, SubscriptionPrecedence.Normal);
        }

        /// <summary>
        /// Defaults to the publisher thread, a weak subscriber reference and no filter.
        /// </summary>
        public SubscriptionToken Subscribe(Action<TEventArgs> action, SubscriptionPrecedence precedence)
        {
            return Subscribe(action, ThreadOption.PublisherThread, false, null, precedence);
        }

        public SubscriptionToken Subscribe(Action<TEventArgs> action, ThreadOption threadOption, SubscriptionPrecedence precedence)
        {
            return Subscribe(action, threadOption, false, null, precedence);
        }

        public SubscriptionToken Subscribe(Action<TEventArgs> action, bool keepSubscriberReferenceAlive, SubscriptionPrecedence precedence)
        {
            return Subscribe(action, ThreadOption.PublisherThread, keepSubscriberReferenceAlive, null, precedence);
        }

        public SubscriptionToken Subscribe(Action<TEventArgs> action,
                                            ThreadOption threadOption,
                                            bool keepSubscriberReferenceAlive,
                                            SubscriptionPrecedence precedence)
        {
            return Subscribe(action, threadOption, keepSubscriberReferenceAlive, null, precedence);
        }

        public SubscriptionToken Subscribe(Action<TEventArgs> action,
                                            ThreadOption threadOption,
                                            bool keepSubscriberReferenceAlive,
                                            Predicate<TEventArgs> filter,
                                            SubscriptionPrecedence precedence)
        {
            // The base call adds one entry to Subscriptions, and the token it returns is what
            // callers later pass to Unsubscribe.
            var token = base.Subscribe(action, threadOption, keepSubscriberReferenceAlive, filter);

            // Clean up _subscriptionsMap in the unlikely event that we are getting leaky references -
            // Events will fail silently in that case, just like anything else would.
            var subscription = Subscriptions.Except(_baseSubscriptions).Single();
            // Single() throws unless exactly one subscription is new relative to the snapshot, so
            // the snapshot must be refreshed after every subscribe; otherwise the next diff would
            // return this subscription again.
            _baseSubscriptions = Subscriptions.ToList();

            // Within one precedence this list keeps insertion order, but PruneAndReturnStrategies
            // hands the subscriptions back in reverse.
            _subscriptionsMap[precedence].Add(subscription);

            return token;
        }


        public override void Unsubscribe(SubscriptionToken token)
        {
            base.Unsubscribe(token);

            // In the unlikely event that our _subscriptionsMap contains an extra subscription reference
            // that base.Subscribe() doesn't (because base.Unsubscribe() removed it), then
            // Prism should have removed the delegate proxy for us after we base.Unsubscribe(), silently
            // rendering our subscription useless. This is equivalent to unsubscribing the event. But
            // we will remove the subscription as well anyhow for cleanliness's sake.

            foreach (var subscriptionList in _subscriptionsMap.Values)
            {
                // Matches by token. Each subscription is added to only one precedence list, so the
                // search stops after the first removal.
                var subscription = subscriptionList.FirstOrDefault(s => s.SubscriptionToken == token);
                if (subscription != null)
                {
                    subscriptionList.Remove(subscription);
                    break;
                }
            }
        }

        public override void Publish(TEventArgs payload)
        {
            InternalPublish(payload);
        }

        #endregion
        #region Protected method

        /// <summary>
        /// Replaces the base dispatch. Example with groups 0 and 2 populated: group 2's handlers
        /// run first, then group 0's. If any handler sets Handled, the method returns at once,
        /// skipping even the rest of group 2.
        /// </summary>
        protected override void InternalPublish(params Object[] arguments)
        {
            // This part's taken from Prism's CompositePresentationEvent.InternalPublish()
            CATEventArgs args = arguments[0] as CATEventArgs;

            // Visits the integer values count-1 down to 0, each cast to SubscriptionPrecedence, so
            // only members whose values fall in that range are published to.
            for (var precedence = Enum.GetValues(typeof(SubscriptionPrecedence)).Length - 1; precedence >= 0; --precedence)
            {
                var key = (SubscriptionPrecedence)precedence;
                if (!_subscriptionsMap.ContainsKey(key))
                {
                    continue;
                }

                foreach (Action<object[]> executionStrategy in PruneAndReturnStrategies(_subscriptionsMap[key]))
                {
                    executionStrategy.Invoke(arguments);

                    // Handled is read after each strategy runs, so a handler can cut off every
                    // handler after it. args is arguments[0], the payload given to Publish.
                    if (args.Handled)
                    {
                        return;
                    }
                }
            }
        }

        #endregion

        #region Private methods

        /// <summary>
        /// Walks the list from its end so that RemoveAt does not shift items not yet visited. As a
        /// result the strategies come back in reverse subscription order, and the newest subscriber
        /// in a precedence runs first. The strategies are copied out so they are invoked after the
        /// lock is released.
        /// </summary>
        private List<Action<object[]>> PruneAndReturnStrategies(List<IEventSubscription> subscriptions)
        {
            var executionStrategies = new List<Action<object[]>>();

            var subscriptionList = subscriptions;
            lock (subscriptionList)
            {
                for (var i = subscriptionList.Count - 1; i >= 0; --i)
                {
                    var listItem = subscriptionList[i];
                    var executionStrategy = listItem.GetExecutionStrategy();

                    // Prism subscriptions return a null strategy once their target is no longer
                    // alive.
                    if (executionStrategy == null)
                    {
                        // Prune stale listeners
                        subscriptionList.RemoveAt(i);
                        continue;
                    }

                    executionStrategies.Add(executionStrategy);
                }
            }

            return executionStrategies;
        }

        #endregion

        #region Private fields

        // Maintain sequential ordering in _subscriptionsMap
        private IEnumerable<IEventSubscription> _baseSubscriptions = Enumerable.Empty<IEventSubscription>();
        /// <summary>
        /// Keyed by precedence, each list holds the base subscriptions created through Subscribe.
        /// InternalPublish reads only this map, never the base Subscriptions.
        /// </summary>
        private IDictionary<SubscriptionPrecedence, List<IEventSubscription>> _subscriptionsMap = new AutoAddDictionary<SubscriptionPrecedence, List<IEventSubscription>>();

        #endregion

    }
}
