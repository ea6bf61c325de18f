/*
 * Throttles repeated log messages by keying each event on the CRC of its rendered message and
 * tracking per-key counts and times in LoggingEventInfo. A message is accepted only when its
 * threshold has elapsed since the last accepted one with the same key.
 */
using System;
using System.Collections.Generic;
using log4net.Core;
using log4net.Filter;
using log4net.Util;

namespace PrisaZa.Log4NetExtenstions.Filter {
     class DecisionMaker
    {
         readonly Dictionary<uint, LoggingEventInfo> _events = new Dictionary<uint, LoggingEventInfo>();
         object locker = new object();

        public int Lifetime { get; set; }
        public int Threshold { get; set; }

        public FilterDecision Append(LoggingEvent loggingEvent) {
            // Lifetime and Threshold are copied only into a newly created entry, so later changes
            // do not reach keys already stored.
            var currEvent = new LoggingEventInfo(loggingEvent) {
                                                                   Lifetime = Lifetime,
                                                                   Threshold = Threshold
                                                               };
            if(!_events.ContainsKey(currEvent.CheckSum)) {
                _events.Add(currEvent.CheckSum, currEvent);
            } else {
                currEvent = _events[currEvent.CheckSum];
            }
            // The entry is updated and its count stored on the event before the decision, so an
            // accepted event carries its tally of repeats before Reset clears it.
            currEvent.UpdateEvent(loggingEvent.TimeStamp);

            ((ReadOnlyPropertiesDictionary)loggingEvent.Properties)["count"] = currEvent.Count;
            return _MakeDecision(currEvent.CheckSum);
        }

        FilterDecision _MakeDecision(uint checkSum)
        {
            if (!_events.ContainsKey(checkSum)) {
                throw new Exception("Key not found in dictionary.");
            }

            var eventInfo = _events[checkSum];
            if(eventInfo.IsThresholdReached()) {
                eventInfo.Reset();
                return FilterDecision.Accept;
            }
            return FilterDecision.Deny;
        }
    }
}
