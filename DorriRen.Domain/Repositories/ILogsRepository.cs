/*
 * Stores batches of log entries, optionally replacing stored Utc offsets in the database.
 */
namespace DorriRen.Domain.Repositories
{
  using System.Collections.Generic;
  using System.Threading.Tasks;
  using Entities;

  public interface ILogsRepository
  {
    Task StoreLogsInDatabase(
        IEnumerable<LogModel> logs,
        bool overwriteUtcInDatabase = false);
  }
}
