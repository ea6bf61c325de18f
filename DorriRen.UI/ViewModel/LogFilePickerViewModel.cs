/*
 * Lets the user pick a .log file through a file dialog and announces the choice on the shared
 * pick-log-file event. It also takes any model that arrives on that event into its own
 * LogFileModel. Because the event object is a container singleton, MainViewModel subscribes to the
 * same object and resets its lists when a pick arrives.
 */
using DorriRen.Application.Events.PickLogFile;
using DorriRen.Common.Enums;
using DorriRen.Domain.Entities;
using DorriRen.UI.Properties;
using DorriRen.UI.ViewModel.Interfaces;
using GalaSoft.MvvmLight.Command;
using Microsoft.Win32;
using System.Windows.Input;

namespace DorriRen.UI.ViewModel
{
    public class LogFilePickerViewModel : BaseViewModel, ILogFilePickerViewModel
    {
        private readonly IPickLogFileEvent _pickLogFileEvent;
        private LogFileModel _logFileModel;

        /// <summary>
        /// Whatever model arrives on PickLogFileEvent replaces the one shown here, including the
        /// null that MainViewModel publishes after a save or clear.
        /// </summary>
        public LogFilePickerViewModel(IPickLogFileEvent pickLogFileEvent)
        {
            _pickLogFileEvent = pickLogFileEvent;
            _pickLogFileEvent.PickLogFileEvent += (sender, args) =>
            {
                LogFileModel = args.LogFileModel;
            };
        }

        public LogFileModel LogFileModel
        {
            get => _logFileModel;
            set
            {
                _logFileModel = value;
                RaisePropertyChanged(nameof(LogFileModel));
            }
        }

        public ICommand OpenLogFileCommand
        {
            get
            {
                // A new RelayCommand is built on each read of the property. The dialog lists only
                // *.log files, and cancelling leaves the current model untouched and publishes
                // nothing.
                return new RelayCommand(
                    () =>
                    {
                        var openFileDialog = new OpenFileDialog()
                        {
                            Filter = "Log files (*.log)|*.log"
                        };

                        if (openFileDialog.ShowDialog() == true)
                        {
                            // FileName is the full path, which MainViewModel later processes;
                            // SafeFileName is only the name part.
                            LogFileModel = new LogFileModel(openFileDialog.FileName, openFileDialog.SafeFileName);
                            _pickLogFileEvent.OnPickLogFile(LogFileModel);
                        }
                    }
                );
            }
        }
    }
}
