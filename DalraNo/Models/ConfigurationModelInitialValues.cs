/*
 * Keeps a second copy of the configuration as static properties. Each one matches a
 * ConfigurationModel property by name, with an InitialValue suffix and the same type. Because the
 * class is static, there is one copy for the whole process. Every value written here stays visible
 * to every reader until it is overwritten. Nothing in this class assigns the properties, so until
 * some caller sets them, strings and Nullable<int> values are null and bools are false.
 */
using System;

namespace DalraNo.Models
{
    /// <summary>
    /// Any renamed, added or removed ConfigurationModel property needs a matching change here to
    /// keep the two lists paired one to one.
    /// </summary>
    static class ConfigurationModelInitialValues
    {
        public static String UpdaterScheduleInitialValue { get; set; }
        /// <summary>
        /// Nullable&lt;int&gt; is the same type as the int? used in ConfigurationModel, so values
        /// copy across in either direction without conversion.
        /// </summary>
        public static Nullable<int> ListenPortInitialValue { get; set; }
        public static Nullable<int> ForwardPortInitialValue { get; set; }
        public static String ComPortInitialValue { get; set; }
        public static String OutputPortInitialValue { get; set; }
        public static Nullable<int> BaudRateInitialValue { get; set; }
        public static Nullable<int> DataBitsInitialValue { get; set; }
        /// <summary>
        /// Parity, stop bits and handshake stay strings here as well, so any text stored is passed
        /// along unchecked.
        /// </summary>
        public static String ParityInitialValue { get; set; }
        public static String StopBitsInitialValue { get; set; }
        public static String HandShakeInitialValue { get; set; }
        public static Nullable<int> MaxQueueSizeInitialValue { get; set; }
        public static Nullable<int> TargetInvalidateSecondsInitialValue { get; set; }
        public static Nullable<int> CheckAddressIntervalMinutesInitialValue { get; set; }
        public static Nullable<int> SendAliveIntervalMinutesInitialValue { get; set; }
        public static Nullable<int> SerialPortSenderDelayInMillisecondsInitialValue { get; set; }
        public static String RecipientIpAddressInitialValue { get; set; }
        public static Nullable<int> UpdateDictionariesIntervalMinutesInitialValue { get; set; }
        /// <summary>
        /// Like the model's flags, these bools cannot tell "never set" apart from false.
        /// </summary>
        public static bool IncludePropertiesInHexadecimalInitialValue { get; set; }
        public static Nullable<int> MessageSizeInitialValue { get; set; }
        public static bool ReadDictionaryFilesInitialValue { get; set; }
        public static bool ForceRelayReceivedOnInitialValue { get; set; }
        public static bool NetworkDiscoveryEnabledInitialValue { get; set; }
        public static bool SupportSystemStatusExchangeInitialValue { get; set; }
        public static bool ExchangedIPUsageInitialValue { get; set; }
        public static bool SnifferModeInitialValue { get; set; }
        public static String DbfDirEnvVarNameInitialValue { get; set; }
        public static String TmpDirInitialValue { get; set; }
        public static bool ReadGNDFilesInitialValue { get; set; }
        public static Nullable<int> GNDRetrieveFilesPastDaysInitialValue { get; set; }
        public static Nullable<int> GNDRetrieveFilesPastDaysMaxInitialValue { get; set; }
        public static Nullable<int> MaxAttemptsToSendGNDDataInitialValue { get; set; }
        public static Nullable<int> SenderRetryOnErrorIntervalSecondsInitialValue { get; set; }
        public static bool SupportAliveMessagesInitialValue { get; set; }
        /// <summary>
        /// No locking guards these setters. Writes from several threads race, and the last
        /// assignment wins.
        /// </summary>
        public static Nullable<int> SendAliveMessageIntervalInitialValue { get; set; }
    }
}
