using System;
using System.Net.Sockets;

namespace EZProtocolTranslator.Listener
{
    /// <summary>
    /// Holds the receiving socket and its buffer for the asynchronous receive operation.
    /// </summary>
    internal class ReceiveState
    {
        #region --------------------------- Fields ------------------------------

        /// <summary>
        /// 512 * 1024 = 524288 bytes, larger than the biggest IPv4 UDP payload of 65507 bytes, so a
        /// datagram always fits in one receive.
        /// </summary>
        public const int BUFF_SIZE = 512 * 1024;

        #endregion

        #region --------------------------- Properties ------------------------------

        public Socket Socket { get; private set; }
        public byte[] Buffer { get; private set; }

        #endregion

        #region --------------------------- Methods ------------------------------

        /// <summary>
        /// Holds the receiving socket and its buffer for the asynchronous receive operation.
        /// </summary>
        /// <param name="sock"><c>Socket</c> object to send and receive data</param>
        public ReceiveState(Socket sock)
        {
            this.Socket = sock;
            // Each ReceiveState owns a fresh buffer, so receives that overlap never share memory.
            this.Buffer = new byte[BUFF_SIZE];
        }

        #endregion
    }

}
