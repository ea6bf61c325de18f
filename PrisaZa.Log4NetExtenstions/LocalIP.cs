/*
 * Returns the first address DNS lists for this host, of any family.
 */
using System.Net;

namespace PrisaZa.Log4NetExtenstions {
    public static class LocalIP {
        public static string Get() {
            return Dns.GetHostEntry(Dns.GetHostName()).AddressList[0].ToString();
        }
    }
}
