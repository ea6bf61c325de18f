/*
 * Reads configuration JSON either from a file on disk or from a resource embedded in the running
 * assembly. It deserializes the text into a ConfigurationModel, copies every field into the shared
 * ConfigurationProperties.Default settings and then saves them. Both load paths go through
 * MapConfigurationToProperties. DiscardChanges works the other way round, restoring the settings
 * from the snapshot held in ConfigurationModelInitialValues. After copying values, each path
 * recomputes the isTcpSelected/isSpSelected pair from outputPort and calls Save once. Empty input
 * leaves the settings untouched rather than resetting them.
 */
using DalraNo.Configuration;
using DalraNo.Models;
using Newtonsoft.Json;
using System.IO;
using System.Reflection;

namespace DalraNo.Infrastructure
{
    /// <summary>
    /// Holds no state of its own; every method reads or writes the process-wide
    /// ConfigurationProperties.Default instance, so a load here is visible to everything else that
    /// reads those settings.
    /// </summary>
    internal class ConfigurationLoader
    {
        /// <summary>
        /// A null or empty path makes GetConfiguration return an empty string, so nothing is
        /// deserialized and the current settings stay as they are. A path to a missing or
        /// unreadable file throws from File.ReadAllText, and since nothing here catches it, the
        /// exception reaches the caller with the settings unchanged.
        /// </summary>
        public void LoadConfiguration(string configurationFilePath)
        {
            string jsonText = GetConfiguration(configurationFilePath);

            if (!string.IsNullOrEmpty(jsonText))
            {
                // Json.NET matches JSON properties to ConfigurationModel members by name, so a
                // property absent from the text leaves that member at the model's own default,
                // which is then copied over the current setting.
                ConfigurationModel configuration = JsonConvert.DeserializeObject<ConfigurationModel>(jsonText);
                MapConfigurationToProperties(configuration);
            }
        }

        /// <summary>
        /// Same flow as LoadConfiguration, but the text comes from a manifest resource of the
        /// executing assembly; resourceName has to match a manifest resource name exactly or
        /// nothing is loaded.
        /// </summary>
        public void LoadTemplate(string resourceName)
        {
            string jsonText = GetTemplate(resourceName);

            if (!string.IsNullOrEmpty(jsonText))
            {
                ConfigurationModel configuration = JsonConvert.DeserializeObject<ConfigurationModel>(jsonText);
                MapConfigurationToProperties(configuration);
            }
        }

        /// <summary>
        /// Restores the snapshot that ConfigurationManager.SetInitialValues took after the last
        /// load or save; this method itself does not check whether anything changed.
        /// </summary>
        public void DiscardChanges()
        {
            SetConfigurationToInitial();
        }

        private string GetConfiguration(string configurationFilePath)
        {
            if (!string.IsNullOrEmpty(configurationFilePath))
            {
                return File.ReadAllText(configurationFilePath);
            }

            return string.Empty;
        }

        private string GetTemplate(string resourceName)
        {
            // GetManifestResourceStream returns null when no resource has that name, so the method
            // falls through to string.Empty; the using blocks dispose the reader and stream even
            // on the early return from inside them.
            using (Stream stream = Assembly.GetExecutingAssembly().GetManifestResourceStream(resourceName))
            {
                if (stream != null)
                {
                    using (StreamReader reader = new StreamReader(stream))
                    {
                        return reader.ReadToEnd();
                    }
                }
            }

            return string.Empty;
        }

        /// <summary>
        /// Each assignment pairs a setting with the model member of the same name, except
        /// SettingMaxAttemptsToSendGNDData, which comes from MaxAttemptsToSendGNDData. A new
        /// setting has to be added here, in SetConfigurationToInitial and in
        /// ConfigurationManager.SetInitialValues, or a load, a discard or the baseline snapshot
        /// will leave it out.
        /// </summary>
        private void MapConfigurationToProperties(ConfigurationModel configuration)
        {
            ConfigurationProperties.Default.listenPort = configuration.listenPort;
            ConfigurationProperties.Default.outputPort = configuration.outputPort;
            ConfigurationProperties.Default.forwardPort = configuration.forwardPort;
            ConfigurationProperties.Default.targetInvalidateSeconds = configuration.targetInvalidateSeconds;
            ConfigurationProperties.Default.networkDiscoveryEnabled = configuration.networkDiscoveryEnabled;
            ConfigurationProperties.Default.checkAddressIntervalMinutes = configuration.checkAddressIntervalMinutes;
            ConfigurationProperties.Default.recipientIpAddress = configuration.recipientIpAddress;
            ConfigurationProperties.Default.comPort = configuration.comPort;
            ConfigurationProperties.Default.serialPortSenderDelayInMilliseconds = configuration.serialPortSenderDelayInMilliseconds;
            ConfigurationProperties.Default.baudRate = configuration.baudRate;
            ConfigurationProperties.Default.dataBits = configuration.dataBits;
            ConfigurationProperties.Default.parity_ = configuration.parity_;
            ConfigurationProperties.Default.stopBits_ = configuration.stopBits_;
            ConfigurationProperties.Default.handShake_ = configuration.handShake_;
            ConfigurationProperties.Default.updaterSchedule = configuration.updaterSchedule;
            ConfigurationProperties.Default.maxQueueSize = configuration.maxQueueSize;
            ConfigurationProperties.Default.supportSystemStatusExchange = configuration.supportSystemStatusExchange;
            ConfigurationProperties.Default.exchangedIPUsage = configuration.exchangedIPUsage;
            ConfigurationProperties.Default.sendAliveIntervalMinutes = configuration.sendAliveIntervalMinutes;
            ConfigurationProperties.Default.forceRelayReceivedOn = configuration.forceRelayReceivedOn;
            ConfigurationProperties.Default.snifferMode = configuration.snifferMode;
            ConfigurationProperties.Default.senderRetryOnErrorIntervalSeconds = configuration.senderRetryOnErrorIntervalSeconds;
            ConfigurationProperties.Default.includePropertiesInHexadecimal = configuration.includePropertiesInHexadecimal;
            ConfigurationProperties.Default.tmpDir = configuration.tmpDir;
            ConfigurationProperties.Default.dbfDirEnvVarName = configuration.dbfDirEnvVarName;
            ConfigurationProperties.Default.readDictionaryFiles = configuration.readDictionaryFiles;
            ConfigurationProperties.Default.updateDictionariesIntervalMinutes = configuration.updateDictionariesIntervalMinutes;
            ConfigurationProperties.Default.messageSize = configuration.messageSize;
            ConfigurationProperties.Default.readGNDFiles = configuration.readGNDFiles;
            ConfigurationProperties.Default.GNDRetrieveFilesPastDays = configuration.GNDRetrieveFilesPastDays;
            ConfigurationProperties.Default.GNDRetrieveFilesPastDaysMax = configuration.GNDRetrieveFilesPastDaysMax;
            ConfigurationProperties.Default.SettingMaxAttemptsToSendGNDData = configuration.MaxAttemptsToSendGNDData;
            ConfigurationProperties.Default.SendAliveMessageInterval = configuration.SendAliveMessageInterval;
            ConfigurationProperties.Default.SupportAliveMessages = configuration.SupportAliveMessages;

            // The two selection flags are derived rather than loaded: for example, outputPort "sp"
            // sets isSpSelected true and isTcpSelected false. The match is exact and
            // case-sensitive, so a value such as "TCP" or "udp" matches neither case and both
            // flags keep whatever they held before.
            switch (ConfigurationProperties.Default.outputPort)
            {
                case "tcp":
                    ConfigurationProperties.Default.isTcpSelected = true;
                    ConfigurationProperties.Default.isSpSelected = false;
                    break;
                case "sp":
                    ConfigurationProperties.Default.isSpSelected = true;
                    ConfigurationProperties.Default.isTcpSelected = false;
                    break;
            }

            // Save runs once, after the switch, so the stored settings include the recomputed
            // selection flags as well as the copied values.
            ConfigurationProperties.Default.Save();
        }

        /// <summary>
        /// Mirror image of MapConfigurationToProperties, with ConfigurationModelInitialValues as
        /// the source. The switch and Save below are repeated for the same reasons, since the
        /// snapshot holds outputPort but not the two selection flags.
        /// </summary>
        private void SetConfigurationToInitial()
        {
            ConfigurationProperties.Default.listenPort = ConfigurationModelInitialValues.ListenPortInitialValue;
            ConfigurationProperties.Default.outputPort = ConfigurationModelInitialValues.OutputPortInitialValue;
            ConfigurationProperties.Default.forwardPort = ConfigurationModelInitialValues.ForwardPortInitialValue;
            ConfigurationProperties.Default.targetInvalidateSeconds = ConfigurationModelInitialValues.TargetInvalidateSecondsInitialValue;
            ConfigurationProperties.Default.networkDiscoveryEnabled = ConfigurationModelInitialValues.NetworkDiscoveryEnabledInitialValue;
            ConfigurationProperties.Default.checkAddressIntervalMinutes = ConfigurationModelInitialValues.CheckAddressIntervalMinutesInitialValue;
            ConfigurationProperties.Default.recipientIpAddress = ConfigurationModelInitialValues.RecipientIpAddressInitialValue;
            ConfigurationProperties.Default.comPort = ConfigurationModelInitialValues.ComPortInitialValue;
            ConfigurationProperties.Default.serialPortSenderDelayInMilliseconds = ConfigurationModelInitialValues.SerialPortSenderDelayInMillisecondsInitialValue;
            ConfigurationProperties.Default.baudRate = ConfigurationModelInitialValues.BaudRateInitialValue;
            ConfigurationProperties.Default.dataBits = ConfigurationModelInitialValues.DataBitsInitialValue;
            ConfigurationProperties.Default.parity_ = ConfigurationModelInitialValues.ParityInitialValue;
            ConfigurationProperties.Default.stopBits_ = ConfigurationModelInitialValues.StopBitsInitialValue;
            ConfigurationProperties.Default.handShake_ = ConfigurationModelInitialValues.HandShakeInitialValue;
            ConfigurationProperties.Default.updaterSchedule = ConfigurationModelInitialValues.UpdaterScheduleInitialValue;
            ConfigurationProperties.Default.maxQueueSize = ConfigurationModelInitialValues.MaxQueueSizeInitialValue;
            ConfigurationProperties.Default.supportSystemStatusExchange = ConfigurationModelInitialValues.SupportSystemStatusExchangeInitialValue;
            ConfigurationProperties.Default.exchangedIPUsage = ConfigurationModelInitialValues.ExchangedIPUsageInitialValue;
            ConfigurationProperties.Default.sendAliveIntervalMinutes = ConfigurationModelInitialValues.SendAliveIntervalMinutesInitialValue;
            ConfigurationProperties.Default.forceRelayReceivedOn = ConfigurationModelInitialValues.ForceRelayReceivedOnInitialValue;
            ConfigurationProperties.Default.snifferMode = ConfigurationModelInitialValues.SnifferModeInitialValue;
            ConfigurationProperties.Default.senderRetryOnErrorIntervalSeconds = ConfigurationModelInitialValues.SenderRetryOnErrorIntervalSecondsInitialValue;
            ConfigurationProperties.Default.includePropertiesInHexadecimal = ConfigurationModelInitialValues.IncludePropertiesInHexadecimalInitialValue;
            ConfigurationProperties.Default.tmpDir = ConfigurationModelInitialValues.TmpDirInitialValue;
            ConfigurationProperties.Default.dbfDirEnvVarName = ConfigurationModelInitialValues.DbfDirEnvVarNameInitialValue;
            ConfigurationProperties.Default.readDictionaryFiles = ConfigurationModelInitialValues.ReadDictionaryFilesInitialValue;
            ConfigurationProperties.Default.updateDictionariesIntervalMinutes = ConfigurationModelInitialValues.UpdateDictionariesIntervalMinutesInitialValue;
            ConfigurationProperties.Default.messageSize = ConfigurationModelInitialValues.MessageSizeInitialValue;
            ConfigurationProperties.Default.readGNDFiles = ConfigurationModelInitialValues.ReadGNDFilesInitialValue;
            ConfigurationProperties.Default.GNDRetrieveFilesPastDays = ConfigurationModelInitialValues.GNDRetrieveFilesPastDaysInitialValue;
            ConfigurationProperties.Default.GNDRetrieveFilesPastDaysMax = ConfigurationModelInitialValues.GNDRetrieveFilesPastDaysMaxInitialValue;
            ConfigurationProperties.Default.SettingMaxAttemptsToSendGNDData = ConfigurationModelInitialValues.MaxAttemptsToSendGNDDataInitialValue;
            ConfigurationProperties.Default.SendAliveMessageInterval = ConfigurationModelInitialValues.SendAliveMessageIntervalInitialValue;
            ConfigurationProperties.Default.SupportAliveMessages = ConfigurationModelInitialValues.SupportAliveMessagesInitialValue;

            switch (ConfigurationProperties.Default.outputPort)
            {
                case "tcp":
                    ConfigurationProperties.Default.isTcpSelected = true;
                    ConfigurationProperties.Default.isSpSelected = false;
                    break;
                case "sp":
                    ConfigurationProperties.Default.isSpSelected = true;
                    ConfigurationProperties.Default.isTcpSelected = false;
                    break;
            }

            ConfigurationProperties.Default.Save();
        }
    }
}
