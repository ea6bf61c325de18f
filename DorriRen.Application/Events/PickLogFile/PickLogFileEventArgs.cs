/*
 * Wraps the LogFileModel passed to OnPickLogFile, stored without a null check and exposed
 * read-only.
 */
using System;
using DorriRen.Domain.Entities;

namespace DorriRen.Application.Events.PickLogFile
{
    public class PickLogFileEventArgs : EventArgs
    {
        public LogFileModel LogFileModel { get; }

        public PickLogFileEventArgs(LogFileModel logFileModel)
        {
            LogFileModel = logFileModel;
        }
    }
}
