/*
 * Event-aggregator message carrying a settable System.Type value.
 */
using EventAggregatorModel;

namespace AlohaRelay.Services
{
    internal class SynchRequiredInfo : IEventAggregatorItem
    {
        public System.Type Type { get; set; }
    }
}
