/*
 * Extension methods that convert a DateTime between UTC and the local time of a named zone, where
 * the name is a Windows id, an IANA name or a Rails name. Each direction first checks the name
 * against the known list for its kind, maps Rails names to IANA, then looks up the TimeZoneInfo.
 * If the name is empty, unlisted or cannot be resolved, the value is instead shifted by a fixed
 * offset in minutes.
 */
using System;
using System.Linq;
using TimeZoneConverter;

namespace DaldeLin.Integrations.TimeZones.TimeZones
{
    public static class MultiTimeZoneConverter
    {
        public static DateTime ConvertFromUtcToLocal(this DateTime dateTime, string timeZoneName, TimeZoneKind timeZoneKind, int utc = 0)
        {
            if (!string.IsNullOrEmpty(timeZoneName))
            {
                // The ticks are kept but the Kind is forced to Utc, so ConvertTimeFromUtc reads
                // the value as UTC whatever Kind the caller passed.
                var utcTime = new DateTime(dateTime.Ticks, DateTimeKind.Utc);

                //Check time zone name key and try to get the timezone info object
                if (TimeZoneNameIsCorrect(timeZoneName, timeZoneKind) 
                    && TZConvert.TryGetTimeZoneInfo(timeZoneKind == TimeZoneKind.Rails ? TZConvert.RailsToIana(timeZoneName) : timeZoneName, out TimeZoneInfo timeZoneInfo))
                {
                    return TimeZoneInfo.ConvertTimeFromUtc(utcTime, timeZoneInfo);
                }
            }

            //If not key then calculate using UTC offset if it has value otherwise it will return same date
            return dateTime.AddMinutes(utc);
        }

        public static DateTime ConvertFromLocalToUtc(this DateTime dateTime, string timeZoneName, TimeZoneKind timeZoneKind, int utc = 0)
        {

            if (!string.IsNullOrEmpty(timeZoneName))
            {
                // Unspecified Kind makes ConvertTimeToUtc read the ticks as wall-clock time in
                // timeZoneInfo rather than as machine-local or UTC time.
                var unspecifiedTime = new DateTime(dateTime.Ticks, DateTimeKind.Unspecified);

                if (TimeZoneNameIsCorrect(timeZoneName, timeZoneKind) 
                    && TZConvert.TryGetTimeZoneInfo(timeZoneKind == TimeZoneKind.Rails ? TZConvert.RailsToIana(timeZoneName) : timeZoneName, out TimeZoneInfo timeZoneInfo))
                {
                    return TimeZoneInfo.ConvertTimeToUtc(unspecifiedTime, timeZoneInfo);
                }
            }

            // The fallback subtracts the offset, the reverse of the other method: with utc = 120,
            // 14:00 becomes 12:00, and utc = 0 returns the input unchanged.
            return dateTime.AddMinutes(-utc);
        }

        private static bool TimeZoneNameIsCorrect(string timeZoneName, TimeZoneKind timeZoneKind)
        {
            switch (timeZoneKind)
            {
                case TimeZoneKind.Windows:
                    return TZConvert.KnownWindowsTimeZoneIds.Contains(timeZoneName);

                case TimeZoneKind.Iana:
                    return TZConvert.KnownIanaTimeZoneNames.Contains(timeZoneName);

                case TimeZoneKind.Rails:
                    return TZConvert.KnownRailsTimeZoneNames.Contains(timeZoneName);
                // Any other enum value fails validation, so the caller uses the offset fallback.
                default:
                    return false;
            }
        }
    }
}
