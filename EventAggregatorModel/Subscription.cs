using System;

namespace EventAggregatorModel
{
    /// <summary>
    /// Keeps the hub reachable through EventAggregator, and the hub's list keeps this subscription
    /// alive until it is removed.
    /// </summary>
    public class Subscription<T> : IDisposable where T : IEventAggregatorItem
    {
        public Action<T> Action { get; private set; }
        private readonly EventAggregator eventAggregator;
        private bool isDisposed = false;


        public Subscription(Action<T> action, EventAggregator eventAggregator)
        {
            this.Action = action;
            this.eventAggregator = eventAggregator;
        }
        /// <summary>
        /// Finalizer to make sure the resources get disposed in case the consumer of this library does not use the using statement
        /// </summary>
        ~Subscription()
        {
            // The finalizer only runs once nothing references the subscription, which means it has
            // already left the hub's list.
            if (!isDisposed)
            {
                Dispose();
            }
        }

        // Implement IDisposable.
        public void Dispose()
        {
            // Calling Dispose again just repeats a harmless Remove.
            this.eventAggregator.UnSubscribe<T>(this);
            isDisposed = true;
        }
    }
}
