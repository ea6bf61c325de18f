using Mediator = DalraNo.Helpers.Mediator.Mediator;
using ConfigurationProperties = DalraNo.Configuration.ConfigurationProperties;
using ConfigurationModelInitialValues =
    DalraNo.Models.ConfigurationModelInitialValues;
using DalraNo.ViewModels.Abstraction;
using static DalraNo.Helpers.Mediator.ViewModelMessages;

namespace DalraNo.ViewModels
{
    /// <summary>
    /// Binds the listening port straight to the shared configuration.
    /// </summary>
    internal class InputPageViewModel : ObservableObject
    {
        public int? ListenPort
        {
            get => ConfigurationProperties.Default.listenPort;
            set
            {
                ConfigurationProperties.Default.listenPort = value;
                OnPropertyChanged();
                CheckForUnsavedChanges();
            }
        }

        /// <summary>
        /// Only the listen port is compared, so a false result here reports this page alone as
        /// unchanged; the main view model keeps the warning while another page differs.
        /// </summary>
        private static void CheckForUnsavedChanges()
        {
            if (ConfigurationModelInitialValues.ListenPortInitialValue != ConfigurationProperties.Default.listenPort)
            {
                Mediator.Instance.NotifyColleagues(UnsavedChanges, true);
                return;
            }
            Mediator.Instance.NotifyColleagues(UnsavedChanges, false);
        }
    }
}
