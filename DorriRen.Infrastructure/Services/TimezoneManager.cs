/*
 * Adjusts the displayed date of log models and exposes timezone data: the local list of system
 * zones and the server's UTC offset fetched through the repository. Both ModifyCreatedOn overloads
 * always recompute CreatedOn from OriginalDate, so repeated calls do not add up. Both write into
 * the models in place and return the same sequence.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using DorriRen.Application.Services;
using DorriRen.Domain.Entities;
using DorriRen.Domain.Repositories;
using DaldeLin.Integrations.TimeZones.TimeZones;
using DorriRen.Application.Logging;
using NLog;
using System;

namespace DorriRen.Infrastructure.Services
{
    public class TimezoneManager : ITimezoneManager
    {
        private readonly ITimezoneRepository _timezoneRepository;

        public TimezoneManager(ITimezoneRepository timezoneRepository)
        {
            _timezoneRepository = timezoneRepository;
        }

        public IReadOnlyList<TimeZoneInfo> GetTimezones()
        {
            return TimeZoneInfo.GetSystemTimeZones();
        }

        public async Task<int> GetUtcInMinutesFromDatabaseAsync()
        {
            return await _timezoneRepository.GetUtcInMinutesAsync();
        }

        public IEnumerable<LogModel> ModifyCreatedOn(IEnumerable<LogModel> logs, int? offsetInMinutes)
        {
            if (offsetInMinutes == null)
            {
                foreach (var log in logs)
                {
                    log.CreatedOn = log.OriginalDate;
                }
            }
            else
            {
                foreach (var log in logs)
                {
                    // With an offset of -90, an OriginalDate of 10:00 becomes a CreatedOn of
                    // 08:30; a null offset restores OriginalDate.
                    log.CreatedOn = log.OriginalDate.Add(TimeSpan.FromMinutes((int)offsetInMinutes));
                }
            }

            return logs;
        }

        public IEnumerable<LogModel> ModifyCreatedOn(IEnumerable<LogModel> logs, TimeZoneInfo timezone)
        {
            if (timezone == null)
            {
                foreach (var log in logs)
                {
                    log.CreatedOn = log.OriginalDate;
                }
            }
            else
            {
                foreach (var log in logs)
                {
                    // The zone's StandardName is passed as a Windows zone id to
                    // MultiTimeZoneConverter.ConvertFromLocalToUtc; a null zone restores
                    // OriginalDate.
                    log.CreatedOn = MultiTimeZoneConverter.ConvertFromLocalToUtc(log.OriginalDate, timezone.StandardName, TimeZoneKind.Windows);
                }
            }

            return logs;
        }
    }
}
