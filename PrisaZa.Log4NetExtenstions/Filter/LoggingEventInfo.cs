/*
 * Holds throttle state for one message checksum. Count tallies repeats and restarts after a gap
 * longer than Lifetime, while IsThresholdReached compares the latest time with the last accepted
 * one.
 */
using System;
using log4net.Core;

namespace PrisaZa.Log4NetExtenstions.Filter {
    class LoggingEventInfo {
        readonly CrcB _crcCalc = new CrcB();

        public LoggingEventInfo(LoggingEvent loggingEvent)
        {
            CheckSum = _crcCalc.Calculate(loggingEvent.RenderedMessage);
        }

        public uint CheckSum { get; private set; }
        public long Count { get; private set; }
        public DateTime CurrTimeStamp { get; private set; }
        public DateTime SentTimeStamp { get; private set; }
        public int Lifetime { get; set; }
        public int Threshold { get; set; }

        public bool IsThresholdReached()
        {
            // Zero disables throttling, so every event is accepted.
            if (Threshold == 0) { return true; }
            double delta = CurrTimeStamp.Subtract(SentTimeStamp).TotalSeconds;
            return delta > Threshold;
        }

        public void Reset()
        {
            Count = 0L;
            SentTimeStamp = CurrTimeStamp;
        }

        public void UpdateEvent(DateTime timeStamp) {
            var previousTimeStamp = CurrTimeStamp;
            CurrTimeStamp = timeStamp;
            _UpdateCount(previousTimeStamp);
        }

        void _UpdateCount(DateTime lastTimeStamp)
        {
            // With Lifetime 15, an event 10s after the previous one adds 1 to Count, while one 30s
            // after sets it to 1. The first event compares against DateTime.MinValue, so it always
            // starts at 1.
            double delta = CurrTimeStamp.Subtract(lastTimeStamp).TotalSeconds;
            if (delta > Lifetime) { Count = 0L; }
            Count += 1L;
        }
    }
}
