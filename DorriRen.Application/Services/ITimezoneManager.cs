/*
 * Lists timezones, reads a minute value from the database, and adjusts each log's CreatedOn by an
 * offset in minutes or by a TimeZoneInfo.
 */
using DorriRen.Domain.Entities;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace DorriRen.Application.Services
{
    public interface ITimezoneManager
    {
        IReadOnlyList<TimeZoneInfo> GetTimezones();
        Task<int> GetUtcInMinutesFromDatabaseAsync();

        /// <summary>
        /// A bare null argument is ambiguous between the two overloads and won't compile; cast it
        /// to int? or TimeZoneInfo.
        /// </summary>
        IEnumerable<LogModel> ModifyCreatedOn(IEnumerable<LogModel> logs, int? offsetInMinutes);
        IEnumerable<LogModel> ModifyCreatedOn(IEnumerable<LogModel> logs, TimeZoneInfo timezone);
    }
}
