/*
 * Base class for SQL Server repositories. Its constructor reads the connection string of the
 * selected configuration profile once. ExecuteAsync runs a Dapper command on a fresh connection,
 * logs any failure and rethrows it. BeginTransaction hands out an ambient scope that flows across
 * awaits, so several such calls can share one transaction.
 */
using System;
using System.Data.SqlClient;
using System.Threading.Tasks;
using DorriRen.Application.Logging;
using DorriRen.Common.Configuration;
using DorriRen.Domain.Repositories;
using Dapper;
using NLog;
using System.Transactions;

namespace DorriRen.Infrastructure.Repositories
{
    public abstract class BaseRepository : IRepository
    {
        protected readonly string _connectionString;
        protected readonly ILogger _logger = LoggerFactory.Logger;

        public BaseRepository()
        {
            _connectionString = Profile.Create(ConfigurationReader.SelectedProfile).ConnectionString;
        }

        /// <summary>
        /// Returns Dapper's affected-row count; a null timeout leaves the provider's default in
        /// place.
        /// </summary>
        public async Task<int> ExecuteAsync(string sqlCommand, int? commandTimeout = null)
        {
            try
            {
                using (var conn = new SqlConnection(_connectionString))
                {
                    conn.Open();
                    return await conn.ExecuteAsync(sqlCommand, commandTimeout: commandTimeout);
                }
            }
            catch (Exception ex)
            {
                _logger.Error(ex, ex.Message);
                throw;
            }
        }

        public async Task<int> ExecuteAsync(string sqlCommand, object parameters, int? commandTimeout = null)
        {
            try
            {
                using (var conn = new SqlConnection(_connectionString))
                {
                    conn.Open();
                    return await conn.ExecuteAsync(sqlCommand, parameters, commandTimeout: commandTimeout);
                }
            }
            catch (Exception ex)
            {
                _logger.Error(ex, ex.Message);
                throw;
            }
        }

        /// <summary>
        /// Async flow lets the ambient transaction travel with await continuations, so connections
        /// opened inside the scope by later ExecuteAsync calls enlist in it.
        /// </summary>
        public TransactionScope BeginTransaction()
        {
            return new TransactionScope(TransactionScopeAsyncFlowOption.Enabled);
        }
    }
}
