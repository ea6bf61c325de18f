/*
 * Checks the ConvertFromUtcToLocal and ConvertFromLocalToUtc extensions for one zone named in
 * Windows, IANA and Rails form. It also checks the fallback to a minute offset when the name does
 * not suit the given kind, the name is empty, or the kind is undefined.
 */
using System;
using DaldeLin.Integrations.TimeZones.TimeZones;
using Xunit;

namespace Libraries.Tests
{
    public class TimeZonesTests
    {
        private static readonly DateTime Winter = new DateTime(2024, 1, 15, 12, 0, 0);

        [Theory]
        [InlineData("Central European Standard Time", TimeZoneKind.Windows)]
        [InlineData("Europe/Warsaw", TimeZoneKind.Iana)]
        [InlineData("Warsaw", TimeZoneKind.Rails)]
        public void ConvertsBothWaysByEachKindOfName(string name, TimeZoneKind kind)
        {
            var local = Winter.ConvertFromUtcToLocal(name, kind);
            // The instant is in winter, when this zone is one hour ahead of UTC, so converting
            // adds an hour and converting back restores the start.
            Assert.Equal(Winter.AddHours(1), local);
            Assert.Equal(Winter, local.ConvertFromLocalToUtc(name, kind));
        }

        [Theory]
        [InlineData("Europe/Warsaw", TimeZoneKind.Windows)]
        [InlineData("", TimeZoneKind.Iana)]
        [InlineData("Europe/Warsaw", (TimeZoneKind)0)]
        public void FallsBackToTheOffset(string name, TimeZoneKind kind)
        {
            // When the name cannot be used, the 90-minute offset is added going to local time and
            // subtracted going to UTC.
            Assert.Equal(Winter.AddMinutes(90), Winter.ConvertFromUtcToLocal(name, kind, 90));
            Assert.Equal(Winter.AddMinutes(-90), Winter.ConvertFromLocalToUtc(name, kind, 90));
        }
    }
}
