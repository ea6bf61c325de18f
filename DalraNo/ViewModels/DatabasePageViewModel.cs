/*
 * Exposes four database settings for binding on the Database page. Each property reads and writes
 * a field of the shared ConfigurationProperties.Default object directly, so the page keeps no copy
 * of its own. Every setter then reruns the page's change check, which broadcasts its verdict
 * through the Mediator.
 */
using DalraNo.Configuration;
using DalraNo.Helpers.Mediator;
using DalraNo.Models;
using DalraNo.ViewModels.Abstraction;

namespace DalraNo.ViewModels
{
    internal class DatabasePageViewModel : ObservableObject
    {
        /// <summary>
        /// The field is written before the check so that the comparison sees the new value. The
        /// event name must match the property name exactly or bindings will not refresh.
        /// </summary>
        public bool ReadDictionaryFiles
        {
            get { return ConfigurationProperties.Default.readDictionaryFiles; }
            set
            {
                ConfigurationProperties.Default.readDictionaryFiles = value;
                OnPropertyChanged("ReadDictionaryFiles");
                CheckForUnsavedChanges();
            }
        }

        /// <summary>
        /// Nullable, so the comparison uses lifted ==, where two nulls are equal and a null against
        /// any number counts as changed.
        /// </summary>
        public int? UpdateDictionariesIntervalMinutes
        {
            get { return ConfigurationProperties.Default.updateDictionariesIntervalMinutes; }
            set
            {
                ConfigurationProperties.Default.updateDictionariesIntervalMinutes = value;
                OnPropertyChanged("UpdateDictionariesIntervalMinutes");
                CheckForUnsavedChanges();
            }
        }

        /// <summary>
        /// The event and the check run even when the value did not change; the same verdict is then
        /// sent again.
        /// </summary>
        public int? MessageSize
        {
            get { return ConfigurationProperties.Default.messageSize; }
            set
            {
                ConfigurationProperties.Default.messageSize = value;
                OnPropertyChanged("MessageSize");
                CheckForUnsavedChanges();
            }
        }

        public bool ReadGndFiles
        {
            get { return ConfigurationProperties.Default.readGNDFiles; }
            set
            {
                ConfigurationProperties.Default.readGNDFiles = value;
                OnPropertyChanged("ReadGndFiles");
                CheckForUnsavedChanges();
            }
        }

        /// <summary>
        /// Compares only the four settings this page owns against their loaded values and
        /// broadcasts whether any differ. The result covers this page alone; the main view model
        /// keeps the warning while a setting on another page still differs.
        /// </summary>
        private static void CheckForUnsavedChanges()
        {
            // Example: if MessageSize was loaded as 1024 and is set to 2048, the third test fails
            // and true is sent; setting it back to 1024 makes all four match again and false is
            // sent.
            if (ConfigurationModelInitialValues.ReadDictionaryFilesInitialValue == ConfigurationProperties.Default.readDictionaryFiles &&
                ConfigurationModelInitialValues.UpdateDictionariesIntervalMinutesInitialValue == ConfigurationProperties.Default.updateDictionariesIntervalMinutes &&
                ConfigurationModelInitialValues.MessageSizeInitialValue == ConfigurationProperties.Default.messageSize &&
                ConfigurationModelInitialValues.ReadGNDFilesInitialValue == ConfigurationProperties.Default.readGNDFiles)
            {
                Mediator.Instance.NotifyColleagues(ViewModelMessages.UnsavedChanges, false);
                return;
            }

            Mediator.Instance.NotifyColleagues(ViewModelMessages.UnsavedChanges, true);
        }
    }
}
