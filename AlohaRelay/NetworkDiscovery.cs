/*
 * Finds local controllers by sending a UDP broadcast and collecting the replies. GetDiscoverer
 * hands out one shared instance. DiscoverNetwork starts Worker on a new thread unless a search is
 * already running. Worker listens on port 9051, broadcasts to the configured DiscoveryTarget, and
 * stores replies by sender IP until SearchTime elapses. It then keeps each reply whose XML carries
 * a StoreID, publishes them as Result with ResultTime, clears InProgress and raises
 * DiscoveryFinished.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Timers;
using EZProtocolTranslator.Listener;
using NLog;
using System.Xml;

namespace AlohaRelay
{
    /// <summary>
    /// Pairs a controller's store identifier with the IP address its reply came from; Worker and
    /// DCConnector.StatusExchange both build it.
    /// </summary>
    public class LocalControllerInfo : IControllerInfo
    {
        public string ID { get; set; }

        public string Address { get; set; }

        public override string ToString()
        {
            // Null or empty fields print as "empty", so ID "12" with no address gives "ID: 12,
            // Address: empty".
            return $"ID: {(!string.IsNullOrEmpty(ID) ? ID : "empty")}, Address: {(!string.IsNullOrEmpty(Address) ? Address : "empty")}";
        }
    }

    /// <summary>
    /// Automatic network discoverer object for ControliT instances.
    /// </summary>
    public class NetworkDiscovery : INetworkDiscovery
    {
        /// <summary>
        /// Shared instance, created lazily by GetDiscoverer.
        /// </summary>
        private static NetworkDiscovery _discoverer = null;

        /// <summary>
        /// Raw reply text keyed by sender IP address, cleared at the start of each Worker run.
        /// </summary>
        private readonly Dictionary<string, string> receivedResult = new Dictionary<string, string>();

        /// <summary>
        /// Static flag that keeps Worker's wait loop running until the timer clears it.
        /// </summary>
        private static bool _work;

        private static readonly ILogger _logger = LogManager.GetCurrentClassLogger();

        /// <summary>
        /// One lock guards both singleton creation and whole Worker runs, so two searches never
        /// overlap.
        /// </summary>
        private static readonly object syncRoot = new object();

        public NetworkDiscovery()
        {
            _work = true;
            InProgress = false;

            SearchTime = 15000;
            ReceiveTimeout = 16000;
           
        }

        public bool InProgress { get; private set; }
        public DateTime ResultTime { get; private set; }

        public IControllerInfo[] Result { get; private set; }

        public int SearchTime { get; private set; }

        public int ReceiveTimeout { get; private set; }

        /// <summary>
        /// Starts the network discovery process on a selparated thread.
        /// </summary>
        /// <param name="searchTime">The expected result search time in milliseconds. Optional, default value 15000. This must be less, than receiveTimeOut</param>
        /// <param name="receiveTimeOut">The default result receive timeout. Optional, default value 16000</param>
        public void DiscoverNetwork(int searchTime = 15000, int receiveTimeOut = 16000)
        {
            // A call made while a search runs is ignored, so its times are not applied. InProgress
            // is set before the thread starts, so an immediate second call is also ignored.
            if (!InProgress)
            {
                SearchTime = searchTime;
                ReceiveTimeout = receiveTimeOut;
              
                InProgress = true;
                _work = true;

                var thread = new Thread(Worker);
                thread.Start();
                _logger.Debug("Network Discovery task request for starting");
            }
        }
        
        /// <summary>
        /// Returns the network discovery singleton object. Use this only as an INetwork discoverer object.
        /// </summary>
        /// <returns></returns>
        public static INetworkDiscovery GetDiscoverer()
        {
            // The unlocked test skips the lock once the instance exists. The second test inside
            // the lock stops two threads that both saw null from creating two instances.
            if (_discoverer == null)
            {
                lock (syncRoot)
                {
                    if (_discoverer == null)
                    {
                        _discoverer = new NetworkDiscovery();
                    }
                }
            }

            return _discoverer;
        }

        /// <summary>
        /// Searches the receieved xml for the store id attribute.
        /// </summary>
        /// <param name="text"></param>
        /// <returns></returns>
        private string FindStoreId(string text)
        {
            string id = null;
            
            // Only replies beginning with the DATA element are parsed; anything else yields null
            // and is left out of Result.
            if (text.StartsWith("<DATA"))
            {
                _logger.Debug($"Received text : {text}");

                try
                {
                    var xmlDoc = new XmlDocument();
                    // With no resolver, external resources referenced by the reply are not fetched
                    // while it loads.
                    xmlDoc.XmlResolver = null;
                    xmlDoc.LoadXml(text);

                    var element = xmlDoc.DocumentElement;
                    if (element != null && element.HasAttribute("StoreID"))
                    {
                        id = element.GetAttribute("StoreID");
                    }
                }
                catch (Exception ex)
                {
                    // A malformed reply is logged and gives null, so one bad answer drops only
                    // that sender.
                    _logger.Error($"Local controller info format exception. Message: {ex.Message}");
                }

            }
            return id;
        }

        /// <summary>
        /// Worker method for asynchronous device search.
        /// </summary>
        private void Worker()
        {
            _logger.Info("Network Discovery thread started");
            // locking the thread to prevent same time searching tasks
            lock (syncRoot)
            {
                var resultList = new List<IControllerInfo>();
                // set up listener
                var listener = new UdpListener(9051);
                listener.PacketReceived += Listener_PacketReceived;
                listener.StartListening();
                _logger.Info("Start Listening on port 9051");

                receivedResult.Clear();

                // send Network broadcast message
                using (var client = new UdpClient())
                {
                    var ep = AlohaRelay.Config.AlohaRelayConfiguration.Instance.DiscoveryTarget; // endpoint where server is listening
                    byte[] data = Encoding.ASCII.GetBytes("ezCSNetworkDiscoverXML.Answer me...");
                    
                    // Sending to a broadcast address fails unless the socket allows broadcast.
                    client.EnableBroadcast = true;

                    client.Send(data, data.Length, ep);
                }
                _logger.Info("Message send to all on 9050");

                _work = true;
                // One-shot timer: after SearchTime milliseconds (15000 by default) it clears
                // _work, ending the polling loop below. Replies count only within this window.
                var timer = new System.Timers.Timer()
                {
                    AutoReset = false,
                    Interval = SearchTime
                };

                timer.Elapsed += delegate
                {
                    timer.Stop();
                    _work = false;
                };

                timer.Enabled = true;

                // wait til the list is complete
                while (_work)
                {
                    // Polls every 500 ms, so the search can end up to about half a second after
                    // the timer fires.
                    Thread.Sleep(500);
                }
              
                // The listener is disposed before receivedResult is read, so no reply is added
                // during the loop below.
                listener?.Dispose();
                listener = null;
          
                // sorting the result list
                foreach (var entry in receivedResult)
                {
                    // For example, a reply of <DATA StoreID="7"/> becomes a controller with ID 7
                    // and the sender's address.
                    var id = FindStoreId(entry.Value);
                    if (!string.IsNullOrEmpty(id))
                    {
                        var controllerInfo = new LocalControllerInfo() { ID = id, Address = entry.Key };
                        resultList.Add(controllerInfo);
                        _logger.Info($"Local controller found: {controllerInfo}");
                    }
                }

                Console.WriteLine("Network discovery finished");
                // Result and ResultTime are set before InProgress clears and the event fires, so
                // handlers see the finished search.
                Result = resultList.ToArray();
                _logger.Info($"Discovered IP addresses: {Result.Length}");
              
                ResultTime = DateTime.Now;
                InProgress = false;
                OnDiscoveryFinished();

            }
            _logger.Debug("Network Discovery thread finished");
        }

        /// <summary>
        /// Event handler for the received answer
        /// </summary>
        /// <param name="message"></param>
        /// <param name="sender"></param>
        private void Listener_PacketReceived(byte[] message, IPEndPoint sender)
        {
            string text = Encoding.ASCII.GetString(message); // to see the answer in text format
            string ip = sender.Address.ToString();
            
            // Repeated replies from one address are ignored; the first one is kept.
            if (!receivedResult.ContainsKey(ip))
            {
                receivedResult.Add(ip, text);
            }
        }

        public event EventHandler DiscoveryFinished;

        /// <summary>
        /// Raised on the worker thread while the lock is still held, so a new Worker run waits
        /// until the handlers return.
        /// </summary>
        private void OnDiscoveryFinished()
        {
            DiscoveryFinished?.Invoke(this, EventArgs.Empty);
        }
    }
}
