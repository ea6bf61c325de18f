/*
 * Pairs the filter event with the method that raises it, so publishers and subscribers can share
 * one instance.
 */
using System;
using DorriRen.Application.Params;

namespace DorriRen.Application.Events.FilterLogs
{
    public interface IFilterLogsEvent
    {
        event EventHandler<FilterLogsEventArgs> FilterLogsEvent;

        void OnFilterLogs(LogFilterParams filterParams, bool resetFilters = false);
    }
}
