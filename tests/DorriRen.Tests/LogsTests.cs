/*
 * Exercises the log pipeline from end to end. A temporary relay log is parsed by LogsProcessor,
 * then filtered by id, by date and by time shift, and finally written in batches to a freshly
 * rebuilt database that is read back with Dapper. WriteLogFile, CreateDatabase, StoredRows and
 * Noon are internal so the view-model tests can reuse them. The assembly attribute turns off
 * parallel test runs because the database tests delete and rebuild the same database files. Each
 * test builds its own processor through Processor().
 */
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Dapper;
using DorriRen.Application.Params;
using DorriRen.Application.SmartEnums;
using DorriRen.Common.Configuration;
using DorriRen.Domain.Entities;
using DorriRen.Infrastructure.Repositories;
using DorriRen.Infrastructure.Services;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace DorriRen.Tests
{
    public class LogsTests
    {
        /// <summary>
        /// Base instant for every generated timestamp, so tests compare against offsets of it
        /// rather than literal times.
        /// </summary>
        internal static readonly DateTime Noon = new DateTime(2024, 1, 15, 12, 0, 0);

        /// <summary>Writes a relay log: two SpyMessage lines out of date order among other lines.</summary>
        internal static string WriteLogFile(params string[] extraLines)
        {
            // Each call gets a new unique temporary directory, so log files from different calls
            // do not collide.
            var path = Path.Combine(Directory.CreateTempSubdirectory().FullName, "relay.log");
            // The first line is the latest message (noon+2h), the second is not a SpyMessage, and
            // the third and fourth are at noon and noon+1h. Any extra lines are appended after
            // these four.
            File.WriteAllLines(path, new[]
            {
                $"{Noon.AddHours(2):s}|<SpyMessage Id=\"a\" />",
                "starting relay",
                $"{Noon:s}|<SpyMessage Id=\"b\" />",
                $"{Noon.AddHours(1):s}|<SpyMessage Id=\"c\" />",
            }.Concat(extraLines));
            return path;
        }

        /// <summary>Runs the shipped schema script through the stand-in on a fresh database.</summary>
        internal static void CreateDatabase()
        {
            // Pooled SQLite connections are cleared first so they release the database files
            // before the files are deleted.
            Microsoft.Data.Sqlite.SqliteConnection.ClearAllPools();
            // Both files are deleted so the schema script runs against an empty database each
            // time.
            File.Delete("DorriRen.db");
            File.Delete("IN.db");
            // Opens with the connection string of the selected profile, the same lookup StoredRows
            // uses.
            using var connection = new SqlConnection(Profile.Create(ConfigurationReader.SelectedProfile).ConnectionString);
            connection.Open();
            // The script is read from the Database folder under the test binaries' directory, not
            // from the working directory.
            connection.Execute(File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "Database", "RawData.sql")));
        }

        /// <summary>
        /// Returns every stored row in insertion order (by Id) as its data and nullable Utc, so
        /// tests can check both order and whether an offset was written.
        /// </summary>
        internal static List<(string Data, int? Utc)> StoredRows()
        {
            using var connection = new SqlConnection(Profile.Create(ConfigurationReader.SelectedProfile).ConnectionString);
            connection.Open();
            return connection.Query<(string, int?)>("SELECT Data, Utc FROM [IN]._RawData ORDER BY Id").ToList();
        }

        /// <summary>
        /// Wires real reader, repository and timezone components, so these tests touch the file
        /// system and database rather than mocks.
        /// </summary>
        private static LogsProcessor Processor() =>
            new LogsProcessor(new LogsReader(), new LogsRepository(), new TimezoneManager(new TimezoneRepository()));

        [Fact]
        public void ProcessLogsFileKeepsSpyMessagesNumberedByLineAndOrderedByDate()
        {
            var logs = Processor().ProcessLogsFile(WriteLogFile()).ToList();
            // Sorting by date gives b, c, a. Their ids 2, 3, 1 show that numbering follows the
            // order of SpyMessage lines in the file (a=1, b=2, c=3), and the plain line takes no
            // number.
            Assert.Equal(new[] { 2, 3, 1 }, logs.Select(l => l.Id));
            Assert.Equal(new[] { Noon, Noon.AddHours(1), Noon.AddHours(2) }, logs.Select(l => l.CreatedOn));
            Assert.Equal("<SpyMessage Id=\"b\" />", logs[0].Data);
        }

        [Fact]
        public void ProcessLogsFileGivesNothingForABadLineOrAMissingFile()
        {
            // One line whose date part does not parse makes the whole file yield nothing, not just
            // that line. A missing path also yields an empty sequence instead of throwing.
            Assert.Empty(Processor().ProcessLogsFile(WriteLogFile("not a date|<SpyMessage />")));
            Assert.Empty(Processor().ProcessLogsFile("/no/such/file.log"));
        }

        /// <summary>
        /// Four logs with ids 1 to 4, created at noon, noon+1h, noon+2h and noon+3h.
        /// </summary>
        private static List<LogModel> Logs() => Enumerable.Range(0, 4).Select(i => new LogModel(i + 1, "localhost", "data", Noon.AddHours(i))).ToList();

        [Fact]
        public void FilterLogsByIdsAndDates()
        {
            var processor = Processor();
            // Bounds are inclusive at both ends: ids 2..3 keep logs 2 and 3, and dates
            // noon+1h..noon+2h keep the same two.
            var byIds = processor.FilterLogs(new LogFilterParams { MinimumId = 2, MaximumId = 3 }, Logs());
            Assert.Equal(new[] { 2, 3 }, byIds.Select(l => l.Id));
            var byDates = processor.FilterLogs(new LogFilterParams { StartDate = Noon.AddHours(1), EndDate = Noon.AddHours(2) }, Logs());
            Assert.Equal(new[] { 2, 3 }, byDates.Select(l => l.Id));
            // With only an end date the start is open, so noon+1h keeps logs 1 and 2.
            Assert.Equal(new[] { 1, 2 }, processor.FilterLogs(new LogFilterParams { EndDate = Noon.AddHours(1) }, Logs()).Select(l => l.Id));
        }

        [Fact]
        public void FilterLogsShiftsByTheOffsetOrTheZoneAndTheZoneWins()
        {
            var processor = Processor();
            // A custom zone fixed at +1 hour; its name strings are only labels.
            var zone = TimeZoneInfo.CreateCustomTimeZone("test", TimeSpan.FromHours(1), "test", "Central European Standard Time");
            // EndDate is set to MaxValue so the date filter keeps every log while the shift of the
            // first log (noon) is checked.
            var shifted = processor.FilterLogs(new LogFilterParams { OffsetInMinutes = 90, EndDate = DateTime.MaxValue }, Logs()).First();
            // A 90-minute offset adds 90 minutes to CreatedOn and stores the negated value, -90,
            // in Utc.
            Assert.Equal((Noon.AddMinutes(90), -90), (shifted.CreatedOn, shifted.Utc));
            var zoned = processor.FilterLogs(new LogFilterParams { Timezone = zone, EndDate = DateTime.MaxValue }, Logs()).First();
            // A +1 hour zone instead subtracts an hour (noon becomes 11:00) and stores +60, the
            // opposite sign convention to the offset case.
            Assert.Equal((Noon.AddHours(-1), 60), (zoned.CreatedOn, zoned.Utc));
            var both = processor.FilterLogs(new LogFilterParams { OffsetInMinutes = 90, Timezone = zone, EndDate = DateTime.MaxValue }, Logs()).First();
            // With both set, the zone's result is used and the offset is ignored.
            Assert.Equal(Noon.AddHours(-1), both.CreatedOn);
        }

        [Fact]
        public void EachTimeChoiceBuildsItsOwnParams()
        {
            var zone = TimeZoneInfo.Utc;
            // Every choice gets identical inputs, so any difference in the resulting params comes
            // from the choice alone.
            LogFilterParams Build(CustomizeTimeSmartEnum choice) => choice.BuildLogFilterParams(2, 9, Noon, Noon.AddDays(1), 30, zone);
            // None keeps the ids and start date but carries neither offset nor zone.
            Assert.Equal((2, 9, (DateTime?)Noon, (int?)null, (TimeZoneInfo)null), Tuple(Build(CustomizeTimeSmartEnum.None)));
            Assert.Equal((2, 9, (DateTime?)Noon, (int?)30, (TimeZoneInfo)null), Tuple(Build(CustomizeTimeSmartEnum.CustomOffset)));
            Assert.Equal((2, 9, (DateTime?)Noon, (int?)null, zone), Tuple(Build(CustomizeTimeSmartEnum.Timezone)));
            // FromDatabase carries the offset passed in, the same as CustomOffset.
            Assert.Equal((2, 9, (DateTime?)Noon, (int?)30, (TimeZoneInfo)null), Tuple(Build(CustomizeTimeSmartEnum.FromDatabase)));
            // FromValue maps the plain enum value back to the same smart-enum instance.
            Assert.Same(CustomizeTimeSmartEnum.FromDatabase, CustomizeTimeSmartEnum.FromValue((int)DorriRen.Common.Enums.CustomizeTimeType.FromDatabase));
        }

        /// <summary>
        /// Projects the fields the choice affects into one tuple so a single Assert.Equal compares
        /// them all; EndDate is left out.
        /// </summary>
        private static (int, int, DateTime?, int?, TimeZoneInfo) Tuple(LogFilterParams p) => (p.MinimumId, p.MaximumId, p.StartDate, p.OffsetInMinutes, p.Timezone);

        [Fact]
        public async Task StoreLogsInDatabaseWritesEveryBatchWithOrWithoutUtc()
        {
            CreateDatabase();
            // Enough logs to need more than one batch. The first log is moved 30 minutes earlier
            // and the last carries milliseconds.
            var logs = Enumerable.Range(1, 450).Select(i => new LogModel(i, "localhost", "log " + i, Noon)).ToList();
            logs[0].CreatedOn = Noon.AddMinutes(-30);
            logs[449].CreatedOn = Noon.AddMilliseconds(250);
            var processor = Processor();

            await processor.StoreLogsInDatabase(logs);
            // The second call appends the first log again with the overwrite flag, which gives
            // that row a Utc value (30 here); rows from the first call keep a null Utc.
            await processor.StoreLogsInDatabase(logs.Take(1), true);

            var rows = StoredRows();
            // 450 rows from the first call plus the one appended row.
            Assert.Equal(451, rows.Count);
            Assert.Equal(("log 450", (int?)null), rows[449]);
            Assert.Equal(("log 1", (int?)30), rows[450]);
            using var connection = new SqlConnection(Profile.Create(ConfigurationReader.SelectedProfile).ConnectionString);
            connection.Open();
            // Reading CreatedOn back equal to the in-memory value shows the 250 ms survive the
            // round trip.
            Assert.Equal(logs[449].CreatedOn, connection.QuerySingle<DateTime>("SELECT CreatedOn FROM [IN]._RawData WHERE Id = 450"));
        }

        [Fact]
        public async Task StoreLogsInDatabaseWhoseLaterBatchFailsLeavesNoRows()
        {
            CreateDatabase();
            var logs = Enumerable.Range(1, 450).Select(i => new LogModel(i, "localhost", "log " + i, Noon)).ToList();
            // A null Source on the last log makes only a later batch fail. The empty table
            // afterwards shows that the earlier batches are not kept either.
            logs[449].Source = null;

            await Assert.ThrowsAnyAsync<Exception>(() => Processor().StoreLogsInDatabase(logs));

            Assert.Empty(StoredRows());
        }

        [Fact]
        public async Task TheDatabaseUtcOffsetComesThroughTheStandIn()
        {
            // The expected value is the machine's current local UTC offset in minutes, and it must
            // be non-zero so a zero default cannot match by chance.
            var expected = (int)TimeZoneInfo.Local.GetUtcOffset(DateTime.Now).TotalMinutes;
            Assert.NotEqual(0, expected);
            Assert.Equal(expected, await new TimezoneManager(new TimezoneRepository()).GetUtcInMinutesFromDatabaseAsync());
        }

        [Fact]
        public void ConfigurationReaderGivesTheSelectedProfile()
        {
            // Pins the profile selection and its connection string, which CreateDatabase and
            // StoredRows depend on. An unknown profile name throws KeyNotFoundException.
            Assert.Equal("Local", ConfigurationReader.SelectedProfile);
            Assert.Equal("Data Source=DorriRen.db", ConfigurationReader.GetProfile("Local").ConnectionString);
            Assert.Throws<KeyNotFoundException>(() => ConfigurationReader.GetProfile("Missing"));
        }
    }
}
