/*
 * Drives the main panel. It loads the picked log file into a full LogModel list and keeps a
 * separate filtered copy that the filter events rebuild. It stores the filtered list in the
 * database. Its inputs are the pick-log-file and filter-logs events, shared with the picker and
 * filter view models. Picking a file enables processing, processing enables saving when rows
 * exist, and a successful save or a clear empties both lists and publishes a null pick.
 * CanProcessData and CanSaveData are set by property name through SetFlags.
 */
using DorriRen.Application.Events.FilterLogs;
using DorriRen.Application.Events.PickLogFile;
using DorriRen.Application.Extensions;
using DorriRen.Application.Logging;
using DorriRen.Application.Models;
using DorriRen.Application.Params;
using DorriRen.Application.Services;
using DorriRen.Domain.Entities;
using DorriRen.UI.Properties;
using DorriRen.UI.ViewModel.Interfaces;
using GalaSoft.MvvmLight.Command;
using System.Collections.ObjectModel;
using System.Windows.Input;

namespace DorriRen.UI.ViewModel
{
    public class MainViewModel : BaseViewModel, IMainViewModel
    {
        private readonly ILogsProcessor _logsProcessor;
        private readonly IFilterLogsEvent _filterLogsEvent;
        private readonly IPickLogFileEvent _pickLogFileEvent;
        private readonly NLog.ILogger _logger = LoggerFactory.Logger;
        /// <summary>
        /// Set by the pick event and nulled after a successful save or a clear. CanProcessData
        /// becomes true only when a non-null model is picked, and ProcessDataCommand reads this
        /// model's Path.
        /// </summary>
        private LogFileModel _logFileModel;
        private ObservableCollection<LogModel> _logs;
        private ObservableCollection<LogModel> _filteredLogs;
        private int _logsCount;
        private bool _canProcessData;
        private bool _canSaveData;
        private bool _overwriteUtcInDatabase;

        public MainViewModel(ILogsProcessor logsProcessor,    
            IFilterLogsEvent filterLogsEvent,          
            IPickLogFileEvent pickLogFileEvent,
            IStatusBarViewModel statusBarViewModel)
        {
            Title = Common.Utils.Utils.ExecutingAssemblyName;
            _logsProcessor = logsProcessor;
            _filterLogsEvent = filterLogsEvent; 
            _pickLogFileEvent = pickLogFileEvent;

            StatusBarViewModel = statusBarViewModel;

            SubscribeEvents();
        }

        #region Public Properties

        public IStatusBarViewModel StatusBarViewModel { get; set; }

        public string MainPanelTitle => "Main Panel";

        public ObservableCollection<LogModel> Logs
        {
            // A null backing field yields a new empty collection on every read rather than a
            // stored one, so items added to that returned instance are not kept.
            get => _logs ?? new ObservableCollection<LogModel>();
            set
            {
                _logs = value;
                RaisePropertyChanged(nameof(Logs));
            }
        }

        public ObservableCollection<LogModel> FilteredLogs
        {
            // Until a list has been assigned here, the filtered view is the full list itself.
            get => _filteredLogs ?? Logs;
            set
            {
                _filteredLogs = value;
                RaisePropertyChanged(nameof(FilteredLogs));
                // Every assignment also refreshes LogsCount from the new list.
                LogsCount = FilteredLogs.Count;
            }
        }

        public int LogsCount
        {
            get => _logsCount;
            set
            {
                _logsCount = value;
                RaisePropertyChanged(nameof(LogsCount));
            }
        }

        public bool CanProcessData 
        {
            get => _canProcessData;
            set
            {
                _canProcessData = value;
                RaisePropertyChanged(nameof(CanProcessData));
            }
        }

        public bool CanSaveData 
        {
            get => _canSaveData;
            set
            {
                _canSaveData = value;
                RaisePropertyChanged(nameof(CanSaveData));
            }
        }

        public bool OverwriteUtcInDatabase
        {
            get => _overwriteUtcInDatabase;
            set
            {
                _overwriteUtcInDatabase = value;
                RaisePropertyChanged(nameof(OverwriteUtcInDatabase));
            }
        }

        #endregion

        #region Commands

        public ICommand ProcessDataCommand
        {
            get
            {
                return new RelayCommand(
                    () =>
                    {
                        // ProcessLogsFile parses the file at the picked path. Logs keeps the full
                        // result and FilteredLogs gets a copy through the Copy extension, so later
                        // filtering can start again from the full list.
                        Logs = new ObservableCollection<LogModel>(
                            _logsProcessor.ProcessLogsFile(_logFileModel.Path)
                        );

                        FilteredLogs = new ObservableCollection<LogModel>(Logs.Copy());

                        LogsCount = FilteredLogs.Count;

                        // Processing can run once per pick: it turns itself off, and it enables
                        // saving only when at least one log was read.
                        SetFlags(
                            Flags.CanProcessData.WithValue(false),
                            Flags.CanSaveData.WithValue(LogsCount > 0)
                        );
                    }
                );
            }
        }

        public ICommand SaveDataToDatabaseCommand
        {
            get
            {
                return new RelayCommand(
                    async () =>
                    {
                        // Both commands are disabled while the await runs, so the same rows cannot
                        // start a second save.
                        SetFlags(
                            Flags.CanProcessData.WithValue(false),
                            Flags.CanSaveData.WithValue(false)
                        );

                        try
                        {
                            // Only the filtered rows are stored, and OverwriteUtcInDatabase is
                            // passed to the processor unchanged.
                            await _logsProcessor.StoreLogsInDatabase(FilteredLogs, OverwriteUtcInDatabase);
                        }
                        catch
                        {
                            // The failure is in the log panel already; the logs stay for another save.
                            SetFlags(Flags.CanSaveData.WithValue(true));
                            return;
                        }

                        // After a successful save, the view goes back to having no file: both
                        // lists are empty, and a null pick is published on the shared event, to
                        // which the picker and this class both subscribe.
                        _logFileModel = null;
                        FilteredLogs = Logs = new ObservableCollection<LogModel>();
                        _pickLogFileEvent.OnPickLogFile(null);
                    }
                );
            }
        }

        public ICommand ClearLogsCommand
        {            
            get
            {
                return new RelayCommand(
                    () =>
                    {
                        SetFlags(
                            Flags.CanProcessData.WithValue(false),
                            Flags.CanSaveData.WithValue(false)
                        );

                        _logFileModel = null;
                        // The chained assignment sets FilteredLogs first, then Logs, to the same
                        // empty instance. FilteredLogs is then non-null, so it no longer falls
                        // back to Logs.
                        Logs = FilteredLogs = new ObservableCollection<LogModel>();
                        _pickLogFileEvent.OnPickLogFile(null);

                        _logger.Info("Logs were cleared.");
                    }
                );
            }
        }

        #endregion
        
        #region Private Methods

        /// <summary>
        /// Sets each named property by reflection, so its setter raises PropertyChanged.
        /// GetProperty returns null for a name with no matching public property, and the SetValue
        /// call then throws NullReferenceException.
        /// </summary>
        private void SetFlags(params Flag[] flags)
        {
            foreach (var flag in flags)
            {
                GetType().GetProperty(flag.FlagName).SetValue(this, flag.Value);
            }
        }

        private void SubscribeEvents()
        {
            _filterLogsEvent.FilterLogsEvent += (sender, args) =>
            {
                // ResetFilters selects the branch; the params are read only when filters are
                // applied.
                if (!args.ResetFilters)
                {
                    OnFiltersApplied(args.FilterParams);
                    return;
                }

                OnFiltersCleared();
            };

            _pickLogFileEvent.PickLogFileEvent += (sender, args) =>
            {
                OnLogFilePicked(args.LogFileModel);
            };
        }

        /// <summary>
        /// The first assignment restores a fresh copy of the full list, and the second replaces it
        /// with the processor's result. Each apply therefore filters all rows, not the previous
        /// result: applying IDs 50–60 after IDs 1–100 filters from the full list, not from the
        /// 1–100 subset.
        /// </summary>
        private void OnFiltersApplied(LogFilterParams filterParams)
        {
            FilteredLogs = new ObservableCollection<LogModel>(Logs.Copy());
            FilteredLogs = new ObservableCollection<LogModel>(_logsProcessor.FilterLogs(filterParams, FilteredLogs));
            LogsCount = FilteredLogs.Count;
            // Saving is allowed only if the filter kept at least one row; a filter that matches
            // nothing disables it.
            SetFlags(
                Flags.CanSaveData.WithValue(LogsCount > 0)
            );
        }

        private void OnFiltersCleared()
        {
            // Restores a copy of the full list. If no file has been processed, Logs is empty and
            // saving stays disabled.
            FilteredLogs = new ObservableCollection<LogModel>(Logs.Copy());
            LogsCount = FilteredLogs.Count;

            SetFlags(
                Flags.CanSaveData.WithValue(LogsCount > 0)
            );
        }

        /// <summary>
        /// A null model disables processing. Any pick discards previously processed logs, so rows
        /// from an earlier file cannot be saved under the new pick.
        /// </summary>
        private void OnLogFilePicked(LogFileModel logFileModel)
        {
            _logFileModel = logFileModel;
            Logs = FilteredLogs = new ObservableCollection<LogModel>();
            SetFlags(
                Flags.CanProcessData.WithValue(_logFileModel != null),
                Flags.CanSaveData.WithValue(false)
            );
        }

        #endregion
    }
}
