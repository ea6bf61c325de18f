/*
 * Backs the status bar with a log-panel visibility flag, toggled by a command, and the running
 * assembly's version string.
 */
using DorriRen.UI.ViewModel.Interfaces;
using DorriRen.UI.Properties;
using GalaSoft.MvvmLight.Command;
using System.Reflection;
using System.Windows.Input;

namespace DorriRen.UI.ViewModel
{
    public class StatusBarViewModel : BaseViewModel, IStatusBarViewModel
    {
        private bool _isLogWindowVisible;

        public bool IsLogWindowVisible
        {
            get => _isLogWindowVisible;
            set
            {
                _isLogWindowVisible = value;
                RaisePropertyChanged(nameof(IsLogWindowVisible));
            }
        }

        /// <summary>
        /// Read from the executing assembly, which is this UI assembly, on each get, and formatted
        /// by Version.ToString.
        /// </summary>
        public string VersionInfo => Assembly.GetExecutingAssembly().GetName().Version.ToString();

        public ICommand ChangeLogVisibilityCommand
        {
            get
            {
                return new RelayCommand(() =>
                {
                    // Each run inverts the flag; it starts false, so the first run sets it to
                    // true.
                    IsLogWindowVisible = !IsLogWindowVisible;
                }

                );
            }
        }
    }
}
