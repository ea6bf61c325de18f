/*
 * Contract for turning a log file into LogModel items, saving them asynchronously and narrowing
 * them with LogFilterParams.
 */
using DorriRen.Application.Params;
using DorriRen.Domain.Entities;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace DorriRen.Application.Services
{
    public interface ILogsProcessor
    {
        IEnumerable<LogModel> ProcessLogsFile(string filePath);

        Task StoreLogsInDatabase(IEnumerable<LogModel> logs, bool overwriteUtcInDatabase = false);

        IEnumerable<LogModel> FilterLogs(LogFilterParams filterParams, IEnumerable<LogModel> logs);
    }
}
