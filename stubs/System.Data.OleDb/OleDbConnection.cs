// Stand-in for the Jet OLE DB dBASE provider: a connection whose Data Source is a folder of dBASE
// files, a command of the form "SELECT a, b FROM X.dbf as X", and a reader over the dBASE III/IV
// table (C, N, F, D and L fields; deleted records are skipped). Failures are OleDbExceptions.
using System.Collections;
using System.Collections.Generic;
using System.Data.Common;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;

namespace System.Data.OleDb
{
    /// <summary>
    /// System.Data.OleDb's OleDbException is sealed and has no public constructor; this one can be
    /// constructed and derived from.
    /// </summary>
    public class OleDbException : DbException
    {
        public OleDbException(string message, Exception innerException = null) : base(message, innerException)
        {
        }
    }

    public class OleDbConnection : IDisposable
    {
        public OleDbConnection(string connectionString)
        {
            // Only Data Source is read, and Provider and every other key are ignored;
            // System.Data.OleDb throws ArgumentException for a connection string with no Provider.
            var source = connectionString.Split(';').Select(p => p.Split(new[] { '=' }, 2))
                .FirstOrDefault(p => p.Length == 2 && p[0].Trim().Equals("Data Source", StringComparison.OrdinalIgnoreCase));
            Folder = source?[1].Trim();
        }

        internal string Folder { get; }

        public void Open()
        {
            if (!Directory.Exists(Folder))
            {
                throw new OleDbException($"'{Folder}' is not a valid path.");
            }
        }

        public OleDbCommand CreateCommand() => new OleDbCommand(this);

        public void Dispose()
        {
        }
    }

    public class OleDbCommand : IDisposable
    {
        private static readonly Regex Select = new Regex(@"^\s*SELECT\s+(.+?)\s+FROM\s+(\S+)(\s+as\s+\S+)?\s*$", RegexOptions.IgnoreCase | RegexOptions.Singleline);
        private readonly OleDbConnection connection;

        internal OleDbCommand(OleDbConnection connection)
        {
            this.connection = connection;
        }

        public string CommandText { get; set; }

        /// <summary>
        /// Whether Open was called is never checked here; System.Data.OleDb throws
        /// InvalidOperationException when ExecuteReader runs on a closed connection.
        /// </summary>
        public OleDbDataReader ExecuteReader()
        {
            // Only a column list, FROM, a table file and an optional alias are understood, so
            // WHERE, ORDER BY or a join fails as a syntax error and * as an unknown field, all of
            // which the Jet provider runs.
            var match = Select.Match(CommandText ?? string.Empty);
            if (!match.Success)
            {
                throw new OleDbException($"Syntax error in query '{CommandText}'.");
            }
            var file = Directory.GetFiles(connection.Folder)
                .FirstOrDefault(f => Path.GetFileName(f).Equals(match.Groups[2].Value, StringComparison.OrdinalIgnoreCase));
            if (file == null)
            {
                throw new OleDbException($"The table '{match.Groups[2].Value}' could not be found in '{connection.Folder}'.");
            }
            var columns = match.Groups[1].Value.Split(',').Select(c => c.Trim()).ToArray();
            try
            {
                return new OleDbDataReader(ReadTable(File.ReadAllBytes(file), columns).CreateDataReader());
            }
            catch (IOException ex)
            {
                throw new OleDbException(ex.Message, ex);
            }
        }

        /// <summary>Reads the selected columns of a dBASE III/IV table.</summary>
        private static DataTable ReadTable(byte[] dbf, string[] columns)
        {
            var encoding = Encoding.GetEncoding("ISO-8859-1");
            int records = BitConverter.ToInt32(dbf, 4), headerLength = BitConverter.ToInt16(dbf, 8), recordLength = BitConverter.ToInt16(dbf, 10);
            var fields = new List<(string Name, char Type, int Offset, int Length)>();
            for (int at = 32, offset = 1; dbf[at] != 0x0D; at += 32)
            {
                var name = encoding.GetString(dbf, at, 11).TrimEnd('\0', ' ');
                fields.Add((name, (char)dbf[at + 11], offset, dbf[at + 16]));
                offset += dbf[at + 16];
            }

            var table = new DataTable();
            var selected = columns.Select(column => fields.FirstOrDefault(f => f.Name.Equals(column, StringComparison.OrdinalIgnoreCase))).ToArray();
            for (var i = 0; i < columns.Length; i++)
            {
                if (selected[i].Name == null)
                {
                    throw new OleDbException($"No value given for the unknown field '{columns[i]}'.");
                }
                var type = selected[i].Type == 'D' ? typeof(DateTime) : selected[i].Type == 'L' ? typeof(bool) : selected[i].Type == 'C' ? typeof(string) : typeof(double);
                table.Columns.Add(columns[i], type);
            }

            for (var r = 0; r < records; r++)
            {
                var start = headerLength + r * recordLength;
                if (dbf[start] == '*')
                {
                    continue;
                }
                var row = table.NewRow();
                for (var i = 0; i < selected.Length; i++)
                {
                    var text = encoding.GetString(dbf, start + selected[i].Offset, selected[i].Length);
                    row[i] = Parse(selected[i].Type, text);
                }
                table.Rows.Add(row);
            }
            return table;
        }

        private static object Parse(char type, string text)
        {
            var trimmed = text.Trim();
            switch (type)
            {
                case 'C':
                    return text.TrimEnd();
                case 'D':
                    return trimmed.Length == 0 ? DBNull.Value : (object)DateTime.ParseExact(trimmed, "yyyyMMdd", CultureInfo.InvariantCulture);
                case 'L':
                    return "TtYy".IndexOf(trimmed.FirstOrDefault()) >= 0 ? true : "FfNn".IndexOf(trimmed.FirstOrDefault()) >= 0 ? (object)false : DBNull.Value;
                default:
                    return trimmed.Length == 0 ? DBNull.Value : (object)double.Parse(trimmed, CultureInfo.InvariantCulture);
            }
        }

        public void Dispose()
        {
        }
    }

    public class OleDbDataReader : DbDataReader
    {
        private readonly DataTableReader rows;

        internal OleDbDataReader(DataTableReader rows)
        {
            this.rows = rows;
        }

        public override int Depth => rows.Depth;
        public override int FieldCount => rows.FieldCount;
        public override bool HasRows => rows.HasRows;
        public override bool IsClosed => rows.IsClosed;
        public override int RecordsAffected => rows.RecordsAffected;
        public override object this[int ordinal] => rows[ordinal];
        public override object this[string name] => rows[name];
        public override bool GetBoolean(int ordinal) => rows.GetBoolean(ordinal);
        public override byte GetByte(int ordinal) => rows.GetByte(ordinal);
        public override long GetBytes(int ordinal, long dataOffset, byte[] buffer, int bufferOffset, int length) => rows.GetBytes(ordinal, dataOffset, buffer, bufferOffset, length);
        public override char GetChar(int ordinal) => rows.GetChar(ordinal);
        public override long GetChars(int ordinal, long dataOffset, char[] buffer, int bufferOffset, int length) => rows.GetChars(ordinal, dataOffset, buffer, bufferOffset, length);
        public override string GetDataTypeName(int ordinal) => rows.GetDataTypeName(ordinal);
        public override DateTime GetDateTime(int ordinal) => rows.GetDateTime(ordinal);
        public override decimal GetDecimal(int ordinal) => rows.GetDecimal(ordinal);
        public override double GetDouble(int ordinal) => rows.GetDouble(ordinal);
        public override IEnumerator GetEnumerator() => rows.GetEnumerator();
        public override Type GetFieldType(int ordinal) => rows.GetFieldType(ordinal);
        public override float GetFloat(int ordinal) => rows.GetFloat(ordinal);
        public override Guid GetGuid(int ordinal) => rows.GetGuid(ordinal);
        public override short GetInt16(int ordinal) => rows.GetInt16(ordinal);
        public override int GetInt32(int ordinal) => rows.GetInt32(ordinal);
        public override long GetInt64(int ordinal) => rows.GetInt64(ordinal);
        public override string GetName(int ordinal) => rows.GetName(ordinal);
        public override int GetOrdinal(string name) => rows.GetOrdinal(name);
        public override string GetString(int ordinal) => rows.GetString(ordinal);
        public override object GetValue(int ordinal) => rows.GetValue(ordinal);
        public override int GetValues(object[] values) => rows.GetValues(values);
        public override bool IsDBNull(int ordinal) => rows.IsDBNull(ordinal);
        public override bool NextResult() => rows.NextResult();
        public override bool Read() => rows.Read();
    }
}
