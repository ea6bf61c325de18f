using System;
using System.Collections.Generic;
using System.Linq;

namespace EventAggregatorModel
{
    public class EventAggregator
    {
        /// <summary>
        /// Keyed by the exact message type T; each list holds only Subscription&lt;T&gt; for that
        /// key, which the Cast in Publish relies on.
        /// </summary>
        private Dictionary<Type, System.Collections.IList> subscribers;
        /// <summary>
        /// Very important to have it as a singleton
        /// </summary>
        private EventAggregator()
        {
            subscribers = new Dictionary<Type, System.Collections.IList>();
        }
        private static object syncRoot = new Object();
        /// <summary>
        /// Volatile so a thread reading outside the lock sees a fully constructed instance.
        /// </summary>
        private static volatile EventAggregator instance;
        public static EventAggregator Instance
        {
            get
            {
                // Double-checked locking: the outer check skips the lock once created, the inner
                // one stops two threads that both saw null from building two hubs.
                if (instance == null)
                {
                    lock (syncRoot)
                    {
                        if (instance == null)
                        {
                            instance = new EventAggregator();
                        }
                    }
                }
                return instance;
            }
        }

        #region Public members
        /// <summary>
        /// Executes any subscribed action based on the type of T
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="message"></param>
        public void Publish<T>(T message) where T : IEventAggregatorItem
        {
            // Lookup uses the static type T, so publishing a derived message as its base type
            // reaches only base-type subscribers.
            var t = typeof(T);
            if (subscribers.ContainsKey(t))
            {
                // The iteration through a copied collection fixes the Unsubscribe bug where you cannot modifyt the collection at the same time as iterating
                foreach (var subscription in new System.Collections.Generic.List<Subscription<T>>(subscribers[t].Cast<Subscription<T>>()))
                {
                    // A handler that throws stops delivery to the remaining subscribers and
                    // propagates to the publisher.
                    subscription.Action(message);
                }
            }
        }
        /// <summary>
        /// Subscribes an action of T on a message passed to the Publish method
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="action"></param>
        /// <returns></returns>
        public Subscription<T> Subscribe<T>(Action<T> action) where T : IEventAggregatorItem
        {
            var t = typeof(T);
            var subscription = new Subscription<T>(action, this);

            System.Collections.IList actions;
            // An empty list stays in the dictionary after its last unsubscribe, so Publish then
            // simply loops zero times.
            if (!subscribers.TryGetValue(t, out actions))
            {
                actions = new System.Collections.Generic.List<Subscription<T>>();
                actions.Add(subscription);
                subscribers.Add(t, actions);
            }
            else
            {
                actions.Add(subscription);
            }
            return subscription;
        }
        /// <summary>
        /// Removes an already subscribed Action of T from the subscriber list
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="subscription"></param>
        public void UnSubscribe<T>(Subscription<T> subscription) where T : IEventAggregatorItem
        {
            var t = typeof(T);
            if (subscribers.ContainsKey(t))
            {
                // Removing a subscription not in the list, or removing it twice, does nothing.
                subscribers[t].Remove(subscription);
            }
        }
        #endregion
    }
}
