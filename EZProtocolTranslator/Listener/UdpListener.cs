using System.Net.Sockets;

namespace EZProtocolTranslator.Listener
{
    /// <summary>
    /// Class representing listening <c>UDP</c> socket object
    /// </summary>
    public class UdpListener : Listener
    {
        #region --------------------------- Properties ------------------------------

        /// <summary>
        /// Type of the protocol detected (TCP, UDP)
        /// </summary>
        public override ProtocolType ProtocolType { get { return ProtocolType.Udp; } }

        #endregion

        #region --------------------------- Methods ------------------------------

        /// <summary>
        /// Initialize new instance of <c>UdpListener</c> class.
        /// </summary>
        /// <param name="port">port number for listeninig and communication</param>
        public UdpListener(int port) : base(port)
        {
            // Unlike TcpListener, there is no listen or accept step; the base StartListening binds
            // and reads datagrams from this socket directly.
            sock = new Socket(AddressFamily.InterNetwork, SocketType.Dgram, ProtocolType.Udp);
        }

        #endregion
    }

}
