/*
 * Drives the UI view models the way the window would, through one static ViewModelLocator and the
 * services resolved from ServiceLocator. One test walks the pick, process, filter, clear, save and
 * clear-logs cycle against a freshly built database. After each step it checks how LogsCount,
 * CanProcessData and CanSaveData change. The other test waits for the database offset to reach the
 * filters view model and toggles the log panel. Both tests share the static locator.
 */
using System.IO;
using System.Linq;
using System.Threading;
using CommonServiceLocator;
using DorriRen.Application.Events.PickLogFile;
using DorriRen.Common.Enums;
using DorriRen.Domain.Entities;
using DorriRen.UI.ViewModel;
using Xunit;

namespace DorriRen.Tests
{
    public class ViewModelTests
    {
        private static readonly ViewModelLocator Locator = new ViewModelLocator();

        [Fact]
        public void PickProcessFilterResetSaveAndClearThroughTheSharedHandlers()
        {
            LogsTests.CreateDatabase();
            var main = Locator.MainViewModel;
            var filters = Locator.LogFiltersViewModel;
            var picker = Locator.LogFilePickerViewModel;
            var path = LogsTests.WriteLogFile();

            // What the picker's command does once the dialog returns a file.
            ServiceLocator.Current.GetInstance<IPickLogFileEvent>().OnPickLogFile(new LogFileModel(path, Path.GetFileName(path)));
            // The pick event reaches the picker view model and enables processing, while saving
            // stays off until logs exist.
            Assert.Equal(path, picker.LogFileModel.Path);
            Assert.True(main.CanProcessData);
            Assert.False(main.CanSaveData);

            main.ProcessDataCommand.Execute(null);
            // The three SpyMessage lines become three logs. Processing then turns itself off and
            // saving turns on.
            Assert.Equal(3, main.LogsCount);
            Assert.False(main.CanProcessData);
            Assert.True(main.CanSaveData);

            // The id range 2..2 leaves only message b, created at noon. The 60-minute custom
            // offset moves it to noon+1h.
            filters.CurrentFilterRangeType = FilterRangeType.Id;
            filters.MinimumId = 2;
            filters.MaximumId = 2;
            filters.CurrentCustomizeTimeType = CustomizeTimeType.CustomUTC;
            filters.OffsetInMinutes = 60;
            filters.ApplyFiltersCommand.Execute(null);
            Assert.Equal(1, main.LogsCount);
            Assert.Equal(LogsTests.Noon.AddHours(1), main.FilteredLogs.Single().CreatedOn);

            filters.MinimumId = 5;
            filters.ApplyFiltersCommand.Execute(null);
            // A range that matches nothing leaves no logs and turns saving off.
            Assert.Equal(0, main.LogsCount);
            Assert.False(main.CanSaveData);

            // Clearing filters restores all three logs and resets the offset to null.
            filters.ClearFiltersCommand.Execute(null);
            Assert.Equal(3, main.LogsCount);
            Assert.True(main.CanSaveData);
            Assert.Null(filters.OffsetInMinutes);

            // A save the database refuses keeps the logs and lets them be saved again.
            main.FilteredLogs.First().Source = null;
            main.SaveDataToDatabaseCommand.Execute(null);
            // Saving runs in the background, so the test polls for CanSaveData to return instead
            // of asserting at once.
            Assert.True(SpinWait.SpinUntil(() => main.CanSaveData, 10000));
            Assert.Equal(3, main.LogsCount);
            Assert.Empty(LogsTests.StoredRows());
            main.FilteredLogs.First().Source = "localhost";

            // With OverwriteUtcInDatabase set, every stored row gets Utc 0. A successful save
            // empties the list and clears the picked file, which turns both commands off.
            main.OverwriteUtcInDatabase = true;
            main.SaveDataToDatabaseCommand.Execute(null);
            Assert.True(SpinWait.SpinUntil(() => LogsTests.StoredRows().Count == 3 && picker.LogFileModel == null, 10000));
            Assert.All(LogsTests.StoredRows(), row => Assert.Equal(0, row.Utc));
            Assert.Equal(0, main.LogsCount);
            Assert.False(main.CanSaveData);
            Assert.False(main.CanProcessData);

            ServiceLocator.Current.GetInstance<IPickLogFileEvent>().OnPickLogFile(new LogFileModel(path, "relay.log"));
            main.ProcessDataCommand.Execute(null);
            // ClearLogs after processing drops the logs and the picked file, leaving both commands
            // disabled.
            main.ClearLogsCommand.Execute(null);
            Assert.Equal(0, main.LogsCount);
            Assert.Null(picker.LogFileModel);
            Assert.False(main.CanProcessData || main.CanSaveData);
        }

        [Fact]
        public void TheDatabaseOffsetReachesTheFiltersAndTheStatusBarTogglesTheLogPanel()
        {
            var filters = Locator.LogFiltersViewModel;
            // The database offset arrives asynchronously, so the test waits up to ten seconds
            // before checking its value.
            Assert.True(SpinWait.SpinUntil(() => filters.UtcInMinutesFromDatabase != null, 10000));
            Assert.Equal(330, filters.UtcInMinutesFromDatabase);
            Assert.NotEmpty(filters.Timezones);

            var statusBar = Locator.MainViewModel.StatusBarViewModel;
            // Each execution flips the log window's visibility.
            statusBar.ChangeLogVisibilityCommand.Execute(null);
            Assert.True(statusBar.IsLogWindowVisible);
            statusBar.ChangeLogVisibilityCommand.Execute(null);
            Assert.False(statusBar.IsLogWindowVisible);
            Assert.Equal("DorriRen", Locator.MainViewModel.Title);
        }
    }
}
