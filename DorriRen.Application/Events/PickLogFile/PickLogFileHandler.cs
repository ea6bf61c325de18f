/*
 * Raises PickLogFileEvent synchronously to current subscribers, with itself as sender; with none
 * subscribed, OnPickLogFile does nothing.
 */
using System;
using DorriRen.Domain.Entities;

namespace DorriRen.Application.Events.PickLogFile
{
    public class PickLogFileHandler : IPickLogFileEvent
    {
        public event EventHandler<PickLogFileEventArgs> PickLogFileEvent;

        public void OnPickLogFile(LogFileModel logFileModel)
        {
            PickLogFileEvent?.Invoke(this, new PickLogFileEventArgs(logFileModel));
        }
    }
}
