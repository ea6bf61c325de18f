/*
 * Holds one set of configuration values as plain get/set properties, split into an input group and
 * an output group. It has no logic: whole numbers are nullable so "not set" stays distinct from
 * zero, while the bool flags fall back to false.
 */
using System;

namespace DalraNo.Models
{
    /// <summary>
    /// A freshly constructed instance has every string and int? null and every bool false. Callers
    /// must handle null before using a value.
    /// </summary>
    class ConfigurationModel
    {
        // INPUT VALUES
        public String updaterSchedule { get; set; }
        public int? listenPort { get; set; }
        public int? forwardPort { get; set; }
        public String comPort { get; set; }

        // OUTPUT VALUES
        public String outputPort { get; set; }
        public int? baudRate { get; set; }
        public int? dataBits { get; set; }
        /// <summary>
        /// Parity, stop bits and handshake are held as free text, so nothing in this type limits
        /// them to valid serial-port settings.
        /// </summary>
        public String parity_ { get; set; }
        public String stopBits_ { get; set; }
        public String handShake_ { get; set; }
        public int? maxQueueSize { get; set; }
        public int? targetInvalidateSeconds { get; set; }
        public int? checkAddressIntervalMinutes { get; set; }
        public int? sendAliveIntervalMinutes { get; set; }
        public int? serialPortSenderDelayInMilliseconds { get; set; }
        public String recipientIpAddress { get; set; }
        public int? updateDictionariesIntervalMinutes { get; set; }
        /// <summary>
        /// As non-nullable bools, these flags cannot record "unspecified". An unset flag reads the
        /// same as an explicit false.
        /// </summary>
        public bool includePropertiesInHexadecimal { get; set; }
        public int? messageSize { get; set; }
        public bool readDictionaryFiles { get; set; }
        public bool forceRelayReceivedOn { get; set; }
        public bool networkDiscoveryEnabled { get; set; }
        public bool supportSystemStatusExchange { get; set; }
        public bool exchangedIPUsage { get; set; }
        public bool snifferMode { get; set; }
        public String dbfDirEnvVarName { get; set; }
        public String tmpDir { get; set; }
        public bool readGNDFiles { get; set; }
        public int? GNDRetrieveFilesPastDays { get; set; }
        public int? GNDRetrieveFilesPastDaysMax { get; set; }
        public int? MaxAttemptsToSendGNDData { get; set; }
        public int? senderRetryOnErrorIntervalSeconds { get; set; }
        public bool SupportAliveMessages { get; set; }
        public int? SendAliveMessageInterval { get; set; }
    }
}
