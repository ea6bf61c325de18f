/*
 * Four SmartEnum cases, valued 0 to 3, each build a LogFilterParams from the same arguments but
 * copy a different time adjustment into it. None keeps neither the offset nor the timezone,
 * CustomOffset and FromDatabase keep the offset, and Timezone keeps the timezone. Fields a case
 * doesn't set stay null, because the LogFilterParams constructor runs SetDefault before the object
 * initializer.
 */
using Ardalis.SmartEnum;
using DorriRen.Application.Params;
using System;

namespace DorriRen.Application.SmartEnums
{
    public abstract class CustomizeTimeSmartEnum : SmartEnum<CustomizeTimeSmartEnum>
    {

        /// <summary>
        /// Ardalis SmartEnum can look these cases up by name or value, e.g. FromValue(2) gives
        /// Timezone.
        /// </summary>
        public static readonly CustomizeTimeSmartEnum None = new NoneType();
        public static readonly CustomizeTimeSmartEnum CustomOffset = new CustomOffsetType();
        public static readonly CustomizeTimeSmartEnum Timezone = new TimezoneType();
        public static readonly CustomizeTimeSmartEnum FromDatabase = new FromDatabaseType();

        /// <summary>
        /// A case drops the arguments it ignores; e.g. Timezone.BuildLogFilterParams(1, 10, null,
        /// end, 60) yields OffsetInMinutes null.
        /// </summary>
        public abstract LogFilterParams BuildLogFilterParams(int minimumId, int maximumId, DateTime? startDate, DateTime endDate, int? offsetInMinutes = null, TimeZoneInfo timezone = null);

        protected CustomizeTimeSmartEnum(string name, int value) : base(name, value)
        {
        }

        private sealed class NoneType : CustomizeTimeSmartEnum
        {
            public NoneType() : base("None", 0)
            {
            }

            /// <summary>
            /// EndDate is set from the argument, so SetDefault's DateTime.Now never survives here.
            /// </summary>
            public override LogFilterParams BuildLogFilterParams(int minimumId, int maximumId, DateTime? startDate, DateTime endDate, int? offsetInMinutes = null, TimeZoneInfo timezone = null)
            {
                return new LogFilterParams
                {
                    MinimumId = minimumId,
                    MaximumId = maximumId,
                    StartDate = startDate,
                    EndDate = endDate,
                };
            }
        }

        private sealed class CustomOffsetType : CustomizeTimeSmartEnum
        {
            public CustomOffsetType() : base("CustomOffset", 1)
            {
            }

            /// <summary>
            /// This builds the same object as FromDatabase; the two cases differ only in name and
            /// value.
            /// </summary>
            public override LogFilterParams BuildLogFilterParams(int minimumId, int maximumId, DateTime? startDate, DateTime endDate, int? offsetInMinutes = null, TimeZoneInfo timezone = null)
            {
                return new LogFilterParams
                {
                    MinimumId = minimumId,
                    MaximumId = maximumId,
                    StartDate = startDate,
                    EndDate = endDate,
                    OffsetInMinutes = offsetInMinutes,
                };
            }
        }

        private sealed class TimezoneType : CustomizeTimeSmartEnum
        {
            public TimezoneType() : base("Timezone", 2)
            {
            }

            /// <summary>
            /// If the caller passes no timezone, the result matches None's.
            /// </summary>
            public override LogFilterParams BuildLogFilterParams(int minimumId, int maximumId, DateTime? startDate, DateTime endDate, int? offsetInMinutes = null, TimeZoneInfo timezone = null)
            {
                return new LogFilterParams
                {
                    MinimumId = minimumId,
                    MaximumId = maximumId,
                    StartDate = startDate,
                    EndDate = endDate,
                    Timezone = timezone,
                };
            }
        }

        private sealed class FromDatabaseType : CustomizeTimeSmartEnum
        {
            public FromDatabaseType() : base("FromDatabase", 3)
            {
            }

            /// <summary>
            /// Nothing here touches the database; offsetInMinutes must come from the caller.
            /// </summary>
            public override LogFilterParams BuildLogFilterParams(int minimumId, int maximumId, DateTime? startDate, DateTime endDate, int? offsetInMinutes = null, TimeZoneInfo timezone = null)
            {
                return new LogFilterParams
                {
                    MinimumId = minimumId,
                    MaximumId = maximumId,
                    StartDate = startDate,
                    EndDate = endDate,
                    OffsetInMinutes = offsetInMinutes,
                };
            }
        }
    }
}
