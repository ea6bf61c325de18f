/*
 * Feeds dated GND folders to a GNDDatabase and publishes the transactions it yields. Init reads
 * the root folder from an environment variable, queues folders for the days since the last saved
 * synchronization date, then subscribes to new-folder and synch-required events. Queued paths are
 * consumed one per call of HandleNewFilesEvent, which runs when the shared AutoResetEvent fires
 * and re-signals while paths remain. A synch-required event for GNDData writes the database's data
 * date to a text file, and the next start reads that file to decide how far back to look.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading;
using AlohaRelay.Config;
using AlohaRelay.Model.Dbf.Data;
using AlohaRelay.Model.Messages;
using EventAggregatorModel;
using NLog;

namespace AlohaRelay.Services.GNDService
{
    public class GNDManager : IDisposable
    {
        #region Members

        /// <summary>
        /// Filled by event callbacks and startup, and drained by the worker, so a locked queue is
        /// used.
        /// </summary>
        private readonly LockedQueue<string> pathsQueue;
        private GNDDatabase gndDatabase;
        private IFileExtractor fileExtractor;
        private AutoResetEvent handleNewFilesEvent;
        private static readonly ILogger _logger = LogManager.GetCurrentClassLogger();
        private EventAggregator eventAggregator = EventAggregator.Instance;
        private string mainDirectory;
        /// <summary>
        /// A day folder is queued at startup only when it contains this marker file.
        /// </summary>
        private const string GND_DATA_READY_FILE_NAME = "GNDDBF30.XXX";
        private const string GND_SYNCH_FILE_NAME = "GNDSynch.txt";
        private Subscription<DbfFilesInfo> subscriptionForNewFiles;
        private Subscription<SynchRequiredInfo> subscriptionForSynch;


        #endregion Members

        #region Ctor

        public GNDManager()
        {
            pathsQueue = new LockedQueue<string>();
        }

        #endregion Ctor

        #region IDisposable

        public void Dispose()
        {
            // Both subscriptions are dropped before the database is disposed, so no new event
            // reaches a disposed database.
            eventAggregator.UnSubscribe<DbfFilesInfo>(subscriptionForNewFiles);
            eventAggregator.UnSubscribe<SynchRequiredInfo>(subscriptionForSynch);

            gndDatabase?.Dispose();

            fileExtractor = null;
        }

        #endregion IDisposable
        #region Method

        internal void Init(AutoResetEvent gndSynchronizerReady)
        {
            _logger.Debug("GNDManager initialization");
            // The configuration holds the variable's name; the variable's value is the root of the
            // per-day folders.
            mainDirectory = System.Environment.GetEnvironmentVariable(AlohaRelayConfiguration.Instance.DbfDirEnvVarName);

            if (String.IsNullOrEmpty(mainDirectory))
            {
                throw new ApplicationException("Environment variable value is absent or empty");
            }

            // Must be stored before PreparePastDaysPaths, which signals it when it queues
            // anything.
            handleNewFilesEvent = gndSynchronizerReady;
            PreparePastDaysPaths();

            fileExtractor = new GNDFileExtractor();
            gndDatabase = new GNDDatabase(fileExtractor, AlohaRelayConfiguration.Instance.ForceRelayReceivedOn);


            SubscribeForNewFiles();
            SubscribeForSynch();
        }

        private void SubscribeForNewFiles()
        {
            subscriptionForNewFiles = eventAggregator.Subscribe<DbfFilesInfo>(TryAddDirectory);
        }

        private void TryAddDirectory(DbfFilesInfo dbfFilesInfo)
        {
            // Only the last path segment is checked; folders whose name is not a date in the
            // accepted formats are ignored.
            if (VerifyDirectory(Path.GetFileName(dbfFilesInfo.FilesDictionaryPath)))
            {
                AddDirectoryToProcess(dbfFilesInfo.FilesDictionaryPath);
                // Any accepted folder switches GND on in the shared configuration.
                AlohaRelayConfiguration.Instance.GndEnabled = true;
            }
        }

        /// <summary>
        /// This method verifies that directory name is correct 
        /// </summary>
        /// <param name="directoryName">Directory name to verify</param>
        /// <returns>True if directory name is correct</returns>
        private bool VerifyDirectory(string directoryName)
        {
            string[] formats = { "yyyyMMdd", "yyyyddMM" };
            // Exact parsing with the invariant culture accepts only eight digits in year-month-day
            // or year-day-month order. The parsed value itself is discarded.
            return DateTime.TryParseExact(directoryName, formats, CultureInfo.InvariantCulture, DateTimeStyles.None, out _);
        }

        /// <summary>
        /// This method adds directory name to events queue
        /// </summary>
        /// <param name="filesDictionaryPath">directory name to add to handle queue</param>
        private void AddDirectoryToProcess(string filesDictionaryPath)
        {
            pathsQueue.Enqueue(filesDictionaryPath);
            // If several paths arrive before the worker runs, the AutoResetEvent collapses the
            // signals into one. HandleNewFilesEvent re-signals for the rest.
            handleNewFilesEvent.Set();
        }

        private void SubscribeForSynch()
        {
            subscriptionForSynch = eventAggregator.Subscribe<SynchRequiredInfo>(VerifySynchRequired);
        }

        private void VerifySynchRequired(SynchRequiredInfo synchRequiredInfo)
        {
            // Compares the type's simple name exactly; synch requests for other types are ignored.
            if (String.Equals(synchRequiredInfo.Type.Name, "GNDData", StringComparison.InvariantCulture))
            {
                SynchronizeDataDate();
            }
        }

        /// <summary>
        /// Parse all files from path provided by watcher  and send it to server
        /// </summary>
        public void HandleNewFilesEvent()
        {
            // A wake-up with nothing queued, such as a second Set for one path, reads nothing.
            if (pathsQueue.TryDequeue(out var path) && gndDatabase.ReadData(path))
            {
                _logger.Info("Gnd data succesfully read");
                SendData(gndDatabase.GetDataToSend());
            }

            // Re-arms the event so the worker returns for the next path, handling one folder per
            // wake-up. A path whose read fails has still been dequeued and is not retried.
            if (pathsQueue.Count != 0)
            {
                handleNewFilesEvent.Set();
            }           
        }

        /// <summary>
        /// This method just prepare a data and sends it to server
        /// </summary>
        /// <param name="dataToSend">Transactions got from GND</param>
        private void SendData(List<GNDData> dataToSend)
        {
            _logger.Info("Passing {GndCount} GND transactions to sender", dataToSend.Count);
            // An empty list is logged with a count of zero, and nothing is published.
            if (dataToSend.Any())
            {
                foreach (var transaction in dataToSend)
                {
                    // Each transaction is published as a separate IMessage for whichever
                    // subscriber sends it on.
                    eventAggregator.Publish<IMessage>(transaction);
                }
            }

        }

        private void PreparePastDaysPaths()
        {
            int daysToProcess;

            var lastSynchronizationDateTime = LoadSynchDate();
            if(lastSynchronizationDateTime != DateTime.MinValue)
            {
                // Whole days since the saved date, minus one. A date saved five days and some
                // hours ago gives 5 - 1 = 4, so the loop covers today and the four days before it,
                // five folders. A date saved today gives -1, which starts the loop after now, so
                // nothing is queued.
                daysToProcess = (DateTime.Now - lastSynchronizationDateTime).Days - 1;
                var daysMax = AlohaRelayConfiguration.Instance.GNDRetrieveFilesPastDaysMax;
                // The configured maximum caps the look-back when the saved date is far in the
                // past.
                if (daysToProcess > daysMax)
                {
                    _logger.Warn("Synchronization date too old, retrieving max past days based on config");
                    daysToProcess = daysMax;
                }
            }
            else
            {
                // Without a readable saved date, the configured default number of past days is
                // used.
                daysToProcess = AlohaRelayConfiguration.Instance.GNDRetrieveFilesPastDays;
            }


            DateTime now = DateTime.Now;
            DateTime earlier = now.AddDays(-daysToProcess);

            // Stepping whole days from an exact offset of now lands on now itself, so today's
            // folder is included whenever the count is not negative.
            for (var day = earlier; day <= now; day = day.AddDays(1))
            {
                var directoryName = Path.Combine(mainDirectory, day.ToString("yyyyMMdd"));
                DateTime.ParseExact(Path.GetFileName(directoryName), "yyyyMMdd", CultureInfo.InvariantCulture);
                if (Directory.Exists(directoryName) && File.Exists(Path.Combine(directoryName, GND_DATA_READY_FILE_NAME)))
                {
                    pathsQueue.Enqueue(directoryName);
                    AlohaRelayConfiguration.Instance.GndEnabled = true;
                }
            }

            // Signals once after filling the queue; the worker drains the rest by re-signalling.
            if (pathsQueue.Count != 0)
            {
                handleNewFilesEvent.Set();
            }
        }

        public void SynchronizeDataDate()
        {
            SaveSynchDate(gndDatabase.GetDataDate());
        }

        private static void SaveSynchDate(DateTime synchDate)
        {
            // MinValue means the database reported no date, so the previous file is left as it is.
            if (synchDate != DateTime.MinValue)
            {
                using (var streamWriter = new StreamWriter(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, GND_SYNCH_FILE_NAME)))
                {
                    // Only year-month-day is stored, so the next load sees midnight of that day.
                    streamWriter.Write(synchDate.ToString("yyyy-MM-dd"));
                }
            }
        }

        private static DateTime LoadSynchDate()
        {
            DateTime synchDate = DateTime.MinValue;

            try
            {
                using (var streamReader = new StreamReader(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, GND_SYNCH_FILE_NAME)))
                {
                    // Parsed with the current culture. An unreadable or unparsable file is logged
                    // and treated like a missing one, leaving MinValue.
                    synchDate = DateTime.Parse(streamReader.ReadToEnd());
                }
            }
            catch (FileNotFoundException)
            {
                _logger.Debug("GND synchronization file doesn't exist");
            }
            catch (Exception exception)
            {
                _logger.Warn(exception, "Error during load of GND synchronization date");
            }

            return synchDate;
        }

        #endregion Method
    }
}
