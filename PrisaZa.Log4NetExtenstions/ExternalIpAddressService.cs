using System.IO;
using System.Net;
using System.Text.RegularExpressions;

namespace PrisaZa.Log4NetExtenstions {
    /// <summary>
    /// Looks up the public IP address by querying a web page and parsing the response.
    /// </summary>
    public class ExternalIpAddressService {
        string _checkAt;
        string _reponseParserRegex;

        /// <summary>
        /// Address to query; the default service is used unless a parser regex is configured.
        /// </summary>
        public string CheckAt {
            // The configured address is used only when a parser regex is also set; an address set
            // alone is ignored and the default page is queried.
            get {
                if (!string.IsNullOrEmpty(_reponseParserRegex)) {
                    return _checkAt;
                }
                return "http://checkip.dyndns.org/";
            }
            set { _checkAt = value; }
        }

        /// <summary>
        /// Regex that extracts the IP address from the response.
        /// </summary>
        public string ReponseParserRegex {
            get {
                if (!string.IsNullOrEmpty(_reponseParserRegex)) {
                    return _reponseParserRegex;
                }
                // Default pattern takes the first dotted number group between the body tags.
                return "(?<=<body>.*)\\d*\\.\\d*\\.\\d*\\.\\d*(?=</body>)";
            }
            set { _reponseParserRegex = value; }
        }

        /// <summary>
        /// Returns the public IP address, or null on failure.
        /// </summary>
        public string Get() {
            // Any failure, whether network, stream or an invalid regex, yields null instead of an
            // exception; a response with no match also yields null.
            try {
                var client = new WebClient();
                client.Headers.Add("user-agent", "Mozilla/4.0 (compatible; MSIE 6.0; Windows NT 5.2; .NET CLR1.0.3705;)");
                using (var stream = client.OpenRead(CheckAt)) {
                    using (var reader = new StreamReader(stream)) {
                        var response = reader.ReadToEnd();
                        var regex = new Regex(ReponseParserRegex);
                        var match = regex.Match(response);
                        if (match.Success) {
                            return match.Value;
                        }
                    }
                }
            } catch {
                return null;
            }
            return null;
        }
    }
}
