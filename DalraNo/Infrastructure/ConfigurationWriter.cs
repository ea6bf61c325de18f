/*
 * Builds a ConfigurationModel from the shared ConfigurationProperties instance, copying each
 * exported setting without checks, and writes it as indented JSON in place of whatever the file
 * held.
 */
using System.IO;
using DalraNo.Configuration;
using DalraNo.Models;
using Newtonsoft.Json;

namespace DalraNo.Infrastructure
{
    /// <summary>
    /// Writes the current settings to a file as ConfigurationModel JSON, the keys the loader and
    /// the relay read.
    /// </summary>
    internal class ConfigurationWriter
    {
        public void SaveConfiguration(string configurationFilePath)
        {
            // Default holds the in-memory values, so edits not yet persisted by Save are written
            // too.
            var settings = ConfigurationProperties.Default;
            // Each model property takes the setting of the same name, except
            // MaxAttemptsToSendGNDData, which takes SettingMaxAttemptsToSendGNDData;
            // isTcpSelected, isSpSelected, UnsavedChanges and PasswordHash are not written.
            var configuration = new ConfigurationModel
            {
                updaterSchedule = settings.updaterSchedule,
                listenPort = settings.listenPort,
                forwardPort = settings.forwardPort,
                comPort = settings.comPort,
                outputPort = settings.outputPort,
                baudRate = settings.baudRate,
                dataBits = settings.dataBits,
                parity_ = settings.parity_,
                stopBits_ = settings.stopBits_,
                handShake_ = settings.handShake_,
                maxQueueSize = settings.maxQueueSize,
                targetInvalidateSeconds = settings.targetInvalidateSeconds,
                checkAddressIntervalMinutes = settings.checkAddressIntervalMinutes,
                sendAliveIntervalMinutes = settings.sendAliveIntervalMinutes,
                serialPortSenderDelayInMilliseconds = settings.serialPortSenderDelayInMilliseconds,
                recipientIpAddress = settings.recipientIpAddress,
                updateDictionariesIntervalMinutes = settings.updateDictionariesIntervalMinutes,
                includePropertiesInHexadecimal = settings.includePropertiesInHexadecimal,
                messageSize = settings.messageSize,
                readDictionaryFiles = settings.readDictionaryFiles,
                forceRelayReceivedOn = settings.forceRelayReceivedOn,
                networkDiscoveryEnabled = settings.networkDiscoveryEnabled,
                supportSystemStatusExchange = settings.supportSystemStatusExchange,
                exchangedIPUsage = settings.exchangedIPUsage,
                snifferMode = settings.snifferMode,
                dbfDirEnvVarName = settings.dbfDirEnvVarName,
                tmpDir = settings.tmpDir,
                readGNDFiles = settings.readGNDFiles,
                GNDRetrieveFilesPastDays = settings.GNDRetrieveFilesPastDays,
                GNDRetrieveFilesPastDaysMax = settings.GNDRetrieveFilesPastDaysMax,
                MaxAttemptsToSendGNDData = settings.SettingMaxAttemptsToSendGNDData,
                senderRetryOnErrorIntervalSeconds = settings.senderRetryOnErrorIntervalSeconds,
                SupportAliveMessages = settings.SupportAliveMessages,
                SendAliveMessageInterval = settings.SendAliveMessageInterval
            };

            // WriteAllText creates or overwrites the file as UTF-8 without a byte order mark; a
            // missing directory or denied access throws to the caller, since nothing is caught
            // here.
            File.WriteAllText(configurationFilePath, JsonConvert.SerializeObject(configuration, Formatting.Indented));
        }
    }
}
