using NLog;
using System;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;

namespace EZProtocolTranslator.Listener
{
    /// <summary>
    /// Class represting listening socket object
    /// </summary>
    public abstract class Listener : IDisposable
    {
        #region --------------------------- Delegates ------------------------------

        /// <summary>
        /// Delegate for the event of incoming packet receive completion
        /// </summary>
        /// <param name="message">incoming packet payload</param>
        /// <param name="sender">address of the packet sender</param>
        public delegate void PacketReceivedDelegate(byte[] message, IPEndPoint sender);

        #endregion

        #region --------------------------- Fields ------------------------------

        /// <summary>
        /// Logger
        /// </summary>
        protected static readonly ILogger Logger = LogManager.GetCurrentClassLogger();

        /// <summary>
        /// socket used for sending and receiving packets
        /// </summary>
        protected Socket sock;
        /// <summary>
        /// true if already disposed, false otherwise
        /// </summary>
        protected bool disposed;

        #endregion

        #region --------------------------- Events ------------------------------

        /// <summary>
        /// Incoming packet receive complete event. It contains packet payload and sender of the packet.
        /// </summary>
        public event PacketReceivedDelegate PacketReceived;

        #endregion

        #region --------------------------- Properties ------------------------------

        /// <summary>
        /// Type of the protocol detected (TCP, UDP)
        /// </summary>
        public abstract ProtocolType ProtocolType { get; }

        /// <summary>
        /// TCP port used for communication
        /// </summary>
        public int Port { get; private set; }

        #endregion

        #region --------------------------- Methods ------------------------------

        /// <summary>
        /// Initialize new instance of Listener class.
        /// </summary>
        /// <param name="port">port number for communication</param>
        public Listener(int port)
        {
            // Fixed for the lifetime of the instance; the setter is private.
            Port = port;
        }

        /// <summary>
        /// Destructor which is used to dispose the internal objects when not explicitly disposed
        /// </summary>
        ~Listener()
        {
            // Finalizer path: disposing is false, so only the socket is released.
            Dispose(false);
        }

        /// <summary>
        /// Start listening on port specified by <see cref="Port"/> property.
        /// 
        /// Protocol start to register on port and waits for incoming messages/packets
        /// </summary>
        public virtual void StartListening()
        {
            // Socket is created by the subclass constructor and set to null by Dispose, so a
            // disposed listener cannot be restarted here.
            if (sock == null)
            {
                throw new InvalidOperationException("Socket has not been initialized");
            }

            // Bind and receive errors are logged, not thrown, so the caller is not told that
            // listening failed.
            try
            {
                sock.Bind(new IPEndPoint(IPAddress.Any, Port));
                // Set after Bind and before the first receive is posted.
                sock.SetSocketOption(SocketOptionLevel.IP, SocketOptionName.PacketInformation, true);
                BeginReceive();
                Logger.Info("Started listening on port " + Port);
            }
            catch (Exception ex)
            {
                Logger.Error("Could not start listening on port {0}. Details: {1}", Port, ex.Message);
            }
        }

        /// <summary>
        /// Begins receive from packet socket.
        /// 
        /// This method prepares buffers and calls <c>BeginReceive</c> method which internaly call another system thread
        /// and waits for incoming packet.
        /// </summary>
        protected virtual void BeginReceive()
        {
            try
            {
                //allocate buffer for receiveing
                ReceiveState state = new ReceiveState(sock);
                // Required by the API signature; the real sender is read from EndReceiveFrom.
                EndPoint endPoint = new IPEndPoint(IPAddress.Any, 0);
                sock.BeginReceiveFrom(state.Buffer, 0, state.Buffer.Length, SocketFlags.None, ref endPoint, this.OnPacketReceived, state);
            }
            catch (Exception ex)
            {
                Logger.Error(ex);
            }
        }

        /// <summary>
        /// Waits for incoming datagram. 
        /// </summary>
        /// <param name="ar">The ar.</param>
        protected virtual void OnPacketReceived(IAsyncResult ar)
        {
            ReceiveState state = ar.AsyncState as ReceiveState;
            // Set by Dispose, so a receive that completes after disposal returns without touching
            // the closed socket.
            if (state == null || disposed)
            {
                return;
            }

            bool receivePosted = false;
            try
            {
                EndPoint clientEndPoint = new IPEndPoint(IPAddress.Any, 0);
                // Fills clientEndPoint with the datagram's sender.
                int recv = state.Socket.EndReceiveFrom(ar, ref clientEndPoint);
                if (recv > 0)
                {
                    // Gives handlers an array exactly as long as the data: a 300-byte datagram
                    // becomes 300 bytes, not the 524288-byte receive buffer.
                    byte[] buffer = new byte[recv];
                    // copy received data
                    Array.Copy(state.Buffer, buffer, buffer.Length);
                    //try receive again and process received data
                    BeginReceive();
                    receivePosted = true;

                    // The next receive is already posted, so another datagram can be accepted
                    // while handlers run on this thread.
                    Logger.Info("Message from: '{0}'. Length: {1}", clientEndPoint.ToString(), buffer.Length);

                    if (Logger.IsTraceEnabled)
                    {
                        Logger.Trace("Received message: " + Encoding.ASCII.GetString(buffer));
                    }

                    // Copied to a local so an unsubscribe on another thread between the check and
                    // the call cannot leave a null delegate.
                    PacketReceivedDelegate handler = PacketReceived;
                    if (handler != null)
                    {
                        handler(buffer, (IPEndPoint)clientEndPoint);
                    }
                }
                else
                {
                    Logger.Warn("Failed reading data from {0}", clientEndPoint);
                    BeginReceive();
                }
            }
            catch (Exception ex)
            {
                Logger.Error(ex);
                // A failed receive, such as after an ICMP unreachable reply, ends only this datagram.
                if (!receivePosted && !disposed) BeginReceive();
            }
        }

        /// <summary>
        /// Performs task for which this method is responsible
        /// </summary>
        /// <param name="message">The received message.</param>
        /// <param name="sender">The message sender.</param>
        protected void HandlePacketReceive(byte[] message, IPEndPoint sender)
        {
            // Lets subclasses raise PacketReceived, since C# only allows an event to be invoked
            // inside its declaring class.
            if (PacketReceived != null)
            {
                PacketReceived(message, sender);
            }
        }
        /// <summary>
        /// Shut down the socket properly and releases the resources.
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Releases resources. Disposes the socket
        /// </summary>
        /// <param name="disposing">if set to <c>true</c> [disposing] explict dispose was called,
        /// otherwise dispose called from the <see cref="Listener"/> destructor</param>
        protected virtual void Dispose(bool disposing)
        {
            // Set first so receive callbacks completing during the close see it and return.
            disposed = true;

            if (sock != null)
            {
                sock.Close();
                sock.Dispose();
            }
            // Cleared so StartListening throws InvalidOperationException instead of using a closed
            // socket.
            sock = null;
        }

        #endregion
    }
}
