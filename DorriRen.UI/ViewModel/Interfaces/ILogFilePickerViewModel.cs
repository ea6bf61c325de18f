using System.Windows.Input;
using DorriRen.Domain.Entities;

namespace DorriRen.UI.ViewModel.Interfaces
{
    /// <summary>
    /// The picker of the .log file to import.
    /// </summary>
    public interface ILogFilePickerViewModel
    {
        LogFileModel LogFileModel { get; }
        ICommand OpenLogFileCommand { get; }
    }
}
