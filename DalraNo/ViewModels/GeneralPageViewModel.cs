/*
 * Backs the General page with thirteen settings, each a pass-through to a field of the shared
 * ConfigurationProperties.Default object. Several property names differ from their field names,
 * and the string given to OnPropertyChanged is the property name in every setter. A setter stores
 * the value, raises the change event and then reruns the page's check. The check compares all
 * thirteen fields with their values from ConfigurationModelInitialValues and sends a single true
 * or false through the Mediator.
 */
using DalraNo.Configuration;
using DalraNo.Helpers.Mediator;
using DalraNo.Models;
using DalraNo.ViewModels.Abstraction;

namespace DalraNo.ViewModels
{
    internal class GeneralPageViewModel : ObservableObject
    {
        /// <summary>
        /// Strings are compared with ==, which compares their characters exactly. A change of
        /// letter case therefore counts as a change, and so does an empty string set where a null
        /// was loaded.
        /// </summary>
        public string UpdaterSchedule
        {
            get { return ConfigurationProperties.Default.updaterSchedule; }
            set
            {
                ConfigurationProperties.Default.updaterSchedule = value;
                OnPropertyChanged("UpdaterSchedule");
                CheckForUnsavedChanges();
            }
        }

        /// <summary>
        /// For int? settings, == is true only when both sides are null or both hold the same
        /// number; a null against 0 counts as changed.
        /// </summary>
        public int? MaxQueueSize
        {
            get { return ConfigurationProperties.Default.maxQueueSize; }
            set
            {
                ConfigurationProperties.Default.maxQueueSize = value;
                OnPropertyChanged("MaxQueueSize");
                CheckForUnsavedChanges();
            }
        }

        public bool SupportSystemStatusExchange
        {
            get { return ConfigurationProperties.Default.supportSystemStatusExchange; }
            set
            {
                ConfigurationProperties.Default.supportSystemStatusExchange = value;
                OnPropertyChanged("SupportSystemStatusExchange");
                CheckForUnsavedChanges();
            }
        }

        /// <summary>
        /// Bound as ExchangeIpUsage but stored in exchangedIPUsage; the event carries the property
        /// name, because that is what bindings listen for.
        /// </summary>
        public bool ExchangeIpUsage
        {
            get { return ConfigurationProperties.Default.exchangedIPUsage; }
            set
            {
                ConfigurationProperties.Default.exchangedIPUsage = value;
                OnPropertyChanged("ExchangeIpUsage");
                CheckForUnsavedChanges();
            }
        }

        /// <summary>
        /// This setting and SendAliveMessageInterval below have separate fields and separate
        /// initial values; changing one leaves the other untouched.
        /// </summary>
        public int? SendAliveIntervalMinutes
        {
            get { return ConfigurationProperties.Default.sendAliveIntervalMinutes; }
            set
            {
                ConfigurationProperties.Default.sendAliveIntervalMinutes = value;
                OnPropertyChanged("SendAliveIntervalMinutes");
                CheckForUnsavedChanges();
            }
        }

        public bool ForceRelayReceivedOn
        {
            get { return ConfigurationProperties.Default.forceRelayReceivedOn; }
            set
            {
                ConfigurationProperties.Default.forceRelayReceivedOn = value;
                OnPropertyChanged("ForceRelayReceivedOn");
                CheckForUnsavedChanges();
            }
        }

        /// <summary>
        /// As with every setter here, the event fires and the check runs even when the new value
        /// equals the old one.
        /// </summary>
        public bool SnifferMode
        {
            get { return ConfigurationProperties.Default.snifferMode; }
            set
            {
                ConfigurationProperties.Default.snifferMode = value;
                OnPropertyChanged("SnifferMode");
                CheckForUnsavedChanges();
            }
        }

        public int? SenderRetryOnErrorIntervalSeconds
        {
            get { return ConfigurationProperties.Default.senderRetryOnErrorIntervalSeconds; }
            set
            {
                ConfigurationProperties.Default.senderRetryOnErrorIntervalSeconds = value;
                OnPropertyChanged("SenderRetryOnErrorIntervalSeconds");
                CheckForUnsavedChanges();
            }
        }

        public bool IncludePropertiesInHexadecimal
        {
            get { return ConfigurationProperties.Default.includePropertiesInHexadecimal; }
            set
            {
                ConfigurationProperties.Default.includePropertiesInHexadecimal = value;
                OnPropertyChanged("IncludePropertiesInHexadecimal");
                CheckForUnsavedChanges();
            }
        }

        /// <summary>
        /// Stored in tmpDir and checked against TmpDirInitialValue; the property name matches
        /// neither.
        /// </summary>
        public string TempDir
        {
            get { return ConfigurationProperties.Default.tmpDir; }
            set
            {
                ConfigurationProperties.Default.tmpDir = value;
                OnPropertyChanged("TempDir");
                CheckForUnsavedChanges();
            }
        }

        /// <summary>
        /// Stored in dbfDirEnvVarName and checked against DbfDirEnvVarNameInitialValue.
        /// </summary>
        public string DbDirEnvVarName
        {
            get { return ConfigurationProperties.Default.dbfDirEnvVarName; }
            set
            {
                ConfigurationProperties.Default.dbfDirEnvVarName = value;
                OnPropertyChanged("DbDirEnvVarName");
                CheckForUnsavedChanges();
            }
        }

        /// <summary>
        /// Unlike most settings here, the field and the initial value are named after the property
        /// itself, with a leading capital.
        /// </summary>
        public int? SendAliveMessageInterval
        {
            get { return ConfigurationProperties.Default.SendAliveMessageInterval; }
            set
            {
                ConfigurationProperties.Default.SendAliveMessageInterval = value;
                OnPropertyChanged("SendAliveMessageInterval");
                CheckForUnsavedChanges();
            }
        }

        public bool SupportAliveMessages
        {
            get { return ConfigurationProperties.Default.SupportAliveMessages; }
            set
            {
                ConfigurationProperties.Default.SupportAliveMessages = value;
                OnPropertyChanged("SupportAliveMessages");
                CheckForUnsavedChanges();
            }
        }

        /// <summary>
        /// Must list every property this page exposes; a setting left out of the comparison would
        /// never raise the unsaved flag. As on the Database page, the verdict reflects only these
        /// settings, and the main view model combines it with the other pages'.
        /// </summary>
        private static void CheckForUnsavedChanges()
        {
            // The && chain stops at the first field that differs, so one changed setting is enough
            // to send true. Example: MaxQueueSize is loaded as 100; setting it to 200 sends true,
            // and setting it back to 100 sends false as long as the other twelve fields still
            // match.
            if (ConfigurationModelInitialValues.UpdaterScheduleInitialValue == ConfigurationProperties.Default.updaterSchedule &&
                ConfigurationModelInitialValues.MaxQueueSizeInitialValue == ConfigurationProperties.Default.maxQueueSize &&
                ConfigurationModelInitialValues.SupportSystemStatusExchangeInitialValue == ConfigurationProperties.Default.supportSystemStatusExchange &&
                ConfigurationModelInitialValues.ExchangedIPUsageInitialValue == ConfigurationProperties.Default.exchangedIPUsage &&
                ConfigurationModelInitialValues.SendAliveIntervalMinutesInitialValue == ConfigurationProperties.Default.sendAliveIntervalMinutes &&
                ConfigurationModelInitialValues.ForceRelayReceivedOnInitialValue == ConfigurationProperties.Default.forceRelayReceivedOn &&
                ConfigurationModelInitialValues.SnifferModeInitialValue == ConfigurationProperties.Default.snifferMode &&
                ConfigurationModelInitialValues.SenderRetryOnErrorIntervalSecondsInitialValue == ConfigurationProperties.Default.senderRetryOnErrorIntervalSeconds &&
                ConfigurationModelInitialValues.IncludePropertiesInHexadecimalInitialValue == ConfigurationProperties.Default.includePropertiesInHexadecimal &&
                ConfigurationModelInitialValues.TmpDirInitialValue == ConfigurationProperties.Default.tmpDir &&
                ConfigurationModelInitialValues.DbfDirEnvVarNameInitialValue == ConfigurationProperties.Default.dbfDirEnvVarName &&
                ConfigurationModelInitialValues.SendAliveMessageIntervalInitialValue == ConfigurationProperties.Default.SendAliveMessageInterval &&
                ConfigurationModelInitialValues.SupportAliveMessagesInitialValue == ConfigurationProperties.Default.SupportAliveMessages)
            {
                // False is broadcast as well as true, so clearing the last difference also reaches
                // the listeners.
                Mediator.Instance.NotifyColleagues(ViewModelMessages.UnsavedChanges, false);
                return;
            }

            Mediator.Instance.NotifyColleagues(ViewModelMessages.UnsavedChanges, true);
        }
    }
}
