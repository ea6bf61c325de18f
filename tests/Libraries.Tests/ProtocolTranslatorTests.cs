/*
 * Exercises the UDP and TCP listeners and the two TCP senders over loopback, each test on its own
 * free port. Listeners report received data through the PacketReceived event. Tests collect
 * payloads into a blocking collection or a stream and wait with a timeout instead of sleeping.
 * Cases cover a plain send, a message larger than the listener buffer reassembled from the chunks
 * raised, reconnecting after Disconnect or after the peer closes, and the errors for sending
 * before connecting or connecting to a closed port.
 */
using System;
using System.Collections.Concurrent;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using EZProtocolTranslator.Listener;
using EZProtocolTranslator.Sender;
using Xunit;

namespace Libraries.Tests
{
    public class ProtocolTranslatorTests
    {
        internal static int FreePort()
        {
            // Binding to port 0 lets the OS choose an unused port. The probe is stopped before
            // returning so the test's own listener can bind that port.
            var probe = new System.Net.Sockets.TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            var port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            return port;
        }

        private static string Receive(Listener listener, Action send)
        {
            // The collection hands text from the listener's thread to the test thread, which waits
            // at most five seconds.
            var received = new BlockingCollection<string>();
            listener.PacketReceived += (message, sender) => received.Add(Encoding.UTF8.GetString(message));
            // The handler is attached before StartListening so no packet arrives before it is
            // observed.
            listener.StartListening();
            send();
            Assert.True(received.TryTake(out var text, 5000), "nothing received");
            return text;
        }

        [Fact]
        public void UdpListenerRaisesWhatAClientSends()
        {
            var port = FreePort();
            using var listener = new UdpListener(port);
            using var client = new UdpClient();
            Assert.Equal("datagram", Receive(listener, () =>
            {
                // An empty datagram first: the listener goes on receiving after it.
                client.Send(new byte[0], 0, "127.0.0.1", port);
                client.Send(Encoding.UTF8.GetBytes("datagram"), 8, "127.0.0.1", port);
            }));
        }

        [Fact]
        public void TcpListenerRaisesWhatAClientSends()
        {
            var port = FreePort();
            using var listener = new EZProtocolTranslator.Listener.TcpListener(port);
            using var client = new TcpClient();
            Assert.Equal("stream", Receive(listener, () =>
            {
                client.Connect(IPAddress.Loopback, port);
                client.GetStream().Write(Encoding.UTF8.GetBytes("stream"));
            }));
        }

        [Fact]
        public void TcpMessageLargerThanTheListenerBufferArrivesWholeAndInOrder()
        {
            var port = FreePort();
            // About a megabyte of random bytes from a fixed seed. Any loss or reordering shows up
            // as a mismatch, and the data is the same each run.
            var data = new byte[1050000];
            new Random(7).NextBytes(data);
            var received = new System.IO.MemoryStream();
            using var complete = new ManualResetEventSlim();
            using var listener = new EZProtocolTranslator.Listener.TcpListener(port);
            listener.PacketReceived += (message, from) =>
            {
                // The lock covers both the append and the length check, and the final comparison
                // takes the same lock before reading the stream.
                lock (received)
                {
                    received.Write(message);
                    // Completion is signalled once the total received length reaches the sent
                    // length, however many chunks it took.
                    if (received.Length >= data.Length) complete.Set();
                }
            };
            listener.StartListening();
            Assert.True(new TcpSender().ConnectAndSend(new IPEndPoint(IPAddress.Loopback, port), data));
            Assert.True(complete.Wait(10000), "not all received");
            lock (received) Assert.Equal(data, received.ToArray());
        }

        [Fact]
        public void TcpSenderDeliversByConnectAndSendAndByConnectAndSendAtOnce()
        {
            var port = FreePort();
            var target = new IPEndPoint(IPAddress.Loopback, port);
            using var listener = new EZProtocolTranslator.Listener.TcpListener(port);
            using var sender = new TcpSender();
            Assert.Equal("first", Receive(listener, () =>
            {
                // Connect and Send are used separately on one sender here; ConnectAndSend on a
                // fresh sender follows.
                Assert.True(sender.Connect(target));
                Assert.True(sender.Send(Encoding.UTF8.GetBytes("first")));
            }));
            // A second handler collects later messages. The handler added by Receive stays
            // attached but writes to its own collection.
            var received = new BlockingCollection<string>();
            listener.PacketReceived += (message, from) => received.Add(Encoding.UTF8.GetString(message));
            Assert.True(new TcpSender().ConnectAndSend(target, Encoding.UTF8.GetBytes("second")));
            Assert.True(received.TryTake(out var text, 5000));
            Assert.Equal("second", text);

            // The same sender connects again after a Disconnect.
            sender.Disconnect();
            Assert.True(sender.Connect(target));
            Assert.True(sender.Send(Encoding.UTF8.GetBytes("third")));
            Assert.True(received.TryTake(out text, 5000));
            Assert.Equal("third", text);
        }

        [Fact]
        public void TcpClientSenderDelivers()
        {
            var port = FreePort();
            using var listener = new EZProtocolTranslator.Listener.TcpListener(port);
            using var sender = new TcpClientSender();
            Assert.Equal("client", Receive(listener, () =>
            {
                Assert.True(sender.Connect(new IPEndPoint(IPAddress.Loopback, port)));
                Assert.True(sender.Send(Encoding.UTF8.GetBytes("client")));
            }));
        }

        [Fact]
        public void TcpClientSenderReconnectsWhenThePeerHasClosed()
        {
            var server = new System.Net.Sockets.TcpListener(IPAddress.Loopback, FreePort());
            server.Start();
            using var sender = new TcpClientSender();
            Assert.True(sender.Connect((IPEndPoint)server.LocalEndpoint));
            // The server accepts and closes the first connection, and the short sleep lets that
            // close reach the sender before it sends again.
            server.AcceptSocket().Close();
            Thread.Sleep(200);

            // Send still returns true because the sender opens a new connection, which the server
            // sees as a second pending accept.
            Assert.True(sender.Send(Encoding.UTF8.GetBytes("again")));
            // Poll takes microseconds, so this waits up to five seconds for the new connection.
            Assert.True(server.Server.Poll(5000000, SelectMode.SelectRead), "no new connection");
            using var second = server.AcceptSocket();
            var buffer = new byte[5];
            Assert.Equal(5, second.Receive(buffer));
            Assert.Equal("again", Encoding.UTF8.GetString(buffer));
            server.Stop();
        }

        [Fact]
        public void SendBeforeConnectThrowsAndARefusedConnectReturnsFalse()
        {
            // Both senders throw InvalidOperationException when Send comes before Connect. Connect
            // to a port with no listener returns false instead of throwing.
            Assert.Throws<InvalidOperationException>(() => new TcpSender().Send(new byte[1]));
            Assert.Throws<InvalidOperationException>(() => new TcpClientSender().Send(new byte[1]));
            var refused = new IPEndPoint(IPAddress.Loopback, FreePort());
            Assert.False(new TcpSender().Connect(refused));
            Assert.False(new TcpClientSender().Connect(refused));
        }
    }
}
