/*
 * Pairs the log-file event with its raising method, in the same shape as IFilterLogsEvent.
 */
using System;
using DorriRen.Domain.Entities;

namespace DorriRen.Application.Events.PickLogFile
{
    public interface IPickLogFileEvent
    {
        event EventHandler<PickLogFileEventArgs> PickLogFileEvent;

        void OnPickLogFile(LogFileModel logFileModel);
    }
}
