using System;

namespace EZProtocolTranslator.Sniffer.Headers
{
    /// <summary>
    /// Enum defining the superior layer protocol for <c>IP</c> packet
    /// </summary>
    public enum Protocol
    {
        /// <summary>
        /// Values match the IP header protocol numbers, so a header byte can be cast directly.
        /// </summary>
        TCP = 6,
        UDP = 17,
        /// <summary>
        /// Lies outside the 0 to 255 range of the header field, so it never matches a real
        /// protocol.
        /// </summary>
        Unknown = -1
    }

}
