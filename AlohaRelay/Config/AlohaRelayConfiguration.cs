/*
 * Holds the relay's settings in one lazily created shared instance, filled from two sources. On
 * first access, Init reads the AlohaSpyRelay section of the executable's config as raw XML. Load
 * takes the web-service targets, updater paths and the instance ID from it. Init then reads
 * Configuration.json, falling back first to the newest file in ConfigJsonBackup and then to an
 * embedded default, and hands the result to LoadJson for ports, serial-line settings, intervals
 * and feature switches. Network addresses are filled in only when RefreshConfigProperties is
 * called, and GetStatusMessage reports them with version, host and queue length as one XML
 * element.
 */
using Microsoft.Win32;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using NLog;
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Diagnostics;
using System.IO;
using System.IO.Ports;
using System.Linq;
using System.Net;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using System.Xml;

namespace AlohaRelay.Config
{
    public class AlohaRelayConfiguration
    {
        private static readonly ILogger logger = LogManager.GetCurrentClassLogger();
        /// <summary>
        /// Guards only the first creation of the instance; once it exists, reads of Instance never
        /// take the lock.
        /// </summary>
        private static readonly object threadSync = new object();

        /// <summary>
        /// Registry path under HKEY_LOCAL_MACHINE where GetInstanceID keeps the persistent instance
        /// ID.
        /// </summary>
        private const string DEFAULT_REGPATH = @"SOFTWARE\PrisaZa Inc.\AlohaSpyRelay";
        /// <summary>
        /// Suffix appended to every configured web-service target by PrepareWSTargetValue.
        /// </summary>
        private const string WSTARGET_OPTIONS = ";zip;encrypt;minsize=1024;key=ENCRYPTION_KEY_PLACEHOLDER;dbCommandTimeout=60";
        /// <summary>
        /// Name of the environment variable LoadDbfPath reads when the JSON has no dbfDirEnvVarName
        /// key.
        /// </summary>
        private const string DEFAULT_DBFDIRENVVARNAME = "IBERDIR";
        /// <summary>
        /// Used as TmpDir when the JSON has no tmpDir key.
        /// </summary>
        private const string DEFAULT_TMPDIR = @"C:\PrisaZaTmp";

        private static AlohaRelayConfiguration _instance;
        /// <summary>
        /// Cache for ServiceVersion; it stays null until the file version has been read.
        /// </summary>
        private string serviceVersion;
        /// <summary>
        /// True before any JSON loads; LoadJson also uses true when the key is absent.
        /// </summary>
        public bool ReadDictionaryFiles { get; set; } = true;

        private AlohaRelayConfiguration()
        {
        }

        /// <summary>
        /// Set by Load from the registry, so it stays the same across runs when the registry can be
        /// read and written; otherwise each Load makes a new random value.
        /// </summary>
        public string InstanceID { get; private set; }

        public XmlNode UniversalUpdaterNode { get; private set; }
        public string UpdaterFolder { get; private set; }
        /// <summary>
        /// Milliseconds; Load fixes it at 15 * 60000 = 900000, fifteen minutes.
        /// </summary>
        public int UpdaterRetryDeploymentTime { get; private set; }

        public bool ForceRelayReceivedOn { get; set; }
        public bool ReadGNDFiles { get; set; }
        public bool IncludePropertiesInHexadecimal { get; set; }
        public int GNDRetrieveFilesPastDays { get; set; }
        public int GNDRetrieveFilesPastDaysMax { get; set; }
        public int MaxAttemptsToSendGNDData { get; set; }

        public string HostName
        {
            get
            {
                return Environment.MachineName;
            }
        }

        public string OSVersion
        {
            get
            {
                return Environment.OSVersion.VersionString;
            }
        }

        public string LocalIP { get; private set; }

        public string ExternalIP { get; private set; }

        public string GatewayIP { get; private set; }

        /// <summary>
        /// Standard offset from UTC in minutes as text, without daylight saving, e.g. "60" for
        /// UTC+1 and "-300" for UTC-5.
        /// </summary>
        public string TimeZoneOffset
        {
            get
            {
                return TimeZoneInfo.Local.BaseUtcOffset.TotalMinutes.ToString();
            }
        }

        public bool GndEnabled { get; set; }

        /// <summary>
        /// The value is cached only once it is non-empty, so a failed or empty lookup is tried
        /// again on each access.
        /// </summary>
        public string ServiceVersion
        {
            get
            {
                if (string.IsNullOrEmpty(serviceVersion))
                {
                    try
                    {
                        // Reads the file version of the process's entry assembly, which need not
                        // be this assembly.
                        serviceVersion = FileVersionInfo.GetVersionInfo(System.Reflection.Assembly.GetEntryAssembly().Location).FileVersion;
                    }
                    catch (Exception ex)
                    {
                        logger.Error(ex);
                    }
                }

                return serviceVersion;
            }
        }

        /// <summary>
        /// Each holds a target value plus WSTARGET_OPTIONS, or an empty string when the XML has no
        /// matching WSDBTarget.
        /// </summary>
        public string WSUpdater { get; private set; }
        public string WSStatus { get; private set; }
        public string WSData { get; private set; }

        /// <summary>
        /// ListenPort defaults to 3999 and ForwardPort to 5112; ForwardPort is also the port of
        /// DirectTarget.
        /// </summary>
        public int ListenPort { get; private set; }
        public int ForwardPort { get; private set; }

        public string ComPort { get; private set; }
        public string OutputPort { get; private set; }

        public int BaudRate { get; private set; }
        public int DataBits { get; private set; }
        /// <summary>
        /// Typed as Enum but hold Parity, StopBits and Handshake values, so a caller needs a cast
        /// to use them as those types.
        /// </summary>
        public Enum Parity_ { get; private set; }
        public Enum StopBits_ { get; private set; }
        public Enum Handshake_ { get; private set; }

        public int SerialPortSenderDelayInMilliseconds { get; set; }
        public int MaxQueueSize { get; private set; }
        public bool NetworkDiscoveryEnabled { get; private set; }
        public bool SupportSystemStatusExchange { get; private set; }
        public bool SupportAliveMessages { get; private set; }
        public bool ExchangedIPUsage { get; private set; }
        public bool SnifferMode { get; private set; }

        public int SenderRetryOnErrorIntervalSeconds { get; private set; }
        /// <summary>
        /// Set only when recipientIpAddress parses or resolves; otherwise it keeps its earlier
        /// value, which is null on the first load.
        /// </summary>
        public IPEndPoint DirectTarget { get; private set; }
        /// <summary>
        /// These two are in milliseconds, converted from minutes in LoadJson, while
        /// TargetInvalidateTime stays in seconds.
        /// </summary>
        public int CheckAddressInterval { get; private set; }
        public int SendAliveInterval { get; private set; }
        public int SendAliveMessageInterval { get; private set; }
        public int TargetInvalidateTime { get; private set; }
        /// <summary>
        /// Null until the JSON has an updaterSchedule key; after that it holds at least one entry.
        /// </summary>
        public TimeSpan[] UpdaterExecuteTime { get; private set; }

        public string DbfDirEnvVarName { get; private set; }
        /// <summary>
        /// Value of the environment variable named by DbfDirEnvVarName, read after the JSON loads;
        /// null when that variable is not set.
        /// </summary>
        public string DbfDirPath { get; private set; }
        public string TmpDir { get; private set; }

        public int UpdateDictionariesIntervalMinutes { get; private set; }

        public int MessageSize { get; private set; }

        /// <summary>
        /// Where network discovery sends its question and which pages tell the external IP; the app
        /// config's appSettings DiscoveryTarget and ExternalIPSources (comma-separated) replace them.
        /// </summary>
        public IPEndPoint DiscoveryTarget { get; set; } = IPEndPoint.Parse(ConfigurationManager.AppSettings["DiscoveryTarget"] ?? "255.255.255.255:9050");
        public string[] ExternalIPSources { get; set; } = (ConfigurationManager.AppSettings["ExternalIPSources"] ?? "http://ipinfo.io/ip,http://icanhazip.com/").Split(',');

        /// <summary>
        /// Becomes true only when Load(XmlNode) runs to its end; JSON loading never sets it.
        /// </summary>
        public bool IsInitiated { get; private set; }

        public static AlohaRelayConfiguration Instance
        {
            get { return GetInstance(); }
        }

        /// <summary>
        /// The instance is published only after Init, so no thread sees it half loaded.
        /// </summary>
        private static AlohaRelayConfiguration GetInstance()
        {
            // Fast path that skips the lock once the instance exists.
            if (_instance != null) return _instance;

            // since another thread may be creating a Singleton
            // right now we gotta protect the creation code with a thread-sync
            // object. 
            lock (threadSync)
            {
                // within the synchronized block check again
                // that this Singleton hasn't been yet created.
                if (_instance == null)
                {
                    var instance = new AlohaRelayConfiguration();
                    // Init runs inside the lock, so a second first-time caller waits until all
                    // file and registry loading has finished.
                    instance.Init();
                    _instance = instance;
                }

                return _instance;
            }
        }

        /// <summary>
        /// The XML and the JSON set disjoint properties, so their order matters only for
        /// LoadDbfPath, which must run after LoadJson has set DbfDirEnvVarName.
        /// </summary>
        private void Init()
        {
            System.Reflection.Assembly assembly = System.Reflection.Assembly.GetExecutingAssembly();
            Configuration configuration = ConfigurationManager.OpenExeConfiguration(ConfigurationUserLevel.None);
            if (configuration != null)
            {

                // A missing section skips XML loading, leaving the web-service targets and
                // InstanceID unset.
                ConfigurationSection section = configuration.GetSection("AlohaSpyRelay");
                if (section != null)
                {
                    System.Xml.XmlDocument doc = new System.Xml.XmlDocument();
                    // The section's raw XML becomes a document of its own, so Load's XPath queries
                    // search only this section.
                    doc.LoadXml(section.SectionInformation.GetRawXml());

                    try
                    {
                        Load(doc);
                    }
                    catch (Exception ex)
                    {
                        logger.Error($"Unable to get Parse data from XML config file. {ex.Message}");
                    }
                }
            }

            // Both paths are built from the application base directory, not the current working
            // directory.
            string configJson = AppDomain.CurrentDomain.BaseDirectory + "Configuration.json";

            string backupFolder = AppDomain.CurrentDomain.BaseDirectory + "ConfigJsonBackup";

            // The folder is created even when it stays empty; this method only reads backups from
            // it.
            if (!Directory.Exists(backupFolder))
                Directory.CreateDirectory(backupFolder);

            DirectoryInfo jsonDirectoryInfo = new DirectoryInfo(backupFolder);
            // Listed once, before any load attempt; only *.json files count as backups.
            FileInfo[] backups = jsonDirectoryInfo.GetFiles("*.json");

            if (!string.IsNullOrEmpty(configJson))
            {

                bool loaded = false;
                if (File.Exists(configJson))
                {
                    string readText = File.ReadAllText(configJson);
                    try
                    {
                        var jsonObject = JObject.Parse(readText);
                        LoadJson(jsonObject);
                        loaded = true;
                    }
                    catch (Exception ex)
                    {
                        // A corrupt Configuration.json is logged, then the backup or the default
                        // is tried as if the file were missing.
                        logger.Error($"Unable to read config file. {ex.Message}");
                    }
                }
                // Reached when the main file is missing or failed to parse or load. If the newest
                // backup then fails as well, the embedded default is not tried in this call,
                // because it sits in the else branch.
                if (!loaded && Directory.Exists(backupFolder) && backups.Any())
                {
                    // Picks the backup with the latest LastWriteTime; when several share it, the
                    // first in the directory listing wins.
                    var configFileName = Path.Combine(backupFolder, backups.FirstOrDefault(b => b.LastWriteTime == backups.Max(bmax => bmax.LastWriteTime))?.Name);
                    try
                    {
                        var jsonObject = JObject.Parse(File.ReadAllText(configFileName));
                        // The backup is written back as indented JSON into Configuration.json, so
                        // the next start reads the main file directly.
                        File.WriteAllText(configJson, JsonConvert.SerializeObject(jsonObject, Newtonsoft.Json.Formatting.Indented));
                        LoadJson(jsonObject);
                        logger.Info($"No configuration file in base directory, configuration loaded from last valid backup from {configFileName}");
                    }
                    catch (Exception ex)
                    {
                        logger.Error($"Unable to read backup of config file. {ex.Message}");
                    }
                }
                else if (!loaded)
                {
                    try
                    {
                        // Single needs exactly one manifest resource whose name ends in
                        // Configuration.json; none or several throw and are logged below.
                        var fileStreamName = assembly.GetManifestResourceNames()
                                .Single(str => str.EndsWith("Configuration.json"));

                        // LoadJsonFromResource also writes the resource text to
                        // Configuration.json, so later starts read it from disk.
                        var jsonObject = LoadJsonFromResource(assembly, fileStreamName, configJson);
                        LoadJson(jsonObject);

                        logger.Info("Nor configuration file in the base directory or backup has been found, defualt one has been restored");
                    }
                    catch (Exception ex)
                    {
                        logger.Error($"Unable to create new config file. {ex.Message}");
                    }


                }
                // Runs whatever the JSON outcome; when no JSON was loaded, DbfDirEnvVarName is
                // null, the environment lookup throws, and LoadDbfPath logs it.
                LoadDbfPath();

            }
        }

        /// <summary>
        /// Writes the raw text to configPath before parsing it, so the file reaches the disk even
        /// when the text does not parse.
        /// </summary>
        private JObject LoadJsonFromResource(System.Reflection.Assembly assembly, string streamNameWithPath, string configPath)
        {

            using (var stream = assembly.GetManifestResourceStream(streamNameWithPath))
            {
                using (var reader = new StreamReader(stream))
                {
                    var jsonText = reader.ReadToEnd();
                    File.WriteAllText(configPath, jsonText);
                    return JObject.Parse(jsonText);
                }
            }
        }
        private void LoadDbfPath()
        {
            try
            {
                // Returns null when the variable is not set in the process environment.
                DbfDirPath = Environment.GetEnvironmentVariable(DbfDirEnvVarName);
            }
            catch (Exception ex)
            {
                logger.Error(ex, "Getting environment path variable failed.");
            }
        }

        /// <summary>
        /// Names match case-insensitively, e.g. "Even" or "EVEN" give Parity.Even; null, empty or
        /// unknown text such as "2" gives defaultParity.
        /// </summary>
        private Parity GetParity(string parityRaw, Parity defaultParity = Parity.None)
        {
            if (!string.IsNullOrEmpty(parityRaw))
            {
                switch (parityRaw.ToLower())
                {
                    case "none":
                        return Parity.None;
                    case "odd":
                        return Parity.Odd;
                    case "even":
                        return Parity.Even;
                    case "mark":
                        return Parity.Mark;
                    case "space":
                        return Parity.Space;
                    default:
                        return defaultParity;
                }
            }
            return defaultParity;
        }


        /// <summary>
        /// Works like GetParity; the text must be "onepointfive" in any case, so "1.5" falls back
        /// to StopBits.One.
        /// </summary>
        private StopBits GetStopBits(string stopBitsRaw, StopBits defaultStopBits = StopBits.One)
        {
            if (!string.IsNullOrEmpty(stopBitsRaw))
            {
                switch (stopBitsRaw.ToLower())
                {
                    case "none":
                        return StopBits.None;
                    case "one":
                        return StopBits.One;
                    case "two":
                        return StopBits.Two;
                    case "onepointfive":
                        return StopBits.OnePointFive;
                    default:
                        return defaultStopBits;
                }
            }
            return defaultStopBits;
        }

        /// <summary>
        /// Names are the Handshake members written without separators, e.g. "RequestToSendXOnXOff"
        /// in any case.
        /// </summary>
        private Handshake GetHandshake(string handshakeRaw, Handshake defaultHandshake = Handshake.None)
        {
            if (!string.IsNullOrEmpty(handshakeRaw))
            {
                switch (handshakeRaw.ToLower())
                {
                    case "none":
                        return Handshake.None;
                    case "xonxoff":
                        return Handshake.XOnXOff;
                    case "requesttosend":
                        return Handshake.RequestToSend;
                    case "requesttosendxonxoff":
                        return Handshake.RequestToSendXOnXOff;
                    default:
                        return defaultHandshake;
                }
            }
            return defaultHandshake;
        }

        /// <summary>
        /// Each key is looked up ignoring case, and an absent or unparsable value gets that
        /// setting's default. UpdaterExecuteTime and DirectTarget are the exceptions: they keep
        /// their earlier values when their keys are missing.
        /// </summary>
        public void LoadJson(JObject jsonConfig)
        {
            var timeSpansTokenValue = jsonConfig.Property("updaterSchedule", StringComparison.OrdinalIgnoreCase)?.Value;
            if (timeSpansTokenValue != null)
            {
                List<TimeSpan> timeSpanList = GetTimeSpansFromJsonConfig(timeSpansTokenValue);
                UpdaterExecuteTime = timeSpanList.ToArray();
            }

            ListenPort = GetIntFromJsonProp(jsonConfig.Property("listenPort", StringComparison.OrdinalIgnoreCase)?.Value, 3999);

            ForwardPort = GetIntFromJsonProp(jsonConfig.Property("forwardPort", StringComparison.OrdinalIgnoreCase)?.Value, 5112);

            // No default here: an absent key leaves ComPort or OutputPort null.
            ComPort = (string)jsonConfig.Property("comPort", StringComparison.OrdinalIgnoreCase)?.Value;

            OutputPort = (string)jsonConfig.Property("outputPort", StringComparison.OrdinalIgnoreCase)?.Value;

            BaudRate = GetIntFromJsonProp(jsonConfig.Property("baudRate", StringComparison.OrdinalIgnoreCase)?.Value, 9600);

            DataBits = GetIntFromJsonProp(jsonConfig.Property("dataBits", StringComparison.OrdinalIgnoreCase)?.Value, 8);

            // These keys end in an underscore, matching the property names.
            Parity_ = GetParity((string)jsonConfig.Property("parity_", StringComparison.OrdinalIgnoreCase)?.Value);

            StopBits_ = GetStopBits((string)jsonConfig.Property("stopBits_", StringComparison.OrdinalIgnoreCase)?.Value);

            Handshake_ = GetHandshake((string)jsonConfig.Property("handShake_", StringComparison.OrdinalIgnoreCase)?.Value);

            SerialPortSenderDelayInMilliseconds = GetIntFromJsonProp(jsonConfig.Property("serialPortSenderDelayInMilliseconds", StringComparison.OrdinalIgnoreCase)?.Value, 0);

            MaxQueueSize = GetIntFromJsonProp(jsonConfig.Property("maxQueueSize", StringComparison.OrdinalIgnoreCase)?.Value, 1000);

            TargetInvalidateTime = GetIntFromJsonProp(jsonConfig.Property("targetInvalidateSeconds", StringComparison.OrdinalIgnoreCase)?.Value, 180);

            // Minutes become milliseconds, e.g. the default 10 gives 600000. Anything above 35791
            // minutes exceeds int.MaxValue and wraps to a negative number in the default unchecked
            // context.
            CheckAddressInterval = GetIntFromJsonProp(jsonConfig.Property("checkAddressIntervalMinutes", StringComparison.OrdinalIgnoreCase)?.Value, 10) * 60 * 1000;

            SendAliveInterval = GetIntFromJsonProp(jsonConfig.Property("sendAliveIntervalMinutes", StringComparison.OrdinalIgnoreCase)?.Value, 10) * 60 * 1000;

            NetworkDiscoveryEnabled = GetBoolFromJsonProp(jsonConfig.Property("networkDiscoveryEnabled", StringComparison.OrdinalIgnoreCase)?.Value, true);

            SupportSystemStatusExchange = GetBoolFromJsonProp(jsonConfig.Property("supportSystemStatusExchange", StringComparison.OrdinalIgnoreCase)?.Value, true);

            ExchangedIPUsage = GetBoolFromJsonProp(jsonConfig.Property("exchangedIPUsage", StringComparison.OrdinalIgnoreCase)?.Value, true);

            SnifferMode = GetBoolFromJsonProp(jsonConfig.Property("snifferMode", StringComparison.OrdinalIgnoreCase)?.Value, false);

            SenderRetryOnErrorIntervalSeconds = GetIntFromJsonProp(jsonConfig.Property("senderRetryOnErrorIntervalSeconds", StringComparison.OrdinalIgnoreCase)?.Value, 60);

            // SendAliveMessageInterval is taken as is, with no unit conversion, unlike the two
            // minute-based intervals above.
            SupportAliveMessages = GetBoolFromJsonProp(jsonConfig.Property("SupportAliveMessages", StringComparison.OrdinalIgnoreCase)?.Value, true);

            SendAliveMessageInterval = GetIntFromJsonProp(jsonConfig.Property("SendAliveMessageInterval", StringComparison.OrdinalIgnoreCase)?.Value, 14400);

            // This must come after forwardPort is read, since both branches below build
            // DirectTarget with ForwardPort.
            var recipientIpAddress = jsonConfig.Property("recipientIpAddress", StringComparison.OrdinalIgnoreCase)?.Value;
            if (recipientIpAddress != null && !string.IsNullOrEmpty(recipientIpAddress.ToString()))
            {
                if (IPAddress.TryParse(recipientIpAddress.ToString(), out IPAddress targetAddress))
                    DirectTarget = new IPEndPoint(targetAddress, ForwardPort);
                else
                {
                    // Anything that isn't an IP literal is resolved through DNS. A lookup failure
                    // is logged and leaves DirectTarget unset; the settings after it still load.
                    try
                    {
                        var hostEntry = Dns.GetHostEntry(recipientIpAddress.ToString());
                        // The first address the lookup returns is used, whatever its address
                        // family.
                        if (hostEntry.AddressList.Length > 0)
                            DirectTarget = new IPEndPoint(hostEntry.AddressList[0], ForwardPort);
                    }
                    catch (Exception ex)
                    {
                        logger.Error($"Unable to resolve recipient {recipientIpAddress}. {ex.Message}");
                    }
                }
            }

            UpdateDictionariesIntervalMinutes = GetIntFromJsonProp(jsonConfig.Property("updateDictionariesIntervalMinutes", StringComparison.OrdinalIgnoreCase)?.Value, 60);

            MessageSize = GetIntFromJsonProp(jsonConfig.Property("messageSize", StringComparison.OrdinalIgnoreCase)?.Value, 100);

            ReadDictionaryFiles = GetBoolFromJsonProp(jsonConfig.Property("readDictionaryFiles", StringComparison.OrdinalIgnoreCase)?.Value, true);

            ForceRelayReceivedOn = GetBoolFromJsonProp(jsonConfig.Property("forceRelayReceivedOn", StringComparison.OrdinalIgnoreCase)?.Value, false);

            ReadGNDFiles = GetBoolFromJsonProp(jsonConfig.Property("readGNDFiles", StringComparison.OrdinalIgnoreCase)?.Value, false);

            IncludePropertiesInHexadecimal = GetBoolFromJsonProp(jsonConfig.Property("includePropertiesInHexadecimal", StringComparison.OrdinalIgnoreCase)?.Value, false);

            GNDRetrieveFilesPastDays = GetIntFromJsonProp(jsonConfig.Property("GNDRetrieveFilesPastDays", StringComparison.OrdinalIgnoreCase)?.Value, 0);

            GNDRetrieveFilesPastDaysMax = GetIntFromJsonProp(jsonConfig.Property("GNDRetrieveFilesPastDaysMax", StringComparison.OrdinalIgnoreCase)?.Value, 3);

            MaxAttemptsToSendGNDData = GetIntFromJsonProp(jsonConfig.Property("MaxAttemptsToSendGNDData", StringComparison.OrdinalIgnoreCase)?.Value, 3);

            // A key that is present replaces the default variable name, even when its value is
            // empty.
            var dbfDirEnvVarName = jsonConfig.Property("dbfDirEnvVarName", StringComparison.OrdinalIgnoreCase)?.Value;
            if (dbfDirEnvVarName != null)
            {
                DbfDirEnvVarName = (string)dbfDirEnvVarName;
            }
            else
            {
                DbfDirEnvVarName = DEFAULT_DBFDIRENVVARNAME;
            }

            var tmpDir = jsonConfig.Property("tmpDir", StringComparison.OrdinalIgnoreCase)?.Value;
            if (tmpDir != null)
            {
                TmpDir = (string)tmpDir;
            }
            else
            {
                TmpDir = DEFAULT_TMPDIR;
            }

        }

        public void Load(XmlNode node)
        {
            // XPath "//" searches the whole document, so these elements may sit at any depth.
            UniversalUpdaterNode = node.SelectSingleNode("//lorveFenUpdater");
            XmlNode aloha = node.SelectSingleNode("//AlohaSpyRelay");
            WSUpdater = PrepareWSTargetValue(aloha, "update");
            WSStatus = PrepareWSTargetValue(aloha, "status");
            WSData = PrepareWSTargetValue(aloha, "data");
            UpdaterRetryDeploymentTime = 15 * 60000;
            // The "updater" subfolder in the directory of this assembly's file.
            UpdaterFolder = Path.GetDirectoryName(System.Reflection.Assembly.GetExecutingAssembly().Location) + "\\updater";

            // The registry is read on every Load, including the second Load made by
            // ConfigSectionHandler.
            InstanceID = GetInstanceID(DEFAULT_REGPATH, "InstanceID");

            IsInitiated = true;
        }

        /// <summary>
        /// Expects a comma-separated string; each piece is parsed by GetTimeSpansFromStrings.
        /// </summary>
        private List<TimeSpan> GetTimeSpansFromJsonConfig(JToken attr)
        {
            List<string> stringsList = new List<string>(attr.ToString().Split(new char[] { ',' }));
            return GetTimeSpansFromStrings(stringsList);
        }

        /// <summary>
        /// A bare integer means whole hours; anything else goes through TimeSpan parsing, and
        /// pieces that fail are dropped. E.g. "2, 14:30, x" gives 02:00 and 14:30, and input with
        /// no valid piece gives the single default 03:19.
        /// </summary>
        private List<TimeSpan> GetTimeSpansFromStrings(List<string> stringsList)
        {
            List<TimeSpan> timeSpansList = new List<TimeSpan>();
            stringsList.ForEach(s =>
            {
                int numHours;
                // The integer check runs first, so "14" means 14:00 and not 14 days, which is how
                // TimeSpan.TryParse would read it.
                if (int.TryParse(s, out numHours))
                    timeSpansList.Add(new TimeSpan(numHours, 0, 0));
                else
                {
                    TimeSpan timeSpan;
                    if (TimeSpan.TryParse(s, out timeSpan))
                        timeSpansList.Add(timeSpan);
                }
            });

            if (timeSpansList.Count == 0)
                timeSpansList.Add(new TimeSpan(3, 19, 0));
            return timeSpansList;
        }

        /// <summary>
        /// Blocks on up to two web requests through GetExternalIP; until the first call, LocalIP,
        /// GatewayIP and ExternalIP are null.
        /// </summary>
        public void RefreshConfigProperties()
        {
            LocalNetworkProperties(out string localip, out string gatewayip);
            LocalIP = localip;
            GatewayIP = gatewayip;
            ExternalIP = GetExternalIP();
        }

        /// <summary>
        /// Builds one element that carries only attributes, e.g. QueueLenght="5" for a queue of
        /// five; the returned text has no XML declaration.
        /// </summary>
        public string GetStatusMessage(int queueLength)
        {
            XmlDocument doc = new XmlDocument();
            XmlElement status = doc.CreateElement("AlohaSpyRelayStatus");

            status.SetAttribute("Version", ServiceVersion);
            status.SetAttribute("InstanceId", InstanceID);
            status.SetAttribute("HostName", HostName);
            status.SetAttribute("OSVersion", OSVersion);
            status.SetAttribute("LocalIP", LocalIP);
            status.SetAttribute("GatewayIP", GatewayIP);
            status.SetAttribute("ExternalIP", ExternalIP);
            status.SetAttribute("TimeZone", TimeZoneOffset);
            status.SetAttribute("QueueLenght", queueLength.ToString());

            doc.AppendChild(status);

            return doc.OuterXml;
        }

        /// <summary>
        /// A missing target yields an empty string, never null.
        /// </summary>
        private string PrepareWSTargetValue(XmlNode node, string type)
        {
            string target = WSTargetValue(node, type);
            return target != null ? target + WSTARGET_OPTIONS : string.Empty;
        }

        private string WSTargetValue(XmlNode node, string type)
        {
            // Takes the first WSDBTarget whose type attribute equals the given word, anywhere in
            // the document; a target with no value attribute counts as missing.
            string xpath = string.Format(@"//WSDBTargets/WSDBTarget[@type=""{0}""]", type);
            XmlNode wsdbTarget = node.SelectSingleNode(xpath);
            if (wsdbTarget != null)
            {
                XmlAttribute attr = wsdbTarget.Attributes["value"];

                if (attr != null)
                {
                    return attr.Value;
                }
            }

            return null;
        }

        /// <summary>
        /// An explicit 0 is kept; only a null or non-integer token gives defaultValue. JSON 3999
        /// and "3999" both parse, while 39.5 or "abc" fall back.
        /// </summary>
        private int GetIntFromJsonProp(JToken token, int defaultValue)
        {
            int result = 0;
            if (token != null && int.TryParse((string)token, out result))
            {
                return result;
            }

            return defaultValue;
        }

        /// <summary>
        /// JSON true and the strings "True" or "true" parse; 1 or "yes" fall back to defaultValue.
        /// </summary>
        private bool GetBoolFromJsonProp(JToken token, bool defaultValue)
        {
            bool result = false;
            if (token != null && bool.TryParse((string)token, out result))
            {
                return result;
            }

            return defaultValue;
        }

        /// <summary>
        /// The first run stores a new GUID and a CreatedDate under the key; later runs return the
        /// stored value.
        /// </summary>
        private static string GetInstanceID(string registryPath, string valueName)
        {
            try
            {
                // Opens or creates the key, which needs write access to HKEY_LOCAL_MACHINE; any
                // exception sends control to the fallback below.
                RegistryKey key = Registry.LocalMachine.CreateSubKey(registryPath);
                if (key != null)
                {
                    object obj = key.GetValue(valueName);
                    string result;

                    // exists?
                    if (obj != null)
                    {
                        result = obj.ToString();
                    }
                    else
                    {
                        key.SetValue("CreatedDate", DateTime.Now);
                        result = Guid.NewGuid().ToString("D");
                        key.SetValue(valueName, result);
                    }

                    key.Close();
                    return result;
                }
            }
            catch (Exception ex)
            {
                logger.Error($"Unable to get InstanceID from registry. {ex.Message}");
            }

            // Fallback: a fixed eight-character prefix, a hyphen, then the new GUID from just past
            // its first hyphen, so 8 + 1 + 27 = 36 characters, the length of a normal GUID. It is
            // new on every call and does not survive a restart.
            return string.Format("{0}-{1}", "AABBCCDD", Guid.NewGuid().ToString("D").Substring(9));
        }

        /// <summary>
        /// Uses the first interface that is up and has a gateway, in the order the system lists
        /// them, takes its first gateway and its first non-loopback IPv4 address, then stops. Both
        /// outputs stay empty when no such interface exists.
        /// </summary>
        private void LocalNetworkProperties(out string localIP, out string defaultGatewayIP)
        {
            localIP = string.Empty;
            defaultGatewayIP = string.Empty;
            foreach (NetworkInterface networkInterface in NetworkInterface.GetAllNetworkInterfaces().Where(ni => ni.OperationalStatus == OperationalStatus.Up))
            {
                IPInterfaceProperties prop = networkInterface.GetIPProperties();
                if (prop.GatewayAddresses.Count > 0)
                {
                    // The gateway can be an IPv6 address even though the local address is always
                    // IPv4.
                    defaultGatewayIP = prop.GatewayAddresses[0].Address.ToString();
                    UnicastIPAddressInformation ipNetwork = prop.UnicastAddresses.FirstOrDefault(ip => ip.Address.AddressFamily == AddressFamily.InterNetwork && !IPAddress.IsLoopback(ip.Address));
                    localIP = ipNetwork != null ? ipNetwork.Address.ToString() : string.Empty;
                    return;
                }
            }
        }

        /// <summary>
        /// The downloaded text is trimmed and must match the validator; any failure, including the
        /// exception Validate throws on a mismatch, is logged and yields an empty string.
        /// </summary>
        private string GetExternalData(WebClient wc, string url, System.Configuration.RegexStringValidator rex)
        {
            if (wc == null || string.IsNullOrEmpty(url))
                return string.Empty;

            try
            {
                logger.Info($"Getting data from: {url}");
                string ip = wc.DownloadString(url).Trim();
                rex.Validate(ip);
                return ip;
            }
            catch (Exception ex)
            {
                logger.Debug(ex);
                logger.Info($"Public server address: N/A");
                return string.Empty;
            }
        }

        private string GetExternalIP()
        {
            // Accepts four dot-separated groups of one to three digits, so an IPv6 address or an
            // HTML error page is rejected.
            System.Configuration.RegexStringValidator rex = new System.Configuration.RegexStringValidator(@"^(?:[0-9]{1,3}\.){3}[0-9]{1,3}$");
            using WebClient wc = new WebClient();

            // Split always yields at least one element, so index 0 exists. ElementAtOrDefault
            // gives null when only one source is configured, and GetExternalData then returns
            // empty. Sources after the second are never tried.
            string publicIP = GetExternalData(wc, ExternalIPSources[0], rex);
            if (!string.IsNullOrEmpty(publicIP))
            {
                return publicIP;
            }

            publicIP = GetExternalData(wc, ExternalIPSources.ElementAtOrDefault(1), rex);
            if (!string.IsNullOrEmpty(publicIP))
            {
                return publicIP;
            }

            logger.Info("External IP not available");

            return string.Empty;

        }

    }
}
