/*
 * Runs the relay: Start subscribes to every IMessage published on the shared event aggregator, and
 * a background thread sends the queued messages as UTF-8 XML over TCP to the chosen controller,
 * retrying until each is sent or the relay stops. Depending on the configuration it also creates a
 * DbfFileWatcher, dictionary and GND workers, and timers for discovery, status exchange and alive
 * messages. _stopping is the one shutdown signal every worker checks, and Dispose sets it first.
 */
using System;
using System.Net;
using System.Text;
using System.Threading;
using AlohaRelay.Config;
using AlohaRelay.Model.Messages;
using AlohaRelay.Services;
using AlohaRelay.Services.GNDService;
using EventAggregatorModel;
using EZProtocolTranslator.Sender;
using NLog;

namespace AlohaRelay
{
    /// <summary>
    /// Creates the relay's parts from the configuration and sets going what it switches on. Every
    /// published message is queued and sent to the controller; Dispose stops what Start made.
    /// </summary>
    public class Relay : IDisposable
    {
        public const string ServiceName = "AlohaSpyRelay";

        private static readonly ILogger _logger = LogManager.GetCurrentClassLogger();
        private static AlohaRelayConfiguration Config => AlohaRelayConfiguration.Instance;

        private readonly EventAggregator _eventAggregator = EventAggregator.Instance;
        private readonly LockedQueue<IMessage> _queue = new LockedQueue<IMessage>();
        /// <summary>
        /// Auto-reset, so each Set wakes the waiting sender once; Enqueue sets it after every
        /// message it adds.
        /// </summary>
        private readonly AutoResetEvent _messageQueued = new AutoResetEvent(false);
        /// <summary>
        /// Manual-reset, so once set it stays set and every worker loop and retry wait sees it.
        /// </summary>
        private readonly ManualResetEvent _stopping = new ManualResetEvent(false);
        private readonly TcpSender _sender = new TcpSender();

        private Subscription<IMessage> _subscriptionForMessages;
        private DbfFileWatcher _watcher;
        private AlohaDbfService _dbfService;
        private GNDManager _gndManager;
        private Timer _discoveryTimer;
        private Timer _statusTimer;
        private Timer _aliveTimer;
        /// <summary>
        /// Written by ExchangeStatus and by the DiscoveryFinished handler, and read by the sender
        /// thread in GetTarget.
        /// </summary>
        private IControllerInfo _exchangedController;
        private IControllerInfo _discoveredController;

        public int QueueLength => _queue.Count;

        public void Start()
        {
            _logger.Info("{ServiceName} starting", ServiceName);
            // Subscribing and starting the sender come first, so messages published by the parts
            // started below are queued.
            _subscriptionForMessages = _eventAggregator.Subscribe<IMessage>(Enqueue);
            StartWorker(SendQueuedMessages);

            if (System.IO.Directory.Exists(Config.DbfDirPath))
            {
                _watcher = new DbfFileWatcher(Config.DbfDirPath, "*.*");
            }

            if (Config.ReadDictionaryFiles)
            {
                // Created signalled, so the worker sends the dictionaries once at start; after
                // that it runs each time the handle given to Init is set.
                var dictionariesReady = new AutoResetEvent(true);
                _dbfService = new AlohaDbfService(Config.UpdateDictionariesIntervalMinutes);
                _dbfService.Init(dictionariesReady);
                StartWorker(() => WaitAndRun(dictionariesReady, _dbfService.SendDictionariesToController));
            }

            if (Config.ReadGNDFiles)
            {
                // Starts unsignalled, so HandleNewFilesEvent runs only once the handle given to
                // Init is set.
                var gndReady = new AutoResetEvent(false);
                _gndManager = new GNDManager();
                try
                {
                    _gndManager.Init(gndReady);
                    StartWorker(() => WaitAndRun(gndReady, _gndManager.HandleNewFilesEvent));
                }
                catch (ApplicationException ex)
                {
                    // No GND worker is started, and the relay goes on without GND files.
                    _logger.Error(ex, "GND files are not read");
                }
            }

            if (Config.NetworkDiscoveryEnabled)
            {
                var discoverer = NetworkDiscovery.GetDiscoverer();
                discoverer.DiscoveryFinished += (sender, e) =>
                {
                    // Only the first result is kept; an empty result leaves the last known
                    // controller.
                    if (discoverer.Result.Length > 0)
                    {
                        _discoveredController = discoverer.Result[0];
                    }
                };
                // A due time of 0 runs discovery at once, then every CheckAddressInterval
                // milliseconds.
                _discoveryTimer = new Timer(state => discoverer.DiscoverNetwork(discoverer.SearchTime, discoverer.ReceiveTimeout), null, 0, Config.CheckAddressInterval);
            }

            if (Config.SupportSystemStatusExchange)
            {
                _statusTimer = new Timer(state => ExchangeStatus(), null, 0, Config.SendAliveInterval);
            }

            if (Config.SupportAliveMessages)
            {
                AliveMessage.Version = Config.ServiceVersion ?? string.Empty;
                AliveMessage.ServiceName = ServiceName;
                // Seconds become milliseconds as a long, so 30 gives 30000; the static fields are
                // set before the first AliveMessage is built.
                _aliveTimer = new Timer(state => _eventAggregator.Publish<IMessage>(new AliveMessage()), null, 0, Config.SendAliveMessageInterval * 1000L);
            }
        }

        private void ExchangeStatus()
        {
            // The configuration is reloaded every status period, before the current queue length
            // is reported.
            Config.RefreshConfigProperties();
            var controller = new DCConnector().StatusExchange(_queue.Count);
            if (controller != null)
            {
                _exchangedController = controller;
            }
        }

        private void Enqueue(IMessage message)
        {
            // At the limit the new message is dropped and the queued ones stay; with MaxQueueSize
            // 0 every message is dropped.
            if (_queue.Count >= Config.MaxQueueSize)
            {
                _logger.Warn("Message queue is full ({MaxQueueSize}); {MessageType} dropped", Config.MaxQueueSize, message.GetType().Name);
                return;
            }
            _queue.Enqueue(message);
            _messageQueued.Set();
        }

        /// <summary>
        /// The controller messages go to: the configured recipient, else the one the status exchange
        /// named (when its use is on), else the one discovery found.
        /// </summary>
        private IPEndPoint GetTarget()
        {
            if (Config.DirectTarget != null)
            {
                return Config.DirectTarget;
            }
            var controller = (Config.ExchangedIPUsage ? _exchangedController : null) ?? _discoveredController;
            // No controller, or an address that does not parse, gives null, which keeps the sender
            // retrying; otherwise the address is paired with ForwardPort.
            return controller != null && IPAddress.TryParse(controller.Address, out var address) ? new IPEndPoint(address, Config.ForwardPort) : null;
        }

        private void SendQueuedMessages()
        {
            while (!_stopping.WaitOne(0))
            {
                if (!_queue.TryDequeue(out var message))
                {
                    // Sleeps until a message is queued or stopping is signalled, then loops to
                    // check both.
                    WaitHandle.WaitAny(new WaitHandle[] { _stopping, _messageQueued });
                    continue;
                }

                var data = Encoding.UTF8.GetBytes(message.ToXmlString());
                var target = GetTarget();
                // The target is looked up again before each retry, so a changed recipient or a
                // newly found controller is used; later messages wait until this one is sent.
                while (target == null || !_sender.Connect(target) || !_sender.Send(data))
                {
                    _logger.Warn("Sending {MessageType} to {Target} failed; retrying in {Seconds} s", message.GetType().Name, target, Config.SenderRetryOnErrorIntervalSeconds);
                    // A stop during the retry wait ends the thread without putting the message
                    // back.
                    if (_stopping.WaitOne(TimeSpan.FromSeconds(Config.SenderRetryOnErrorIntervalSeconds)))
                    {
                        return;
                    }
                    target = GetTarget();
                }

                if (message.IsSynchRequired())
                {
                    _eventAggregator.Publish(new SynchRequiredInfo { Type = message.GetType() });
                }
            }
        }

        private void WaitAndRun(WaitHandle ready, Action action)
        {
            // Index 1 means ready was set; index 0 ends the loop, and because stopping is listed
            // first it wins when both are set.
            while (WaitHandle.WaitAny(new[] { _stopping, ready }) == 1)
            {
                try
                {
                    action();
                }
                catch (Exception ex)
                {
                    // The error is logged and swallowed, so the loop keeps waiting for the next
                    // signal.
                    _logger.Error(ex);
                }
            }
        }

        private static void StartWorker(ThreadStart work)
        {
            new Thread(work) { IsBackground = true }.Start();
        }

        public void Dispose()
        {
            _logger.Info("{ServiceName} stopping", ServiceName);
            // Set first so the workers start leaving their loops while the other parts are
            // disposed.
            _stopping.Set();
            _discoveryTimer?.Dispose();
            _statusTimer?.Dispose();
            _aliveTimer?.Dispose();
            _watcher?.Dispose();
            _dbfService?.Dispose();
            _gndManager?.Dispose();
            _subscriptionForMessages?.Dispose();
            _sender.Dispose();
        }
    }
}
