// Stand-in for SQL Server: SqlConnection is a DbConnection that hands the T-SQL to SQLite
// (Microsoft.Data.Sqlite). The connection string is SQLite's ("Data Source=file.db"); a schema that the
// T-SQL names, such as [IN], is the database file IN.db beside it, attached on first use. GETDATE,
// GETUTCDATE and DATEDIFF are supplied; GO separates batches; CREATE SCHEMA, IDENTITY(1,1) and (MAX)
// are read as SQLite understands them. Connections opened in one ambient TransactionScope share one SQLite
// connection and transaction, committed when the scope completes and otherwise rolled back.
using System.Collections.Generic;
using System.Data.Common;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Transactions;
using Microsoft.Data.Sqlite;

namespace System.Data.SqlClient
{
    public class SqlConnection : DbConnection
    {
        private static readonly Regex Schema = new Regex(@"CREATE\s+SCHEMA\s+\[?(\w+)\]?|\[(\w+)\]\.", RegexOptions.IgnoreCase);
        private static readonly Dictionary<Transaction, ScopeConnection> Scopes = new Dictionary<Transaction, ScopeConnection>();
        private SqliteConnection connection;
        private ScopeConnection scope;

        public SqlConnection(string connectionString)
        {
            connection = new SqliteConnection(connectionString);
        }

        public override string ConnectionString
        {
            get => connection.ConnectionString;
            set => connection.ConnectionString = value;
        }

        public override string Database => connection.Database;

        public override string DataSource => connection.DataSource;

        public override string ServerVersion => connection.ServerVersion;

        public override ConnectionState State => connection.State;

        /// <summary>
        /// SqliteConnection throws NotSupportedException for ChangeDatabase, whereas SqlClient
        /// switches to the named database.
        /// </summary>
        public override void ChangeDatabase(string databaseName) => connection.ChangeDatabase(databaseName);

        public override void Close()
        {
            // Inside an ambient transaction the shared SQLite connection stays open, so State
            // still reads Open after Close; SqlClient reports Closed.
            if (scope == null)
            {
                connection.Close();
            }
        }

        public override void Open()
        {
            var ambient = Transaction.Current;
            if (ambient == null)
            {
                OpenWithFunctions();
                return;
            }
            lock (Scopes)
            {
                if (!Scopes.TryGetValue(ambient, out scope))
                {
                    OpenWithFunctions();
                    scope = new ScopeConnection(connection);
                    ambient.EnlistVolatile(scope, EnlistmentOptions.None);
                    ambient.TransactionCompleted += (sender, e) => { lock (Scopes) Scopes.Remove(ambient); };
                    Scopes.Add(ambient, scope);
                }
            }
            connection = scope.Connection;
        }

        /// <summary>
        /// The scope's SQLite transaction, begun by its first command once that command's schemas are
        /// attached (SQLite attaches no database inside a transaction); null outside a scope.
        /// </summary>
        internal SqliteTransaction ScopeTransaction() => scope == null ? null : scope.Transaction ??= connection.BeginTransaction();

        private void OpenWithFunctions()
        {
            connection.Open();
            connection.CreateFunction("GETDATE", () => DateTime.Now);
            connection.CreateFunction("GETUTCDATE", () => DateTime.UtcNow);
            connection.CreateFunction("DATEDIFF", (string unit, DateTime start, DateTime end) =>
            {
                // Only SECOND, MINUTE, HOUR and DAY written out in full are accepted; SQL Server
                // also takes YEAR, MONTH, WEEK, MILLISECOND and abbreviations such as dd or mi,
                // which throw NotSupportedException here.
                var ticks = unit.ToUpperInvariant() switch
                {
                    "SECOND" => TimeSpan.TicksPerSecond,
                    "MINUTE" => TimeSpan.TicksPerMinute,
                    "HOUR" => TimeSpan.TicksPerHour,
                    "DAY" => TimeSpan.TicksPerDay,
                    _ => throw new NotSupportedException("DATEDIFF by " + unit)
                };
                // Counts the unit boundaries crossed, as SQL Server does.
                return end.Ticks / ticks - start.Ticks / ticks;
            });
        }

        protected override DbTransaction BeginDbTransaction(IsolationLevel isolationLevel) => connection.BeginTransaction(isolationLevel);

        protected override DbCommand CreateDbCommand() => new SqlCommand(this, connection.CreateCommand());

        protected override void Dispose(bool disposing)
        {
            if (disposing && scope == null)
            {
                connection.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>Attaches the database file of each schema the T-SQL names that is not attached yet.</summary>
        internal void AttachSchemas(string sql)
        {
            var attached = new SqliteCommand("PRAGMA database_list", connection, scope?.Transaction);
            var names = new System.Collections.Generic.List<string>();
            using (var reader = attached.ExecuteReader())
            {
                while (reader.Read())
                {
                    names.Add(reader.GetString(1));
                }
            }
            var folder = Path.GetDirectoryName(Path.GetFullPath(connection.DataSource.Length == 0 ? "." : connection.DataSource));
            foreach (var schema in Schema.Matches(sql).Select(m => m.Groups[1].Success ? m.Groups[1].Value : m.Groups[2].Value).Distinct(StringComparer.OrdinalIgnoreCase))
            {
                if (!names.Contains(schema, StringComparer.OrdinalIgnoreCase))
                {
                    var attach = new SqliteCommand($"ATTACH DATABASE $file AS [{schema}]", connection);
                    attach.Parameters.AddWithValue("$file", Path.Combine(folder, schema + ".db"));
                    attach.ExecuteNonQuery();
                    names.Add(schema);
                }
            }
        }
    }

    /// <summary>One ambient transaction's SQLite connection, ended with the transaction.</summary>
    internal sealed class ScopeConnection : IEnlistmentNotification
    {
        public ScopeConnection(SqliteConnection connection)
        {
            Connection = connection;
        }

        public SqliteConnection Connection { get; }

        public SqliteTransaction Transaction { get; set; }

        public void Prepare(PreparingEnlistment preparingEnlistment) => preparingEnlistment.Prepared();

        public void Commit(Enlistment enlistment)
        {
            Transaction?.Commit();
            End(enlistment);
        }

        public void Rollback(Enlistment enlistment)
        {
            Transaction?.Rollback();
            End(enlistment);
        }

        public void InDoubt(Enlistment enlistment) => Rollback(enlistment);

        private void End(Enlistment enlistment)
        {
            Connection.Dispose();
            enlistment.Done();
        }
    }

    public class SqlCommand : DbCommand
    {
        /// <summary>
        /// Only these five rewrites are made, so other T-SQL such as TOP or ISNULL(a, b) reaches
        /// SQLite unchanged and fails there; an IDENTITY column numbers itself only when it is also
        /// the PRIMARY KEY, since SQLite auto-numbers just an INTEGER PRIMARY KEY.
        /// </summary>
        private static readonly (Regex Pattern, string Replacement)[] Dialect =
        {
            (new Regex(@"^\s*GO\s*$", RegexOptions.IgnoreCase | RegexOptions.Multiline), ";"),
            (new Regex(@"CREATE\s+SCHEMA\s+\[?\w+\]?", RegexOptions.IgnoreCase), "SELECT 0"),
            (new Regex(@"\bINT\s+IDENTITY\s*\(\s*1\s*,\s*1\s*\)", RegexOptions.IgnoreCase), "INTEGER"),
            (new Regex(@"\(\s*MAX\s*\)", RegexOptions.IgnoreCase), ""),
            (new Regex(@"DATEDIFF\s*\(\s*(\w+)\s*,", RegexOptions.IgnoreCase), "DATEDIFF('$1',"),
        };

        private readonly SqlConnection owner;
        private readonly SqliteCommand command;

        internal SqlCommand(SqlConnection owner, SqliteCommand command)
        {
            this.owner = owner;
            this.command = command;
        }

        public override string CommandText
        {
            get => command.CommandText;
            set
            {
                // Setting CommandText already runs SQL on the connection, so here the connection
                // must be open first; SqlClient lets CommandText be set while the connection is
                // closed.
                owner.AttachSchemas(value);
                command.Transaction = owner.ScopeTransaction();
                command.CommandText = Dialect.Aggregate(value, (sql, rule) => rule.Pattern.Replace(sql, rule.Replacement));
            }
        }

        public override int CommandTimeout { get => command.CommandTimeout; set => command.CommandTimeout = value; }

        public override CommandType CommandType { get => command.CommandType; set => command.CommandType = value; }

        public override bool DesignTimeVisible { get => command.DesignTimeVisible; set => command.DesignTimeVisible = value; }

        public override UpdateRowSource UpdatedRowSource { get => command.UpdatedRowSource; set => command.UpdatedRowSource = value; }

        /// <summary>
        /// An assigned connection is ignored here, whereas SqlClient's SqlCommand takes the new
        /// connection.
        /// </summary>
        protected override DbConnection DbConnection { get => owner; set { } }

        protected override DbParameterCollection DbParameterCollection => command.Parameters;

        protected override DbTransaction DbTransaction { get => command.Transaction; set => command.Transaction = (SqliteTransaction)value; }

        public override void Cancel() => command.Cancel();

        public override int ExecuteNonQuery() => command.ExecuteNonQuery();

        public override object ExecuteScalar() => command.ExecuteScalar();

        public override void Prepare() => command.Prepare();

        protected override DbParameter CreateDbParameter() => command.CreateParameter();

        protected override DbDataReader ExecuteDbDataReader(CommandBehavior behavior) => command.ExecuteReader(behavior);
    }
}
