/*
 * Asks the database server how far its local clock is from UTC, in minutes, and returns that
 * number.
 */
using System;
using System.Data.SqlClient;
using System.Linq;
using System.Threading.Tasks;
using DorriRen.Application.Logging;
using DorriRen.Domain.Repositories;
using Dapper;

namespace DorriRen.Infrastructure.Repositories
{
    public class TimezoneRepository : BaseRepository, ITimezoneRepository
    {
        public async Task<int> GetUtcInMinutesAsync()
        {
            try
            {
                using (var conn = new SqlConnection(_connectionString))
                {
                    conn.Open();
                    // DATEDIFF gives local minus UTC, so a server at UTC+2 returns 120 and one
                    // west of Greenwich a negative value; an empty result falls back to 0.
                    var result = await conn.QueryAsync<int>("SELECT DATEDIFF(MINUTE, GETUTCDATE(), GETDATE())");
                    return result.FirstOrDefault();
                }
            }
            catch (Exception ex)
            {
                _logger.Error(ex, ex.Message);
                // Passed on, so a failed query is not taken for a server running on UTC.
                throw;
            }
        }
    }
}
