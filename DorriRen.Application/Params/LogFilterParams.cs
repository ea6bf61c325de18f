/*
 * Log filter settings: an Id range, a date range, an offset in minutes and a timezone, with
 * defaults applied by SetDefault.
 */
using System;

namespace DorriRen.Application.Params
{
    public class LogFilterParams : BaseFilterParams
    {
        public int MinimumId { get; set; }
        public int MaximumId { get; set; }

        public DateTime? StartDate { get; set; }
        public DateTime EndDate { get; set; }

        public int? OffsetInMinutes { get; set; }
        public TimeZoneInfo Timezone { get; set; }

        public override BaseFilterParams SetDefault()
        {
            // The defaults cover Ids 1 through int.MaxValue, with no start date, an end date of
            // the local time at the call, and no offset or timezone.
            MinimumId = 1;
            MaximumId = int.MaxValue;
            StartDate = null;
            EndDate = DateTime.Now;
            OffsetInMinutes = null;
            Timezone = null;

            // Returning this lets a caller reset the object and use it in one expression.
            return this;
        }
    }
}
