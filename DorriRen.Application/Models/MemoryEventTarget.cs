/*
 * NLog target that hands each event to EventReceived subscribers after appending a space and any
 * exception message to its text.
 */
using System;
using NLog;
using NLog.Targets;

namespace DorriRen.Application.Models
{
    public class MemoryEventTarget : Target
    {
        public event Action<LogEventInfo> EventReceived;

        protected override void Write(LogEventInfo logEvent)
        {
            // With no exception the interpolation adds an empty string, so the message still gains
            // a trailing space.
            logEvent.Message += $" {logEvent.Exception?.Message}";

            EventReceived?.Invoke(logEvent);
        }
    }
}
