/*
 * Contract for a timed network search that reports whether it is running and raises
 * DiscoveryFinished once its controller results are ready.
 */
using System;

namespace AlohaRelay
{
    public interface INetworkDiscovery
    {
        void DiscoverNetwork(int searchTime, int receiveTimeout);
        bool InProgress { get; }
        IControllerInfo[] Result { get; }
        event EventHandler DiscoveryFinished;
        DateTime ResultTime { get; }
        int SearchTime { get; }
        int ReceiveTimeout { get; }
    }
}
