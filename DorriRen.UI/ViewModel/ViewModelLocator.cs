/*
 * Sets up dependency injection when constructed and hands out view models from the SimpleIoc
 * container through the CommonServiceLocator facade. The constructor must run before any property
 * getter, since it sets the locator provider and performs all registrations. Each getter returns
 * the container's shared default instance, so repeated bindings get the same view model.
 */
using CommonServiceLocator;
using DorriRen.Application.Logging;
using DorriRen.Common.Utils;
using DorriRen.UI.Registration;
using DorriRen.UI.ViewModel.Interfaces;
using GalaSoft.MvvmLight.Ioc;

namespace DorriRen.UI.ViewModel
{
    public class ViewModelLocator
    {
        private static readonly NLog.ILogger _logger = LoggerFactory.Logger;

        #region Public Constructors

        public ViewModelLocator()
        {
            _logger.Info($"Application {Utils.ExecutingAssemblyName} started...");
            // ServiceLocator.Current resolves through this provider, so without it none of the
            // getters below could resolve anything.
            ServiceLocator.SetLocatorProvider(() => SimpleIoc.Default);
            ViewModelRegistration.RegisterViewModels();
            ServicesRegistration.RegisterServices();
            _logger.Info("> Application registered successfully");
        }

        #endregion Public Constructors

        #region Public Properties

        /// <summary>
        /// No property here returns the status bar view model; it is reachable only through
        /// MainViewModel.StatusBarViewModel.
        /// </summary>
        public IMainViewModel MainViewModel =>
            ServiceLocator.Current.GetInstance<IMainViewModel>();

        public ILogFiltersViewModel LogFiltersViewModel =>
            ServiceLocator.Current.GetInstance<ILogFiltersViewModel>();

        public ILogFilePickerViewModel LogFilePickerViewModel =>
            ServiceLocator.Current.GetInstance<ILogFilePickerViewModel>();

        public ILogViewerViewModel LogViewerViewModel =>
            ServiceLocator.Current.GetInstance<ILogViewerViewModel>();

        #endregion Public Properties

        #region Public Methods

        public static void Cleanup()
        {
        }

        #endregion Public Methods
    }
}
