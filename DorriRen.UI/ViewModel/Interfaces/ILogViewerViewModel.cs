using System.Windows.Input;

namespace DorriRen.UI.ViewModel.Interfaces
{
    /// <summary>
    /// The panel of the application's own log events.
    /// </summary>
    public interface ILogViewerViewModel
    {
        ICommand ClearLogCommand { get; }
    }
}
