/*
 * Feeds the in-app log panel. At construction it points NLog at a MemoryEventTarget at Debug
 * level, then appends each received event to one static collection capped at 1000 entries. A
 * command empties that collection.
 */
using DorriRen.Application.Models;
using GalaSoft.MvvmLight.Command;
using NLog;
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Input;
using NLog.Config;

namespace DorriRen.UI.ViewModel
{
    public class LogViewerViewModel : Interfaces.ILogViewerViewModel
    {
        private const int LogLimit = 1000;

        public static ObservableCollection<LogEventInfo> LogCollection { get; set; } = new ObservableCollection<LogEventInfo>();
        
        public LogViewerViewModel()
        {
            var target = new MemoryEventTarget();
            target.EventReceived += EventReceived;
            // ConfigureForTargetLogging installs a new NLog configuration that holds only this
            // target, so events at Debug and above go to EventReceived.
            SimpleConfigurator.ConfigureForTargetLogging(target, LogLevel.Debug);
        }

        public ICommand ClearLogCommand
        {
            get
            {
                return new RelayCommand(
                    () =>
                    {
                        LogCollection.Clear();
                    }
                );
            }
        }

        private static void EventReceived(LogEventInfo message)
        {
            // NLog can log from any thread, so the append is marshalled to the application
            // dispatcher. When the collection is full, the oldest entry is dropped first: the
            // 1001st event removes entry 0 and the count stays at 1000.
            System.Windows.Application.Current.Dispatcher.Invoke(() =>
            {
                if (LogCollection.Count >= LogLimit)
                {
                    LogCollection.RemoveAt(0);
                }

                LogCollection.Add(message);
            });
        }
    }
}
