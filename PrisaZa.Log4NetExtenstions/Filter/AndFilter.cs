/*
 * Combines child filters: only when every added filter returns Accept does it decide, returning
 * Accept or Deny according to AcceptOnMatch; otherwise it stays Neutral.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using log4net.Core;
using log4net.Filter;

namespace PrisaZa.Log4NetExtenstions.Filter {
    /// <summary>
    /// All filters in $Filter must be true.
    /// </summary>
    public class AndFilter : FilterSkeleton {
        public bool AcceptOnMatch { get; set; }

        public IFilter Filter {
            // This property is write-only, and each assignment appends another filter rather than
            // replacing one.
            set { _filters.Add(value); }
        }

        public override FilterDecision Decide(LoggingEvent loggingEvent) {
            if (loggingEvent == null) { throw new ArgumentNullException("loggingEvent"); }

            // Any is false for an empty list, so with no filters the event counts as matched.
            var passthru = _filters.Any(filter => filter.Decide(loggingEvent) != FilterDecision.Accept);
            if (passthru) { return FilterDecision.Neutral; }
            if (AcceptOnMatch) { return FilterDecision.Accept; }
            return FilterDecision.Deny;
        }

        readonly IList<IFilter> _filters = new List<IFilter>();
    }
}
