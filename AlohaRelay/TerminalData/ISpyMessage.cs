/*
 * An IMessage that carries a received SpyMessage together with the sender's endpoint and arrival
 * time.
 */
using AlohaRelay.Model.Messages;
using MessageListener.AlohaSpyTypes;
using System;
using System.Net;

namespace AlohaRelay.TerminalData
{
    public interface ISpyMessage : IMessage
    {
        SpyMessage Value { get; }

        IPEndPoint Sender { get; }

        DateTime ReceivedOn { get; }
    }
}
