/*
 * Checks the shared EventAggregator singleton. A published message reaches only the handlers
 * subscribed to its type, and both UnSubscribe and disposing the returned Subscription remove a
 * handler. Each test removes what it subscribed, so later tests on the same instance find no
 * leftover handlers.
 */
using System.Collections.Generic;
using EventAggregatorModel;
using Xunit;

namespace Libraries.Tests
{
    public class EventAggregatorTests
    {
        private class FirstMessage : IEventAggregatorItem { public int Value; }
        private class SecondMessage : IEventAggregatorItem { }

        [Fact]
        public void PublishReachesOnlyTheSubscribersOfItsTypeUntilTheyLeave()
        {
            var hub = EventAggregator.Instance;
            var seen = new List<string>();
            var a = hub.Subscribe<FirstMessage>(m => seen.Add("a" + m.Value));
            var b = hub.Subscribe<FirstMessage>(m => seen.Add("b" + m.Value));
            var other = hub.Subscribe<SecondMessage>(m => seen.Add("second"));

            hub.Publish(new FirstMessage { Value = 1 });
            hub.UnSubscribe(a);
            hub.Publish(new FirstMessage { Value = 2 });
            b.Dispose();
            hub.Publish(new FirstMessage { Value = 3 });
            other.Dispose();

            // a stops after the first publish and b after the second, and the SecondMessage
            // handler never runs.
            Assert.Equal(new[] { "a1", "b1", "b2" }, seen);
        }

        [Fact]
        public void UnsubscribingInsideAHandlerDuringPublishIsSafe()
        {
            var hub = EventAggregator.Instance;
            var count = 0;
            Subscription<SecondMessage> self = null;
            // Subscribe returns before any publish, so self is already assigned when the handler
            // first runs.
            self = hub.Subscribe<SecondMessage>(m => { count++; hub.UnSubscribe(self); });
            var next = hub.Subscribe<SecondMessage>(m => count++);

            hub.Publish(new SecondMessage());
            hub.Publish(new SecondMessage());
            next.Dispose();

            // The first publish runs both handlers (count 2) even though the first removes itself
            // mid-publish. The second publish runs only next (count 3).
            Assert.Equal(3, count);
        }
    }
}
