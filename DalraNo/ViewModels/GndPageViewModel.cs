/*
 * Exposes three GND settings for binding, reading and writing them directly on
 * ConfigurationProperties.Default. Each setter stores the new value, raises PropertyChanged and
 * then runs CheckForUnsavedChanges. That check compares all three current settings with the values
 * recorded in ConfigurationModelInitialValues and broadcasts UnsavedChanges through the Mediator
 * singleton: true at the first setting that differs, false when all three match.
 */
using Mediator = DalraNo.Helpers.Mediator.Mediator;
using ConfigurationProperties = DalraNo.Configuration.ConfigurationProperties;
using ConfigurationModelInitialValues =
    DalraNo.Models.ConfigurationModelInitialValues;
using DalraNo.ViewModels.Abstraction;
using static DalraNo.Helpers.Mediator.ViewModelMessages;

namespace DalraNo.ViewModels
{
    internal class GndPageViewModel : ObservableObject
    {
        public int? GndRetrieveFilesPastDays
        {
            get => ConfigurationProperties.Default.GNDRetrieveFilesPastDays;
            set
            {
                ConfigurationProperties.Default.GNDRetrieveFilesPastDays = value;
                OnPropertyChanged();
                // The check comes after the store, so it compares the value just entered rather
                // than the previous one.
                CheckForUnsavedChanges();
            }
        }

        public int? GndRetrieveFilesPastDaysMax
        {
            get => ConfigurationProperties.Default.GNDRetrieveFilesPastDaysMax;
            set
            {
                ConfigurationProperties.Default.GNDRetrieveFilesPastDaysMax = value;
                OnPropertyChanged();
                CheckForUnsavedChanges();
            }
        }

        public int? MaxAttemptsToSendGndData
        {
            get => ConfigurationProperties.Default.SettingMaxAttemptsToSendGNDData;
            set
            {
                ConfigurationProperties.Default.SettingMaxAttemptsToSendGNDData = value;
                OnPropertyChanged();
                CheckForUnsavedChanges();
            }
        }

        /// <summary>
        /// All three settings are compared on every call, not only the one whose setter ran.
        /// Example: if the past-days value was edited and the max value then changes, the result is
        /// still true until both are back at their initial values.
        /// </summary>
        private static void CheckForUnsavedChanges()
        {
            // These are int? comparisons: null equals null, and null differs from any number.
            // Clearing a field that started with a value therefore counts as a change.
            if (ConfigurationModelInitialValues.GNDRetrieveFilesPastDaysInitialValue !=
                ConfigurationProperties.Default.GNDRetrieveFilesPastDays)
            {
                Mediator.Instance.NotifyColleagues(UnsavedChanges, true);
                return;
            }
            
            if(ConfigurationModelInitialValues.GNDRetrieveFilesPastDaysMaxInitialValue !=
                ConfigurationProperties.Default.GNDRetrieveFilesPastDaysMax)
            {
                Mediator.Instance.NotifyColleagues(UnsavedChanges, true);
                return;
            }
            
            if(ConfigurationModelInitialValues.MaxAttemptsToSendGNDDataInitialValue !=
                ConfigurationProperties.Default.SettingMaxAttemptsToSendGNDData)
            {
                Mediator.Instance.NotifyColleagues(UnsavedChanges, true);
                return;
            }
            // False speaks for this page only; the warning stays while another page holds an
            // unsaved change.
            Mediator.Instance.NotifyColleagues(UnsavedChanges, false);
        }
    }
}
