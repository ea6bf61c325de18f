/*
 * Each property reads and writes the settings entry named after itself through the base indexer,
 * so renaming a property changes the stored key and values saved under the old name are no longer
 * found. User-scoped entries are stored separately for each Windows user.
 */
using System.Configuration;

namespace DalraNo.Configuration
{
    /// <summary>
    /// The editor's settings: one per ConfigurationModel field, the output selection flags and the
    /// unsaved-changes flag, kept between runs by Save. PasswordHash is set by the deployer in the
    /// application's config file.
    /// </summary>
    internal sealed class ConfigurationProperties : ApplicationSettingsBase
    {
        /// <summary>
        /// Synchronized makes the shared instance thread-safe; ConfigurationWriter and
        /// PasswordVerifier both read through Default.
        /// </summary>
        public static ConfigurationProperties Default { get; } = (ConfigurationProperties)Synchronized(new ConfigurationProperties());

        /// <summary>
        /// Numbers and strings carry no default, so they can read back null; the int? and string?
        /// casts accept that, and ConfigurationWriter copies the null as it is.
        /// </summary>
        [UserScopedSetting] public int? listenPort { get => (int?)this[nameof(listenPort)]; set => this[nameof(listenPort)] = value; }
        /// <summary>
        /// Kept as text, unlike the numeric listenPort and forwardPort.
        /// </summary>
        [UserScopedSetting] public string? outputPort { get => (string?)this[nameof(outputPort)]; set => this[nameof(outputPort)] = value; }
        [UserScopedSetting] public int? forwardPort { get => (int?)this[nameof(forwardPort)]; set => this[nameof(forwardPort)] = value; }
        /// <summary>
        /// Like the other number settings, this is copied to the JSON file under its own name with
        /// no range check.
        /// </summary>
        [UserScopedSetting] public int? targetInvalidateSeconds { get => (int?)this[nameof(targetInvalidateSeconds)]; set => this[nameof(targetInvalidateSeconds)] = value; }
        /// <summary>
        /// Every bool has a False default because the (bool) cast would throw on a missing, null
        /// value.
        /// </summary>
        [UserScopedSetting] [DefaultSettingValue("False")] public bool networkDiscoveryEnabled { get => (bool)this[nameof(networkDiscoveryEnabled)]; set => this[nameof(networkDiscoveryEnabled)] = value; }
        [UserScopedSetting] public int? checkAddressIntervalMinutes { get => (int?)this[nameof(checkAddressIntervalMinutes)]; set => this[nameof(checkAddressIntervalMinutes)] = value; }
        [UserScopedSetting] public string? recipientIpAddress { get => (string?)this[nameof(recipientIpAddress)]; set => this[nameof(recipientIpAddress)] = value; }
        [UserScopedSetting] public string? comPort { get => (string?)this[nameof(comPort)]; set => this[nameof(comPort)] = value; }
        [UserScopedSetting] public int? serialPortSenderDelayInMilliseconds { get => (int?)this[nameof(serialPortSenderDelayInMilliseconds)]; set => this[nameof(serialPortSenderDelayInMilliseconds)] = value; }
        [UserScopedSetting] public int? baudRate { get => (int?)this[nameof(baudRate)]; set => this[nameof(baudRate)] = value; }
        [UserScopedSetting] public int? dataBits { get => (int?)this[nameof(dataBits)]; set => this[nameof(dataBits)] = value; }
        /// <summary>
        /// parity_, stopBits_ and handShake_ are kept as strings and written to JSON keys with the
        /// same names, underscores included.
        /// </summary>
        [UserScopedSetting] public string? parity_ { get => (string?)this[nameof(parity_)]; set => this[nameof(parity_)] = value; }
        [UserScopedSetting] public string? stopBits_ { get => (string?)this[nameof(stopBits_)]; set => this[nameof(stopBits_)] = value; }
        [UserScopedSetting] public string? handShake_ { get => (string?)this[nameof(handShake_)]; set => this[nameof(handShake_)] = value; }
        /// <summary>
        /// Stored as a string; nothing here checks its format.
        /// </summary>
        [UserScopedSetting] public string? updaterSchedule { get => (string?)this[nameof(updaterSchedule)]; set => this[nameof(updaterSchedule)] = value; }
        [UserScopedSetting] public int? maxQueueSize { get => (int?)this[nameof(maxQueueSize)]; set => this[nameof(maxQueueSize)] = value; }
        [UserScopedSetting] [DefaultSettingValue("False")] public bool supportSystemStatusExchange { get => (bool)this[nameof(supportSystemStatusExchange)]; set => this[nameof(supportSystemStatusExchange)] = value; }
        [UserScopedSetting] [DefaultSettingValue("False")] public bool exchangedIPUsage { get => (bool)this[nameof(exchangedIPUsage)]; set => this[nameof(exchangedIPUsage)] = value; }
        [UserScopedSetting] public int? sendAliveIntervalMinutes { get => (int?)this[nameof(sendAliveIntervalMinutes)]; set => this[nameof(sendAliveIntervalMinutes)] = value; }
        [UserScopedSetting] [DefaultSettingValue("False")] public bool forceRelayReceivedOn { get => (bool)this[nameof(forceRelayReceivedOn)]; set => this[nameof(forceRelayReceivedOn)] = value; }
        [UserScopedSetting] [DefaultSettingValue("False")] public bool snifferMode { get => (bool)this[nameof(snifferMode)]; set => this[nameof(snifferMode)] = value; }
        [UserScopedSetting] public int? senderRetryOnErrorIntervalSeconds { get => (int?)this[nameof(senderRetryOnErrorIntervalSeconds)]; set => this[nameof(senderRetryOnErrorIntervalSeconds)] = value; }
        [UserScopedSetting] [DefaultSettingValue("False")] public bool includePropertiesInHexadecimal { get => (bool)this[nameof(includePropertiesInHexadecimal)]; set => this[nameof(includePropertiesInHexadecimal)] = value; }
        [UserScopedSetting] public string? tmpDir { get => (string?)this[nameof(tmpDir)]; set => this[nameof(tmpDir)] = value; }
        [UserScopedSetting] public string? dbfDirEnvVarName { get => (string?)this[nameof(dbfDirEnvVarName)]; set => this[nameof(dbfDirEnvVarName)] = value; }
        [UserScopedSetting] [DefaultSettingValue("False")] public bool readDictionaryFiles { get => (bool)this[nameof(readDictionaryFiles)]; set => this[nameof(readDictionaryFiles)] = value; }
        [UserScopedSetting] public int? updateDictionariesIntervalMinutes { get => (int?)this[nameof(updateDictionariesIntervalMinutes)]; set => this[nameof(updateDictionariesIntervalMinutes)] = value; }
        [UserScopedSetting] public int? messageSize { get => (int?)this[nameof(messageSize)]; set => this[nameof(messageSize)] = value; }
        [UserScopedSetting] [DefaultSettingValue("False")] public bool readGNDFiles { get => (bool)this[nameof(readGNDFiles)]; set => this[nameof(readGNDFiles)] = value; }
        /// <summary>
        /// GNDRetrieveFilesPastDays and GNDRetrieveFilesPastDaysMax are separate entries; nothing
        /// here keeps one below the other.
        /// </summary>
        [UserScopedSetting] public int? GNDRetrieveFilesPastDays { get => (int?)this[nameof(GNDRetrieveFilesPastDays)]; set => this[nameof(GNDRetrieveFilesPastDays)] = value; }
        [UserScopedSetting] public int? GNDRetrieveFilesPastDaysMax { get => (int?)this[nameof(GNDRetrieveFilesPastDaysMax)]; set => this[nameof(GNDRetrieveFilesPastDaysMax)] = value; }
        /// <summary>
        /// Its JSON key is MaxAttemptsToSendGNDData, the only setting whose key differs there.
        /// </summary>
        [UserScopedSetting] public int? SettingMaxAttemptsToSendGNDData { get => (int?)this[nameof(SettingMaxAttemptsToSendGNDData)]; set => this[nameof(SettingMaxAttemptsToSendGNDData)] = value; }
        [UserScopedSetting] public int? SendAliveMessageInterval { get => (int?)this[nameof(SendAliveMessageInterval)]; set => this[nameof(SendAliveMessageInterval)] = value; }
        /// <summary>
        /// A bool with a False default like the other switches, unlike its paired
        /// SendAliveMessageInterval, which can be null.
        /// </summary>
        [UserScopedSetting] [DefaultSettingValue("False")] public bool SupportAliveMessages { get => (bool)this[nameof(SupportAliveMessages)]; set => this[nameof(SupportAliveMessages)] = value; }
        /// <summary>
        /// isTcpSelected and isSpSelected record only the editor's output choice;
        /// ConfigurationWriter leaves them out of the file.
        /// </summary>
        [UserScopedSetting] [DefaultSettingValue("False")] public bool isTcpSelected { get => (bool)this[nameof(isTcpSelected)]; set => this[nameof(isTcpSelected)] = value; }
        /// <summary>
        /// Separate from isTcpSelected, so nothing here stops both from being true or both from
        /// being false.
        /// </summary>
        [UserScopedSetting] [DefaultSettingValue("False")] public bool isSpSelected { get => (bool)this[nameof(isSpSelected)]; set => this[nameof(isSpSelected)] = value; }
        /// <summary>
        /// Also left out of the JSON file; it is only kept between runs of the editor.
        /// </summary>
        [UserScopedSetting] [DefaultSettingValue("False")] public bool UnsavedChanges { get => (bool)this[nameof(UnsavedChanges)]; set => this[nameof(UnsavedChanges)] = value; }

        /// <summary>
        /// Application-scoped and without a setter, so code cannot change it; it must hold the
        /// hexadecimal SHA-256 of the UTF-8 password, compared ignoring case and surrounding
        /// whitespace.
        /// </summary>
        [ApplicationScopedSetting] [DefaultSettingValue("")] public string PasswordHash => (string)this[nameof(PasswordHash)];
    }
}
