/*
 * Runs a whole Relay against a loopback TCP Receiver listening on the forward port. Each test
 * restarts the configuration with a fresh free port and starts the relay. It then waits until the
 * receiver's accumulated text holds enough copies of a message's XML. The tests cover the path
 * from DBF folder to controller, alive messages when no DBF folder is set, the queue limit with a
 * refused send retried, and reconnecting after the controller restarts.
 */
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using AlohaRelay.Model.Messages;
using EventAggregatorModel;
using Hosts;
using Xunit;

namespace AlohaRelay.Tests
{
    public class RelayTests
    {
        /// <summary>A loopback controller that keeps all it receives.</summary>
        private sealed class Receiver : IDisposable
        {
            /// <summary>
            /// The accept loop runs for the object's lifetime. Each connection is read on its own
            /// task, and text from all connections goes into one buffer under a lock.
            /// </summary>
            private readonly System.Net.Sockets.TcpListener listener;
            private readonly StringBuilder received = new StringBuilder();
            /// <summary>
            /// Accepted clients are kept so Dispose can close them, which makes the relay see its
            /// connection drop.
            /// </summary>
            private readonly System.Collections.Concurrent.ConcurrentBag<TcpClient> clients = new System.Collections.Concurrent.ConcurrentBag<TcpClient>();

            public Receiver(int port)
            {
                listener = new System.Net.Sockets.TcpListener(IPAddress.Loopback, port);
                listener.Start();
                Task.Run(async () =>
                {
                    while (true)
                    {
                        var client = await listener.AcceptTcpClientAsync();
                        clients.Add(client);
                        _ = Task.Run(() =>
                        {
                            var buffer = new byte[65536];
                            int read;
                            try
                            {
                                // Read returns 0 when the peer closes. An IOException from a
                                // closed socket ends the read quietly.
                                while ((read = client.GetStream().Read(buffer, 0, buffer.Length)) > 0)
                                {
                                    lock (received) received.Append(Encoding.UTF8.GetString(buffer, 0, read));
                                }
                            }
                            catch (IOException)
                            {
                            }
                            client.Dispose();
                        });
                    }
                });
            }

            /// <summary>
            /// Counts non-overlapping occurrences from the length lost by removing them. For
            /// example, "&lt;a&gt;&lt;a&gt;" with "&lt;a&gt;" gives (6 - 0) / 3 = 2.
            /// </summary>
            public int Count(string text)
            {
                lock (received)
                {
                    var all = received.ToString();
                    return (all.Length - all.Replace(text, "").Length) / text.Length;
                }
            }

            public bool WaitFor(string text, int count)
            {
                // Polls Count for up to 20 seconds and returns false on timeout.
                return SpinWait.SpinUntil(() => Count(text) >= count, 20000);
            }

            public void Dispose()
            {
                // Stops listening and closes every accepted connection.
                listener.Stop();
                foreach (var client in clients)
                {
                    client.Dispose();
                }
            }
        }

        /// <summary>
        /// Turns off discovery, status exchange, alive messages and dictionary reading, so only
        /// messages the test publishes reach the receiver. It also retries a failed send every
        /// second.
        /// </summary>
        private const string Quiet = "\"networkDiscoveryEnabled\": false, \"supportSystemStatusExchange\": false, \"SupportAliveMessages\": false, \"readDictionaryFiles\": false, \"senderRetryOnErrorIntervalSeconds\": 1";

        [Fact]
        public void TheRelaySendsDictionariesAndChecksToTheControllerTheStatusExchangeNames()
        {
            var root = DbfFixtures.CreateDbfFolder();
            var collectorPort = DbfFixtures.FreePort();
            var forwardPort = DbfFixtures.FreePort();
            // The recipient address is left empty, so the controller address must come from the
            // status exchange with the collector at 127.0.0.1.
            DbfFixtures.RestartConfiguration($"{{ \"forwardPort\": {forwardPort}, \"recipientIpAddress\": \"\", \"readGNDFiles\": true, \"GNDRetrieveFilesPastDays\": 1, \"networkDiscoveryEnabled\": false, \"SupportAliveMessages\": false, \"senderRetryOnErrorIntervalSeconds\": 1 }}", root);
            RelayDataTests.LoadTargets($"http://127.0.0.1:{collectorPort}/");
            using var collector = new DataCollector(collectorPort, "ENCRYPTION_KEY_PLACEHOLDER", "127.0.0.1", "C1");
            using var controller = new Receiver(forwardPort);
            var synchFile = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "GNDSynch.txt");

            using (var relay = new Relay())
            {
                relay.Start();
                // Expects two GNDData, one per check, plus one item-category message and one
                // promotion message.
                Assert.True(controller.WaitFor("</GNDData>", 2));
                Assert.True(controller.WaitFor("</ItemCategoryMessage>", 1));
                Assert.True(controller.WaitFor("</PromotionMessage>", 1));
                Assert.True(SpinWait.SpinUntil(() => File.Exists(synchFile), 5000));
            }
            // Read after the relay is disposed, once the file is known to exist.
            Assert.Equal(DbfFixtures.BusinessDate.ToString("yyyy-MM-dd"), File.ReadAllText(synchFile));
        }

        [Fact]
        public void WithoutTheDbfFolderVariableTheRelayStillSendsAliveMessages()
        {
            var forwardPort = DbfFixtures.FreePort();
            // No DBF folder is given, so IBERDIR is unset even though readGNDFiles is true; alive
            // messages must still arrive.
            DbfFixtures.RestartConfiguration($"{{ \"forwardPort\": {forwardPort}, \"recipientIpAddress\": \"127.0.0.1\", \"readGNDFiles\": true, \"networkDiscoveryEnabled\": false, \"supportSystemStatusExchange\": false, \"readDictionaryFiles\": false }}");
            using var controller = new Receiver(forwardPort);
            using var relay = new Relay();
            relay.Start();
            Assert.True(controller.WaitFor("<AliveMessage", 1));
        }

        [Fact]
        public void AFullQueueDropsMessagesAndARefusedSendIsRetried()
        {
            var forwardPort = DbfFixtures.FreePort();
            // The queue holds at most 2, and nothing listens yet, so every send is refused.
            DbfFixtures.RestartConfiguration($"{{ \"forwardPort\": {forwardPort}, \"recipientIpAddress\": \"127.0.0.1\", \"maxQueueSize\": 2, {Quiet} }}");
            AliveMessage.Version = AliveMessage.ServiceName = "test";
            using var relay = new Relay();
            relay.Start();

            EventAggregator.Instance.Publish<IMessage>(new AliveMessage());
            // The first message leaves the queue while the sender keeps retrying it.
            Assert.True(SpinWait.SpinUntil(() => relay.QueueLength == 0, 5000));
            for (var i = 0; i < 4; i++)
            {
                EventAggregator.Instance.Publish<IMessage>(new AliveMessage());
            }
            // Of the four further messages only two fit; the other two are dropped.
            Assert.Equal(2, relay.QueueLength);

            using var controller = new Receiver(forwardPort);
            // Once a receiver listens, the retried message and the two queued ones arrive: 1 + 2 =
            // 3.
            Assert.True(controller.WaitFor("<AliveMessage", 3));
            // The pause shows that no further copies arrive.
            Thread.Sleep(500);
            Assert.Equal(3, controller.Count("<AliveMessage"));
        }

        [Fact]
        public void TheRelayReconnectsAfterTheControllerRestarts()
        {
            var forwardPort = DbfFixtures.FreePort();
            DbfFixtures.RestartConfiguration($"{{ \"forwardPort\": {forwardPort}, \"recipientIpAddress\": \"127.0.0.1\", {Quiet} }}");
            AliveMessage.Version = AliveMessage.ServiceName = "test";
            using var relay = new Relay();
            relay.Start();

            // Disposing the first receiver closes the relay's connection.
            using (var first = new Receiver(forwardPort))
            {
                EventAggregator.Instance.Publish<IMessage>(new AliveMessage());
                Assert.True(first.WaitFor("<AliveMessage", 1));
            }
            using var second = new Receiver(forwardPort);
            EventAggregator.Instance.Publish<IMessage>(new AliveMessage());
            EventAggregator.Instance.Publish<IMessage>(new AliveMessage());
            // Both later messages reach the new listener on the same port, which shows the relay
            // connected again.
            Assert.True(second.WaitFor("<AliveMessage", 2));
        }
    }
}
