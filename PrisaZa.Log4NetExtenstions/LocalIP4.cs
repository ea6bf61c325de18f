using System.Linq;
using System.Net;

namespace PrisaZa.Log4NetExtenstions {
    /// <summary>
    /// Entry point for getting internal system IPv4 address.
    /// </summary>
    public static class LocalIP4 {
        /// <summary>
        /// Returns the ipv4 address of the local machine, returns string.empty on failure
        /// </summary>
        public static string Get() {
            var result = string.Empty;
            // Takes the first IPv4 (InterNetwork) address the host resolves to; if there is none,
            // the result stays empty.
            foreach (var hostAddress in Dns.GetHostAddresses(Dns.GetHostName()).Where(hostAddress => hostAddress.AddressFamily.ToString() == "InterNetwork")) {
                result = hostAddress.ToString();
                break;
            }
            return result;
        }
    }
}
