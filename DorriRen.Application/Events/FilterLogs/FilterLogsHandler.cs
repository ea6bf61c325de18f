/*
 * Raises FilterLogsEvent synchronously, with itself as sender and new args on each call; when
 * nothing is subscribed, the null-conditional call makes OnFilterLogs do nothing.
 */
using System;
using DorriRen.Application.Params;

namespace DorriRen.Application.Events.FilterLogs
{
    public class FilterLogsHandler : IFilterLogsEvent
    {
        public event EventHandler<FilterLogsEventArgs> FilterLogsEvent;

        public void OnFilterLogs(LogFilterParams filterParams, bool resetFilters = false)
        {
            FilterLogsEvent?.Invoke(this, new FilterLogsEventArgs(filterParams, resetFilters));
        }
    }
}
