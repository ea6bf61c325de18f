/*
 * A message passed through the event aggregator that can render itself as XML.
 */
using EventAggregatorModel;
using System.Xml.Linq;

namespace AlohaRelay.Model.Messages
{
    public interface IMessage : IEventAggregatorItem
    {
        XNode ToXml();
        string ToXmlString();

        bool IsSynchRequired();
    }
}
