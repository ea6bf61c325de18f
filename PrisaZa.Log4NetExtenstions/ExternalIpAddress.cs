using System.Configuration;

namespace PrisaZa.Log4NetExtenstions {
    /// <summary>
    /// Gets external IP as string - this goes to potentiall long running public IP lookups
    /// </summary>
    public sealed class ExternalIpAddress {
        const string NoIP = "255.255.255.255";
        static string _lastAddress;

        /// <summary>
        /// Returns the Public IP Address of host server.
        /// </summary>
        public static string Get() {
            // A failed lookup stores NoIP, which is retried on the next call; a resolved address
            // is cached and never looked up again.
            if (_lastAddress == NoIP || string.IsNullOrEmpty(_lastAddress)) {
                var ip = ResolveIP();
                _lastAddress = !string.IsNullOrEmpty(ip) ? ip : NoIP;
            }

            return _lastAddress;
        }

        /// <summary>
        /// Missing settings leave the service on its own defaults.
        /// </summary>
        static string ResolveIP() {
            var sourceAddress = ConfigurationManager.AppSettings["ExternalIPSourceAddress"];
            var parserRegex = ConfigurationManager.AppSettings["ExternalIPSourceParserRegex"];
            var service = new ExternalIpAddressService {
                CheckAt = sourceAddress,
                ReponseParserRegex = parserRegex
            };
            return service.Get();
        }
    }
}
