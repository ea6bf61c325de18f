/*
 * Turns a text log file into LogModel entries and narrows them for display or storage.
 * ProcessLogsFile reads the lines through the reader, keeps those containing "<SpyMessage", parses
 * each into a model and returns them ordered by date. FilterLogs applies an id range, optional
 * time shifts through the timezone manager, and a date range. Storing is passed straight to the
 * repository.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using DorriRen.Application.Logging;
using DorriRen.Application.Params;
using DorriRen.Application.Services;
using DorriRen.Domain.Entities;
using DorriRen.Domain.Repositories;
using NLog;

namespace DorriRen.Infrastructure.Services
{
    using System;

    public class LogsProcessor : ILogsProcessor
    {
        private readonly ILogsReader _logsReader;
        private readonly ILogsRepository _logsRepository;
        private readonly ITimezoneManager _timezoneManager;
        private readonly ILogger _logger = LoggerFactory.Logger;

        public LogsProcessor(ILogsReader logsReader, ILogsRepository logsRepository, ITimezoneManager timezoneManager)
        {
            _logsReader = logsReader;
            _logsRepository = logsRepository;
            _timezoneManager = timezoneManager;
        }

        public IEnumerable<LogModel> ProcessLogsFile(string filePath)
        {
            try
            {
                _logger.Info("Processing logs file started...");
                var logsFromFile = _logsReader.ReadLogsFromFile(filePath);
                var logsContainingSpyMessages = logsFromFile.Where(l => l.Contains("<SpyMessage")).ToList();
                var models = SplitLogsValues(logsContainingSpyMessages);

                // SplitLogsValues is lazy, so lines are parsed here by ToList; a bad date or a line
                // without '|' throws inside this try and the whole call returns an empty sequence.
                return models.OrderBy(l => l.CreatedOn).ToList();
            }
            catch (Exception ex)
            {
                _logger.Error(ex, ex.Message);
                return Enumerable.Empty<LogModel>();
            }
        }

        public async Task StoreLogsInDatabase(IEnumerable<LogModel> logs, bool overwriteUtcInDatabase = false)
        {
            await _logsRepository.StoreLogsInDatabase(logs, overwriteUtcInDatabase);
        }

        public IEnumerable<LogModel> FilterLogs(LogFilterParams filterParams, IEnumerable<LogModel> logs)
        {
            // Both id bounds are inclusive; like the later filters this stays lazy and is run
            // again each time the sequence is enumerated.
            logs = logs.Where(l => l.Id >= filterParams.MinimumId && l.Id <= filterParams.MaximumId);

            if (filterParams.OffsetInMinutes != null)
            {
                // ModifyCreatedOn enumerates the sequence and changes the matching models in
                // place; when both an offset and a timezone are given, the timezone pass runs last
                // and, since both start from OriginalDate, its result replaces the offset.
                logs = _timezoneManager.ModifyCreatedOn(logs, filterParams.OffsetInMinutes);
            }

            if (filterParams.Timezone != null)
            {
                logs = _timezoneManager.ModifyCreatedOn(logs, filterParams.Timezone);
            }

            if (filterParams.StartDate != null)
            {
                logs = logs.Where(l => l.CreatedOn >= filterParams.StartDate && l.CreatedOn <= filterParams.EndDate);
            }
            else
            {
                logs = logs.Where(l => l.CreatedOn <= filterParams.EndDate);
            }

            // Count enumerates the query once here, and the caller enumerates it again.
            _logger.Info($"{logs.Count()} logs found by filtering criteria: {filterParams}");
            return logs;
        }

        private IEnumerable<LogModel> SplitLogsValues(IEnumerable<string> logsFromFile)
        {
            var index = 0;
            foreach (var log in logsFromFile)
            {
                var logColumns = log.Split('|');
                // Ids follow file order and are given before sorting; the first '|' column is the
                // date, parsed with the current culture, and the second is the data; text after a
                // further '|' is dropped.
                yield return new LogModel(++index, "localhost", logColumns[1], DateTime.Parse(logColumns[0]));
            }
        }
    }
}
