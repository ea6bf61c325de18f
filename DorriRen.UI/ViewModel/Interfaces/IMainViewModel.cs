using System.Collections.ObjectModel;
using System.Windows.Input;
using DorriRen.Domain.Entities;

namespace DorriRen.UI.ViewModel.Interfaces
{
    /// <summary>
    /// The main panel: processing the picked file, the filtered grid, saving and clearing.
    /// </summary>
    public interface IMainViewModel
    {
        string Title { get; }
        IStatusBarViewModel StatusBarViewModel { get; }
        ObservableCollection<LogModel> FilteredLogs { get; }
        int LogsCount { get; }
        bool CanProcessData { get; }
        bool CanSaveData { get; }
        bool OverwriteUtcInDatabase { get; set; }
        ICommand ProcessDataCommand { get; }
        ICommand SaveDataToDatabaseCommand { get; }
        ICommand ClearLogsCommand { get; }
    }
}
