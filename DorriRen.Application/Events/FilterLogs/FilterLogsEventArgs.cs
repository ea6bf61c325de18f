/*
 * Carries a filter request from FilterLogsHandler to subscribers: the LogFilterParams to apply and
 * whether to reset filters, both fixed at construction.
 */
using System;
using DorriRen.Application.Params;

namespace DorriRen.Application.Events.FilterLogs
{
    public class FilterLogsEventArgs : EventArgs
    {
        public LogFilterParams FilterParams { get; }
        public bool ResetFilters { get; }

        public FilterLogsEventArgs(LogFilterParams filterParams, bool resetFilters = false)
        {
            FilterParams = filterParams;
            ResetFilters = resetFilters;
        }
    }
}
