/*
 * Registers the five view model interfaces against their concrete classes in the SimpleIoc default
 * container, with a log line before and after.
 */
using DorriRen.Application.Logging;
using GalaSoft.MvvmLight.Ioc;

namespace DorriRen.UI.Registration
{
    public static class ViewModelRegistration
    {
        private static readonly NLog.ILogger _logger = LoggerFactory.Logger;
        
        public static void RegisterViewModels()
        {
            _logger.Info("Registering view models...");

            // MainViewModel's constructor asks for IStatusBarViewModel, which SimpleIoc resolves
            // when the main view model is first requested, so the order of registrations within
            // this method does not matter.
            SimpleIoc.Default.Register<ViewModel.Interfaces.IMainViewModel, ViewModel.MainViewModel>();
            SimpleIoc.Default.Register<ViewModel.Interfaces.ILogFiltersViewModel, ViewModel.LogFiltersViewModel>();
            SimpleIoc.Default.Register<ViewModel.Interfaces.ILogFilePickerViewModel, ViewModel.LogFilePickerViewModel>();
            SimpleIoc.Default.Register<ViewModel.Interfaces.ILogViewerViewModel, ViewModel.LogViewerViewModel>();
            SimpleIoc.Default.Register<ViewModel.Interfaces.IStatusBarViewModel, ViewModel.StatusBarViewModel>();

            _logger.Info("> View models registered successfully");
        }
    }
}
