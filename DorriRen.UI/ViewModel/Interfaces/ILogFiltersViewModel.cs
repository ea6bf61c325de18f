/*
 * Declares what the filter panel binds to: id and date bounds, the range type, the time adjustment
 * type with an offset or a time zone, and commands to apply or clear the filters.
 */
using System;
using System.Collections.Generic;
using System.Windows.Input;
using DorriRen.Common.Enums;

namespace DorriRen.UI.ViewModel.Interfaces
{
    /// <summary>
    /// The filter panel: id or date range and the time adjustment.
    /// </summary>
    public interface ILogFiltersViewModel
    {
        int MinimumId { get; set; }
        int MaximumId { get; set; }
        /// <summary>
        /// Only the start of the date range is nullable.
        /// </summary>
        DateTime? StartDate { get; set; }
        DateTime EndDate { get; set; }
        FilterRangeType CurrentFilterRangeType { get; set; }
        CustomizeTimeType CurrentCustomizeTimeType { get; set; }
        int? OffsetInMinutes { get; set; }
        IReadOnlyList<TimeZoneInfo> Timezones { get; }
        TimeZoneInfo SelectedTimezone { get; set; }
        int? UtcInMinutesFromDatabase { get; }
        ICommand ApplyFiltersCommand { get; }
        ICommand ClearFiltersCommand { get; }
    }
}
