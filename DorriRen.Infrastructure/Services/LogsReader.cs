/*
 * Loads every line of a log file into memory, one string per entry.
 */
using System;
using System.Collections.Generic;
using System.IO;
using DorriRen.Application.Logging;
using DorriRen.Application.Services;
using NLog;

namespace DorriRen.Infrastructure.Services
{
    public class LogsReader : ILogsReader
    {
        private readonly ILogger _logger = LoggerFactory.Logger;

        public IReadOnlyList<string> ReadLogsFromFile(string filePath)
        {
            try
            {
                // A missing file is thrown here only to reach the catch below, which logs it, like
                // any read error, and turns it into an empty list, so callers see no lines rather
                // than an exception.
                if (!File.Exists(filePath))
                {
                    throw new IOException($"Logs file not found under path: {filePath}");
                }

                _logger.Info($"Reading logs file under path: {filePath}");
                var logs = File.ReadAllLines(filePath);
                _logger.Info($"Logs file loaded into memory. {logs.Length} logs found.");

                return logs;
            }
            catch (Exception ex)
            {
                _logger.Error(ex, ex.Message);
                return new List<string>();
            }
        }
    }
}
