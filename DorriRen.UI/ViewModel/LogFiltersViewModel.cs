/*
 * Holds the log filter form: an ID range, a date range, how times are adjusted, and the offset or
 * time zone used for that. It turns these into LogFilterParams and publishes them on the shared
 * filter-logs event. Applying builds the params through the CustomizeTimeSmartEnum entry that
 * matches the selected CustomizeTimeType. Clearing resets every field and publishes empty params
 * with the reset flag set. The database UTC offset loads in the background at construction, so it
 * may still be null when filters are first applied.
 */
using DorriRen.Application.Events.FilterLogs;
using DorriRen.Application.Params;
using DorriRen.Application.Services;
using DorriRen.Application.SmartEnums;
using DorriRen.Common.Enums;
using DorriRen.UI.Properties;
using DorriRen.UI.ViewModel.Interfaces;
using GalaSoft.MvvmLight.Command;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Windows.Input;

namespace DorriRen.UI.ViewModel
{
    public class LogFiltersViewModel : BaseViewModel, ILogFiltersViewModel
    {
        private readonly IFilterLogsEvent _filterLogsEvent;
        /// <summary>
        /// These defaults match SetDefaultFilters: IDs 1 to int.MaxValue admit any positive ID,
        /// there is no start date, and the end date is the time of construction.
        /// </summary>
        private int _minimumId = 1;
        private int _maximumId = int.MaxValue;
        private DateTime? _startDate;
        /// <summary>
        /// DateTime.Now is read once here and refreshed only when SetDefaultFilters runs. A form
        /// left open therefore keeps an end date in the past unless the user edits it.
        /// </summary>
        private DateTime _endDate = DateTime.Now;
        private CustomizeTimeType _currentCustomizeTimeType;
        private FilterRangeType _currentFilterRangeType;
        private int? _offsetInMinutes;
        private TimeZoneInfo _selectedTimezone;
        private int? _utcInMinutesFromDatabase;

        public LogFiltersViewModel(IFilterLogsEvent filterLogsEvent,
            ITimezoneManager timezoneManager)
        {
            _filterLogsEvent = filterLogsEvent;
            Timezones = timezoneManager.GetTimezones();
            // The constructor does not wait for this query. Until it returns,
            // UtcInMinutesFromDatabase stays null, and the FromDatabase choice passes null as the
            // offset.
            Task.Run(async () => UtcInMinutesFromDatabase = await timezoneManager.GetUtcInMinutesFromDatabaseAsync());
        }

        public int MinimumId
        {
            get => _minimumId;
            set
            {
                _minimumId = value;
                RaisePropertyChanged(nameof(MinimumId));
            }
        }

        public int MaximumId
        {
            get => _maximumId;
            set
            {
                _maximumId = value;
                RaisePropertyChanged(nameof(MaximumId));
            }
        }

        public DateTime? StartDate
        {
            get => _startDate;
            set
            {
                _startDate = value;
                RaisePropertyChanged(nameof(StartDate));
            }
        }

        public DateTime EndDate
        {
            get => _endDate;
            set
            {
                _endDate = value;
                RaisePropertyChanged(nameof(EndDate));
            }
        }

        public CustomizeTimeType CurrentCustomizeTimeType
        {
            get => _currentCustomizeTimeType;
            set
            {
                _currentCustomizeTimeType = value;
                RaisePropertyChanged(nameof(CurrentCustomizeTimeType));
            }
        }

        public FilterRangeType CurrentFilterRangeType
        {
            get => _currentFilterRangeType;
            set
            {
                _currentFilterRangeType = value;
                // Changing the range type resets the ID and date fields to their defaults before
                // the change is announced, so values entered under one range type do not carry
                // over to another.
                SetDefaultFilters();
                RaisePropertyChanged(nameof(CurrentFilterRangeType));
            }
        }

        public int? OffsetInMinutes
        {
            get => _offsetInMinutes;
            set
            {
                _offsetInMinutes = value;
                RaisePropertyChanged(nameof(OffsetInMinutes));
            }
        }

        public TimeZoneInfo SelectedTimezone
        {
            get => _selectedTimezone;
            set
            {
                _selectedTimezone = value;
                RaisePropertyChanged(nameof(SelectedTimezone));
            }
        }

        public int? UtcInMinutesFromDatabase
        {
            get => _utcInMinutesFromDatabase;
            set
            {
                _utcInMinutesFromDatabase = value;
                RaisePropertyChanged(nameof(UtcInMinutesFromDatabase));
            }
        }

        /// <summary>
        /// Filled once in the constructor from the timezone manager and never refreshed afterwards.
        /// </summary>
        public IReadOnlyList<TimeZoneInfo> Timezones { get; }

        public ICommand ApplyFiltersCommand
        {
            get
            {
                return new RelayCommand(
                    () =>
                    {
                        // FromValue looks up the smart enum by the enum's integer value, so each
                        // CustomizeTimeType member needs a matching smart enum entry. The offset
                        // comes from the database only for FromDatabase. Every other type, None
                        // included, passes the user-entered OffsetInMinutes.
                        var logFilterParams = CustomizeTimeSmartEnum
                            .FromValue((int)CurrentCustomizeTimeType)
                            .BuildLogFilterParams(
                                MinimumId,
                                MaximumId,
                                StartDate,
                                EndDate,
                                CurrentCustomizeTimeType == CustomizeTimeType.FromDatabase
                                    ? UtcInMinutesFromDatabase
                                    : OffsetInMinutes,
                                SelectedTimezone
                            );

                        // false marks an apply rather than a reset. MainViewModel filters from the
                        // full list each time, so successive applies do not stack.
                        _filterLogsEvent.OnFilterLogs(logFilterParams, false);
                    }
                );
            }
        }

        public ICommand ClearFiltersCommand
        {
            get
            {
                return new RelayCommand(
                    () =>
                    {
                        // Resets the ID and date fields, then the offset, time zone and both
                        // choices to None, so the form matches the unfiltered list that the reset
                        // publishes.
                        SetDefaultFilters();
                        OffsetInMinutes = null;
                        SelectedTimezone = null;
                        CurrentFilterRangeType = FilterRangeType.None;
                        CurrentCustomizeTimeType = CustomizeTimeType.None;

                        // true tells subscribers to drop filtering; MainViewModel does not read
                        // the empty params in that case.
                        _filterLogsEvent.OnFilterLogs(new LogFilterParams(), true);
                    }
                );
            }
        }

        /// <summary>
        /// Shared by the range-type setter and the clear command. Each assignment goes through its
        /// property, so change notifications are raised.
        /// </summary>
        private void SetDefaultFilters()
        {
            MinimumId = 1;
            MaximumId = int.MaxValue;
            StartDate = null;
            EndDate = DateTime.Now;
        }
    }
}
