// Stand-in for the controller: prints each message the relay sends to its forward port, and answers
// network discovery on its UDP discovery port with <DATA StoreID=".."/> sent to the asker's port 9051.
using System;
using System.Net;
using System.Net.Sockets;
using System.Text;
using EZProtocolTranslator.Listener;

namespace Hosts
{
    public class Controller : IDisposable
    {
        private readonly EZProtocolTranslator.Listener.TcpListener forward;
        private readonly UdpListener discovery;

        public Controller(int forwardPort, int discoveryPort, string storeId)
        {
            forward = new EZProtocolTranslator.Listener.TcpListener(forwardPort);
            forward.PacketReceived += (message, sender) => Console.WriteLine(Encoding.UTF8.GetString(message));
            forward.StartListening();

            discovery = new UdpListener(discoveryPort);
            discovery.PacketReceived += (message, sender) =>
            {
                var answer = Encoding.ASCII.GetBytes("<DATA StoreID=\"" + storeId + "\"/>");
                using (var client = new UdpClient())
                {
                    client.Send(answer, answer.Length, new IPEndPoint(sender.Address, 9051));
                }
            };
            discovery.StartListening();
        }

        public void Dispose()
        {
            forward.Dispose();
            discovery.Dispose();
        }
    }
}
