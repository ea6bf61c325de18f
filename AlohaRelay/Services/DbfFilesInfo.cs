/*
 * Event message carrying the directory where the watcher saw a new file appear.
 */
using EventAggregatorModel;

namespace AlohaRelay.Services
{
    class DbfFilesInfo : IEventAggregatorItem
    {
        public DbfFilesInfo(string path)
        {
            FilesDictionaryPath = path;
        }
        public string FilesDictionaryPath { get; }
    }
}
