using NLog;
using System;
using System.Net;
using System.Net.Sockets;
using System.Text;

namespace EZProtocolTranslator.Listener
{
    /// <summary>
    /// Class representing listening <c>TCP</c> socket object
    /// </summary>
    public class TcpListener : Listener
    {
        #region --------------------------- Fields ------------------------------

        protected System.Net.Sockets.TcpListener server;

        #endregion

        #region --------------------------- Properties ------------------------------

        /// <summary>
        /// Type of the protocol detected (TCP, UDP)
        /// </summary>
        public override ProtocolType ProtocolType { get { return ProtocolType.Tcp; } }

        #endregion

        #region --------------------------- Methods ------------------------------

        /// <summary>
        /// Initialize new instance of <c>TcpListener</c> class.
        /// </summary>
        /// <param name="port">port number for listeninig and communication</param>
        public TcpListener(int port) : base(port)
        {
            // Create a TCP/IP socket.
            sock = new Socket(AddressFamily.InterNetwork,
                     SocketType.Stream, ProtocolType.Tcp);
        }

        /// <summary>
        /// Start listening on port specified by <see cref="Listener.Port"/> property.
        /// 
        /// Protocol start to register on port and waits for incoming messages/packets
        /// </summary>
        public override void StartListening()
        {
            try
            {
                if (sock == null)
                {
                    sock = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);
                }
                sock.Bind(new IPEndPoint(IPAddress.Any, Port));
                // Backlog of 4 pending connections that have not been accepted yet.
                sock.Listen(4);
                // Only one accept is pending at a time; OnClientConnect posts the next one.
                sock.BeginAccept(OnClientConnect, null);
                Logger.Info("Started listening on TCP port " + Port);
            }
            catch (Exception ex)
            {
                Logger.Error("Could not start listening on port {0}. Details: {1}", Port, ex.Message);
            }
        }

        /// <summary>
        /// Releases resources. Disposes the socket
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            // Set before Shutdown, which completes the pending accept, so OnClientConnect sees it.
            disposed = true;
            // Errors from Shutdown and Disconnect are only logged, so base.Dispose always runs.
            try
            {
                //shutdown socket gracefully
                sock.Shutdown(SocketShutdown.Both);
            }
            catch (Exception ex)
            {
                Logger.Error(ex);
            }
            try
            {
                if (sock.Connected)
                {
                    sock.Disconnect(false);
                }
            }
            catch (Exception ex)
            {
                //sometimes disconnect call fails but that's ok. We just close the socket. 
                Logger.Error(ex);
            }

            base.Dispose(disposing);
        }

        private void OnClientConnect(IAsyncResult ar)
        {
            // Disposed is set before the socket closes; an accept that completes then is ignored.
            if (sock == null || disposed) { return; }

            Socket handler;
            try
            {
                handler = sock.EndAccept(ar);
                Logger.Info($"New client connected from {handler.RemoteEndPoint}");
                // Each accepted client gets its own receive chain that is independent of the
                // accept loop.
                WaitForData(handler);
            }
            catch (Exception ex)
            {
                Logger.Error(string.Format("Could finish listening message:. Details: {0}", ex.Message));
                // A failed accept is logged and the next one posted; an accept ended by a Dispose
                // that began after the check above posts none.
                if (disposed) return;
            }

            try
            {
                // The next accept is posted only after the current client has been handed off.
                sock.BeginAccept(OnClientConnect, null);
            }
            catch (Exception ex)
            {
                // Only logged: a throw here would end the process from the I/O thread.
                Logger.Error(string.Format("Could not start listening on port {0}. Details: {1}", Port, ex.Message));
            }
        }

        /// <summary>
        /// Allocates a new 512 KiB ReceiveState on every call.
        /// </summary>
        public void WaitForData(Socket soc)
        {
            try
            {
                AsyncCallback onDataReceived = OnDataReceived;
                ReceiveState state = new ReceiveState(soc);
                soc.BeginReceive(state.Buffer, 0, state.Buffer.Length, SocketFlags.None, onDataReceived, state);
            }
            catch (SocketException ex)
            {
                Logger.Error(ex);
            }
            catch (ObjectDisposedException)
            {
                Logger.Info($"Client {soc.RemoteEndPoint} disconnected.");
            }
            catch (Exception ex)
            {
                Logger.Error(ex);
            }
        }

        public void OnDataReceived(IAsyncResult asyn)
        {
            // Starts as Any:0 so the log below has a value even if RemoteEndPoint throws.
            EndPoint clientEndPoint = new IPEndPoint(IPAddress.Any, 0);
            try
            {
                var state = (ReceiveState)asyn.AsyncState;
                clientEndPoint = state.Socket.RemoteEndPoint;
                var recv = state.Socket.EndReceive(asyn);

                // TCP is a stream, so one receive may hold part of a message or several; handlers
                // get the raw chunk.
                if (recv > 0)
                {
                    byte[] buffer = new byte[recv];
                    Array.Copy(state.Buffer, buffer, buffer.Length);
                    Logger.Info("Message from: '{0}'. Length: {1}", clientEndPoint.ToString(), buffer.Length);
                    if (Logger.IsTraceEnabled)
                    {
                        Logger.Trace("Received message: " + Encoding.ASCII.GetString(buffer));
                    }
                    // Hand on this chunk before the next receive is posted: a receive that completes
                    // inline would otherwise deliver the later chunk first.
                    HandlePacketReceive(buffer, (IPEndPoint)clientEndPoint);
                    //tail-recursion waiting for the other data
                    WaitForData(state.Socket);
                }
                else
                {
                    // Workaround for signaling a graceful shutdown
                    // Socket.EndReceive() returns 0 when the remote endpoint has sent a zero-size
                    // packet in order to notify that is has finished sending data and most probably
                    // it is going to close the remote socket.
                    // We need to shutdown the remote socket (so the LocalEndPoint & RemoteEndPoint
                    // accessor will still work) and then close it to free the resource and be in a
                    // clean stage to accept the next connection.
                    state.Socket.Shutdown(SocketShutdown.Both);
                    // No new receive is posted on this branch, so the receive chain for this
                    // client ends here and its socket is closed.
                    if (state.Socket.Connected)
                    {
                        state.Socket.Disconnect(/*reuseSocket*/true);
                    }
                    state.Socket.Close();
                }
            }
            catch (ObjectDisposedException)
            {
                Logger.Info($"Client {clientEndPoint} disconnected.");
            }
            catch (SocketException ex)
            {
                Logger.Error(ex);
                ((ReceiveState)asyn.AsyncState).Socket.Close();
            }
            catch (Exception ex)
            {
                Logger.Error(ex);
            }
        }

        #endregion
    }
}
