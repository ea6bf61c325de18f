/*
 * Watches a directory and its subdirectories for new files matching the filter and publishes a
 * DbfFilesInfo event through the shared event aggregator. Only creation is handled, so the wider
 * notify filter raises nothing else here. Watching starts as soon as the constructor runs.
 */
using System.IO;
using EventAggregatorModel;
using NLog;

namespace AlohaRelay.Services
{
    class DbfFileWatcher:FileSystemWatcher
    {
        private readonly EventAggregator _eventAggregator = EventAggregator.Instance;
        private ILogger _logger = LogManager.GetCurrentClassLogger();

        public DbfFileWatcher(string inDirectoryPath, string inFilter)
            : base(inDirectoryPath, inFilter)
        {
            InitializeWatcher();
        }

        void InitializeWatcher()
        {
            IncludeSubdirectories = true;
            NotifyFilter = NotifyFilters.FileName | NotifyFilters.DirectoryName |
                           NotifyFilters.Attributes | NotifyFilters.Size |
                           NotifyFilters.LastWrite |
                           NotifyFilters.LastAccess | NotifyFilters.CreationTime |
                           NotifyFilters.Security;
            EnableRaisingEvents = true;
            Created += FileCreated;
        }

        void FileCreated(object source, FileSystemEventArgs eventArgs)
        {
            // Publishes the directory holding the new file, not the file itself, which may be a
            // subdirectory of the watched path.
            _eventAggregator.Publish(new DbfFilesInfo(System.IO.Path.GetDirectoryName(eventArgs.FullPath)));
            _logger.Debug("New file creation noticed File name: {FileName}", eventArgs.Name);
        }
    }
}
