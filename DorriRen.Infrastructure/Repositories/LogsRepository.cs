/*
 * Writes parsed log entries to the table named by TableNames.InRawData as multi-row INSERTs of up
 * to 200 rows, all run inside one transaction scope so the set is committed together.
 * StoreLogsInDatabase splits the input into numbered partitions. For each partition it builds the
 * SQL text and its parameters in one pass and runs them with a 60-second timeout through the base
 * ExecuteAsync. The overwrite flag only decides whether the Utc column is written too.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using DorriRen.Application.Logging;
using DorriRen.Common.Constants;
using DorriRen.Domain.Entities;
using DorriRen.Domain.Repositories;
using Dapper;
using System.Transactions;

namespace DorriRen.Infrastructure.Repositories
{
    public class LogsRepository : BaseRepository, ILogsRepository
    {
        /// <summary>
        /// Each row takes four or five parameters, so a full batch stays at 1000 of them or fewer.
        /// </summary>
        private const int InsertPartitionSize = 200;
        private const int CommandTimeout = 60;
        private const string TableName = TableNames.InRawData;

        public async Task StoreLogsInDatabase(IEnumerable<LogModel> logs, bool overwriteUtcInDatabase = false)
        {
            var partitions = CreateLogsPartitions(logs);
            _logger.Info($"{partitions.Keys.Count} logs partitions created.");

            try
            {
                // Connections that ExecuteAsync opens inside this scope enlist in it; if any batch
                // throws, Complete is skipped and disposing the scope rolls back the earlier
                // batches.
                using (var transaction = BeginTransaction())
                {
                    _logger.Info("Transaction started. Inserting logs to the database began.");

                    foreach (var partition in partitions)
                    {
                        // Fresh parameters per batch, since names restart at index 0 in each
                        // partition.
                        var parameters = new DynamicParameters();
                        var insertCommand = SetInsertCommand(partition, parameters, overwriteUtcInDatabase);

                        await ExecuteAsync(insertCommand, parameters, CommandTimeout);
                    }

                    // With no logs there are no partitions, so no command runs and an empty
                    // transaction completes.
                    transaction.Complete();
                    _logger.Info($"Transaction completed successfully. {logs.Count()} logs stored in the database.");
                }
            }
            catch (Exception ex)
            {
                // Errors are logged and passed on, so the caller knows that nothing was stored.
                _logger.Error(ex, ex.Message);
                throw;
            }
        }

        private static string SetInsertCommand(KeyValuePair<int, IEnumerable<LogModel>> logsPartition, DynamicParameters parameters, bool overwriteUtcInDatabase = false)
        {
            if (overwriteUtcInDatabase)
            {
                return PrepareInsertCommandWithOverwritingUtcInDatabase(logsPartition, parameters);
            }

            return PrepareInsertCommand(logsPartition, parameters);
        }

        private static string PrepareInsertCommand(KeyValuePair<int, IEnumerable<LogModel>> logsPartition, DynamicParameters parameters)
        {
            // The Select callback fills parameters while string.Join enumerates it, so the set is
            // complete when the text is returned; two logs give VALUES(@Type0, @Source0, @Data0,
            // @CreatedOn0),(@Type1, @Source1, @Data1, @CreatedOn1).
            return $"INSERT INTO {TableName} (Type, Source, Data, CreatedOn) VALUES" + string.Join(",", logsPartition.Value.Select((log, index) =>
            {
                AddLogParameters(parameters, log, index);
                return $"(@Type{index}, @Source{index}, @Data{index}, @CreatedOn{index})";
            }));
        }

        private static string PrepareInsertCommandWithOverwritingUtcInDatabase(KeyValuePair<int, IEnumerable<LogModel>> logsPartition, DynamicParameters parameters)
        {
            return $"INSERT INTO {TableName} (Type, Source, Data, CreatedOn, Utc) VALUES" + string.Join(",", logsPartition.Value.Select((log, index) =>
            {
                AddLogParameters(parameters, log, index);
                parameters.Add($"Utc{index}", log.Utc);
                return $"(@Type{index}, @Source{index}, @Data{index}, @CreatedOn{index}, @Utc{index})";
            }));
        }

        private static void AddLogParameters(DynamicParameters parameters, LogModel log, int index)
        {
            parameters.Add($"Type{index}", Convert.ToString(log.Type));
            parameters.Add($"Source{index}", Convert.ToString(log.Source));
            parameters.Add($"Data{index}", Convert.ToString(log.Data));
            // CreatedOn is sent as a date, so no culture's format is parsed and milliseconds stay.
            parameters.Add($"CreatedOn{index}", log.CreatedOn);
        }

        private Dictionary<int, IEnumerable<LogModel>> CreateLogsPartitions(IEnumerable<LogModel> logs)
        {
            var partitions = new Dictionary<int, IEnumerable<LogModel>>();
            // The double division makes Ceiling round a partial batch up: 450 logs give 450 / 200
            // = 2.25, so 3 partitions.
            var partitionsCount = (int)Math.Ceiling(logs.Count() / (double)InsertPartitionSize);

            for (int i = 0; i < partitionsCount; i++)
            {
                // Skip and Take stay lazy, so each partition re-reads the source when it is built;
                // the 450 logs split into rows 0–199, 200–399 and 400–449.
                var logsPartition = logs.Skip(i * InsertPartitionSize).Take(InsertPartitionSize);
                partitions.Add(i, logsPartition);
            }

            return partitions;
        }
    }
}
