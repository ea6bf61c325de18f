using System.Windows.Input;

namespace DorriRen.UI.ViewModel.Interfaces
{
    /// <summary>
    /// The status bar: the version and the log panel switch.
    /// </summary>
    public interface IStatusBarViewModel
    {
        bool IsLogWindowVisible { get; set; }
        string VersionInfo { get; }
        ICommand ChangeLogVisibilityCommand { get; }
    }
}
