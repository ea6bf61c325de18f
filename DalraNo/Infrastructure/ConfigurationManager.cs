/*
 * Coordinates the configuration lifecycle through one static ConfigurationLoader and one
 * ConfigurationWriter. It loads the startup file, a user-picked file or an embedded template,
 * saves to the currently selected file, and discards edits. After each load or save it snapshots
 * the current settings into ConfigurationModelInitialValues, the baseline that DiscardChanges
 * later restores. It then tells mediator colleagues there are no unsaved changes. The selected
 * path is shared state that decides where SaveConfiguration writes.
 */
using DalraNo.Configuration;
using DalraNo.Helpers.Mediator;
using DalraNo.Models;
using Microsoft.Win32;

namespace DalraNo.Infrastructure
{
    internal static class ConfigurationManager
    {
        /// <summary>
        /// Folder holding the startup Configuration.json, and also the folder the open-file dialog
        /// starts in.
        /// </summary>
        private const string ConfigurationPath = @"C:\Program Files (x86)\PrisaZa\AlohaSpyRelay";

        private static readonly ConfigurationLoader _configurationLoader;
        private static readonly ConfigurationWriter _configurationWriter;
        /// <summary>
        /// Target of SaveConfiguration. LoadOnStartup and a confirmed dialog load set it, but a
        /// template load does not, so saving after a template writes the template's values to
        /// whichever file was selected before.
        /// </summary>
        private static string _selectedConfigurationPath;

        static ConfigurationManager()
        {
            _configurationLoader = new ConfigurationLoader();
            _configurationWriter = new ConfigurationWriter();
        }

        /// <summary>
        /// Loads first, then records the path and takes the snapshot. The snapshot has to come
        /// after the load so that a discard returns to the values just read, not to whatever was in
        /// the settings beforehand.
        /// </summary>
        public static void LoadOnStartup()
        {
            _configurationLoader.LoadConfiguration($"{ConfigurationPath}\\Configuration.json");
            _selectedConfigurationPath = $"{ConfigurationPath}\\Configuration.json";
            SetInitialValues();
            
            Mediator.Instance.NotifyColleagues(ViewModelMessages.UnsavedChanges, false);
        }

        public static void LoadConfiguration()
        {
            OpenFileDialog openFileDialog = new OpenFileDialog { Multiselect = false, Filter = "JSON files (*.json)|*.json|Text files (*.txt)|*.txt|All files (*.*)|*.*",  InitialDirectory = ConfigurationPath };

            // ShowDialog returns a nullable bool, so comparing to true treats both cancel (false)
            // and no result (null) as doing nothing: the path, settings and snapshot stay
            // unchanged.
            if (openFileDialog.ShowDialog() == true)
            {
                _selectedConfigurationPath = openFileDialog.FileName;
                _configurationLoader.LoadConfiguration(openFileDialog.FileName);
                SetInitialValues();

                Mediator.Instance.NotifyColleagues(ViewModelMessages.UnsavedChanges, false);
            }
        }

        /// <summary>
        /// A resource name that does not exist loads nothing, yet the snapshot is still retaken
        /// from the unchanged settings and the unsaved-changes state is still cleared.
        /// </summary>
        public static void LoadTemplateConfiguration(string resourceName)
        {
            _configurationLoader.LoadTemplate(resourceName);
            SetInitialValues();

            Mediator.Instance.NotifyColleagues(ViewModelMessages.UnsavedChanges, false);
        }

        public static void SaveConfiguration()
        {
            _configurationWriter.SaveConfiguration(_selectedConfigurationPath);
            // Retaking the snapshot after writing makes the saved values the new baseline, so a
            // later discard returns to what was just written.
            SetInitialValues();
            
            Mediator.Instance.NotifyColleagues(ViewModelMessages.UnsavedChanges, false);
        }

        public static void DiscardChanges()
        {
            // Guarded by the UnsavedChanges setting, which nothing in this class sets. When it is
            // false, nothing is restored and no notification is sent.
            if (ConfigurationProperties.Default.UnsavedChanges)
            {
                _configurationLoader.DiscardChanges();

                Mediator.Instance.NotifyColleagues(ViewModelMessages.UnsavedChanges, false);
            }            
        }

        /// <summary>
        /// Copies the settings into the snapshot, the reverse of
        /// ConfigurationLoader.SetConfigurationToInitial. The two selection flags are not copied
        /// because the loader derives them from outputPort on restore.
        /// </summary>
        private static void SetInitialValues()
        {
            ConfigurationModelInitialValues.UpdaterScheduleInitialValue = ConfigurationProperties.Default.updaterSchedule;
            ConfigurationModelInitialValues.ListenPortInitialValue = ConfigurationProperties.Default.listenPort;
            ConfigurationModelInitialValues.ForwardPortInitialValue = ConfigurationProperties.Default.forwardPort;
            ConfigurationModelInitialValues.ComPortInitialValue = ConfigurationProperties.Default.comPort;
            ConfigurationModelInitialValues.OutputPortInitialValue = ConfigurationProperties.Default.outputPort;
            ConfigurationModelInitialValues.BaudRateInitialValue = ConfigurationProperties.Default.baudRate;
            ConfigurationModelInitialValues.DataBitsInitialValue = ConfigurationProperties.Default.dataBits;
            ConfigurationModelInitialValues.ParityInitialValue = ConfigurationProperties.Default.parity_;
            ConfigurationModelInitialValues.StopBitsInitialValue = ConfigurationProperties.Default.stopBits_;
            ConfigurationModelInitialValues.HandShakeInitialValue = ConfigurationProperties.Default.handShake_;
            ConfigurationModelInitialValues.MaxQueueSizeInitialValue = ConfigurationProperties.Default.maxQueueSize;
            ConfigurationModelInitialValues.TargetInvalidateSecondsInitialValue = ConfigurationProperties.Default.targetInvalidateSeconds;
            ConfigurationModelInitialValues.CheckAddressIntervalMinutesInitialValue = ConfigurationProperties.Default.checkAddressIntervalMinutes;
            ConfigurationModelInitialValues.SendAliveIntervalMinutesInitialValue = ConfigurationProperties.Default.sendAliveIntervalMinutes;
            ConfigurationModelInitialValues.SerialPortSenderDelayInMillisecondsInitialValue = ConfigurationProperties.Default.serialPortSenderDelayInMilliseconds;
            ConfigurationModelInitialValues.RecipientIpAddressInitialValue = ConfigurationProperties.Default.recipientIpAddress;
            ConfigurationModelInitialValues.UpdateDictionariesIntervalMinutesInitialValue = ConfigurationProperties.Default.updateDictionariesIntervalMinutes;
            ConfigurationModelInitialValues.IncludePropertiesInHexadecimalInitialValue = ConfigurationProperties.Default.includePropertiesInHexadecimal;
            ConfigurationModelInitialValues.MessageSizeInitialValue = ConfigurationProperties.Default.messageSize;
            ConfigurationModelInitialValues.ReadDictionaryFilesInitialValue = ConfigurationProperties.Default.readDictionaryFiles;
            ConfigurationModelInitialValues.ForceRelayReceivedOnInitialValue = ConfigurationProperties.Default.forceRelayReceivedOn;
            ConfigurationModelInitialValues.NetworkDiscoveryEnabledInitialValue = ConfigurationProperties.Default.networkDiscoveryEnabled;
            ConfigurationModelInitialValues.SupportSystemStatusExchangeInitialValue = ConfigurationProperties.Default.supportSystemStatusExchange;
            ConfigurationModelInitialValues.ExchangedIPUsageInitialValue = ConfigurationProperties.Default.exchangedIPUsage;
            ConfigurationModelInitialValues.SnifferModeInitialValue = ConfigurationProperties.Default.snifferMode;
            ConfigurationModelInitialValues.DbfDirEnvVarNameInitialValue = ConfigurationProperties.Default.dbfDirEnvVarName;
            ConfigurationModelInitialValues.TmpDirInitialValue = ConfigurationProperties.Default.tmpDir;
            ConfigurationModelInitialValues.ReadGNDFilesInitialValue = ConfigurationProperties.Default.readGNDFiles;
            ConfigurationModelInitialValues.GNDRetrieveFilesPastDaysInitialValue = ConfigurationProperties.Default.GNDRetrieveFilesPastDays;
            ConfigurationModelInitialValues.GNDRetrieveFilesPastDaysMaxInitialValue = ConfigurationProperties.Default.GNDRetrieveFilesPastDaysMax;
            ConfigurationModelInitialValues.MaxAttemptsToSendGNDDataInitialValue = ConfigurationProperties.Default.SettingMaxAttemptsToSendGNDData;
            ConfigurationModelInitialValues.SenderRetryOnErrorIntervalSecondsInitialValue = ConfigurationProperties.Default.senderRetryOnErrorIntervalSeconds;
            ConfigurationModelInitialValues.SupportAliveMessagesInitialValue = ConfigurationProperties.Default.SupportAliveMessages;
            ConfigurationModelInitialValues.SendAliveMessageIntervalInitialValue = ConfigurationProperties.Default.SendAliveMessageInterval;
        }
    }
}
