using NLog;
using System;
using System.Net;
using System.Net.Sockets;
using System.Runtime.InteropServices;
using System.Text;
using System.Threading;

namespace EZProtocolTranslator.Sender
{
    /// <summary>
    /// Class representing the Sender object which opens a TCP Socket and sends EzProtocol 
    /// equipment data to the a specified end point 
    /// </summary>
    public class TcpSender : Sender
    {
        #region ------------------------------- Members ------------------------------------ 

        /// <summary>
        /// Upper bound in milliseconds for each connect attempt; the caller blocks up to this long
        /// while holding sockSyncRoot.
        /// </summary>
        private const int CONNECT_TIMEOUT = 5000;
        /// <summary>
        /// Signalled from EndConnectCallback once EndConnect succeeds or fails; the connecting
        /// thread waits on it.
        /// </summary>
        private readonly ManualResetEvent connectingFinished = new ManualResetEvent(false);
        /// <summary>
        /// Written on the I/O callback thread and read by the connecting thread once
        /// connectingFinished is signalled.
        /// </summary>
        private bool connectionEstablished;

        #endregion

        #region ----------------------------- Properties ---------------------------------- 

        /// <summary>
        /// Gets a value indicating whether this <see cref="TcpSender"/> is connected to target.
        /// </summary>
        /// <value>
        ///   <c>true</c> if connected; otherwise, <c>false</c>.
        /// </value>
        public override bool IsConnected
        {
            get
            {
                // Monitor locks are re-entrant, so Send and Connect can read this property while
                // they already hold sockSyncRoot.
                lock (sockSyncRoot)
                {
                    if (sock == null || target == null)
                    {
                        return false;
                    }

                    // Runs a live probe on every read, not just a cached flag, so each read costs
                    // socket calls.
                    return RefreshConnectionState();
                }
            }
        }

        #endregion

        #region ------------------------------ Methods ------------------------------------ 

        /// <summary>
        /// Connects to the specified end point.
        /// </summary>
        /// <param name="target">The connection target address.</param>
        /// <returns>true if connection to target was successfull, otherwise false</returns>
        public override bool Connect(IPEndPoint target)
        {
            // A null target is reported as failure, not thrown.
            if (target == null)
            {
                return false;
            }

            // The lock is held for the whole attempt, including the wait of up to CONNECT_TIMEOUT
            // (5000 ms), so Send and IsConnected on other threads block meanwhile.
            lock (sockSyncRoot)
            {
                // Address and port are compared, so a live connection to the same host on another
                // port is closed and replaced.
                if (RefreshConnectionState())
                {
                    // if the connection is already open for this end point do nothing
                    if (target.Equals(this.target))
                    {
                        return true;
                    }

                    // if the current connection is the other address, close it
                    Disconnect();
                }

                base.Connect(target);
                try
                {
                    if (sock != null)
                    {
                        sock.Dispose();
                    }

                    sock = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);
                    // Cleared before BeginConnect so a success from an earlier attempt is not
                    // taken as this one.
                    connectionEstablished = false;
                    connectingFinished.Reset();
                    // The socket is passed as state so the callback ends the connect on this exact
                    // socket even if sock is replaced later.
                    sock.BeginConnect(target, EndConnectCallback, sock);
                    if (connectingFinished.WaitOne(CONNECT_TIMEOUT))
                    {
                        if (connectionEstablished)
                        {
                            OnConnected();
                            logger.Info("Connected successfully");
                            return true;
                        }
                        else
                        {
                            logger.Info("Connection cannot be established to target {0}", target);
                        }
                    }
                    else
                    {
                        logger.Warn("Connection to {0} timed out", target);
                    }
                }
                catch (Exception ex)
                {
                    logger.Error("Connection failed: {0}", ex.Message);
                }

                // A failed or timed-out attempt must not leave a half-open connection behind, nor
                // a pending one that could still connect.
                if (IsConnected)
                {
                    Disconnect();
                }
                else
                {
                    _FinishConnection();
                }

                return false;
            }
        }

        /// <summary>
        /// Runs on an I/O thread. The flag is written before Set, so the waiting thread sees it
        /// once WaitOne returns.
        /// </summary>
        private void EndConnectCallback(IAsyncResult ar)
        {
            logger.Debug("Finalizing connection establishing started");
            Socket connSocket = (Socket)ar.AsyncState;
            try
            {
                connSocket.EndConnect(ar);
                connectionEstablished = true;
                connectingFinished.Set();
                logger.Debug("Connection Signal send");
            }
            catch (Exception ex)
            {
                logger.Debug(ex);
                connectionEstablished = false;
                connectingFinished.Set();
            }
        }

        /// <summary>
        /// Converts provided values to byte array as expected for <c>SIO_KEEPALIVE_VALS</c> parameter to <c>Setsocketopt</c>
        /// <seealso cref="https://msdn.microsoft.com/en-us/library/windows/desktop/dd877220(v=vs.85).aspx"/>
        /// </summary>
        /// <param name="keepaliveTime">if no packet was sent within this time (in miliseconds), keep alive message is sent to the connection target to test the connection state</param>
        /// <param name="keepaliveInterval">length of time between individual keep alive messages in miliseconds</param>
        /// <returns>converted keep alive values to byte[] as expected by <c>Setsocketopt</c> method</returns>
        private byte[] GetKeepAliveValues(uint keepaliveTime, uint keepaliveInterval)
        {
            int uintSize = Marshal.SizeOf(typeof(uint));
            byte[] inValue = new byte[uintSize * 3]; // 4 * 3 = 12
            BitConverter.GetBytes((uint)(keepaliveTime == 0 ? 0 : 1)).CopyTo(inValue, 0);
            BitConverter.GetBytes(keepaliveTime).CopyTo(inValue, uintSize);
            BitConverter.GetBytes(keepaliveInterval).CopyTo(inValue, uintSize * 2);
            return inValue;
        }

        /// <summary>
        /// Disconnects this instance.
        /// </summary>
        public override void Disconnect()
        {
            // Order: close our socket, then let the base class update its state, then raise the
            // event.
            lock (sockSyncRoot)
            {
                _FinishConnection();
                base.Disconnect();
                OnDisconnected();
            }
        }

        /// <summary>
        /// Returns false when there is no socket or it no longer reports Connected;
        /// Socket.Connected only reflects the outcome of the last I/O on the socket.
        /// </summary>
        private bool RefreshConnectionState()
        {
            if (sock == null)
            {
                return false;
            }

            // Readable with nothing to read means the peer has closed the connection.
            var closedByPeer = sock.Poll(1000, SelectMode.SelectRead) && sock.Available == 0;
            sock.Poll(1000, SelectMode.SelectWrite);
            sock.Poll(1000, SelectMode.SelectError);
            if (closedByPeer || !sock.Connected)
            {
                return false;
            }

            // The caller's blocking mode is restored in the finally block whether the probe
            // succeeds or throws.
            bool blockingState = sock.Blocking;
            try
            {
                sock.Blocking = false;
                sock.Send(new byte[1], 0, SocketFlags.None);
            }
            catch (SocketException e)
            {
                // 10035 == WSAEWOULDBLOCK
                if (e.SocketErrorCode == SocketError.WouldBlock)
                {
                    // still connected, but the write would block
                }
                else
                {
                    return false;
                }
            }
            finally
            {
                sock.Blocking = blockingState;
            }

            // Read again because a failed send updates Connected.
            return sock.Connected;
        }

        /// <summary>
        /// Sends the specified message to the target address.
        /// </summary>
        /// <param name="message">The message to be sent.</param>
        /// <returns>true if <c>EndSend</c> returned correct number of bytes that were sent</returns>
        public override bool Send(byte[] message)
        {
            lock (sockSyncRoot)
            {
                // Never connected (no target) is a usage error and throws; a dropped connection
                // returns false.
                if (!IsConnected)
                {
                    if (target == null)
                    {
                        throw new InvalidOperationException("Connection needs to be established first");
                    }
                    return false;
                }

                // Still under sockSyncRoot, so no other thread can swap or close the socket during
                // the send.
                return base.Send(message);
            }
        }

        /// <summary>
        /// Connects to the specified target address.
        /// </summary>
        /// <param name="target">The connection target address.</param>
        /// <returns>true if connection to target was successfull, otherwise false</returns>
        protected override bool _InitConnection(IPEndPoint target)
        {
            if (target == null)
            {
                return false;
            }

            // Same sequence as Connect, but no Connected event is raised here.
            lock (sockSyncRoot)
            {
                try
                {
                    if (sock != null)
                    {
                        if (sock.Connected)
                        {
                            // The old connection is closed before the socket is replaced so the
                            // peer sees it end.
                            sock.Disconnect(false);
                        }

                        sock.Dispose();
                    }

                    sock = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);
                    connectionEstablished = false;
                    connectingFinished.Reset();
                    sock.BeginConnect(target, EndConnectCallback, sock);
                    logger.Debug("Begin connection establishing");
                    // Waits up to CONNECT_TIMEOUT (5000 ms) while holding sockSyncRoot.
                    if (connectingFinished.WaitOne(CONNECT_TIMEOUT))
                    {
                        logger.Debug("Connection Signal received");
                        if (connectionEstablished)
                        {
                            logger.Info("Connected successfully to target {0}", target);
                            return true;
                        }
                        else
                        {
                            logger.Info("Connection cannot be established to target {0}", target);
                        }
                    }
                    else
                    {
                        logger.Warn("Connection to {0} timed out", target);
                    }
                }
                catch (Exception ex)
                {
                    logger.Error("Connection failed: {0}", ex.Message);
                }

                return false;
            }
        }

        /// <summary>
        /// Sends the message.
        /// </summary>
        /// <param name="message">The message.</param>
        /// <returns>true if <c>EndSend</c> returned correct number of bytes that were sent</returns>
        protected override bool _SendMessage(Byte[] message)
        {
            lock (sockSyncRoot)
            {
                // Checks only the cached Connected flag, without the live probe used by
                // IsConnected.
                if (sock == null || !sock.Connected)
                {
                    logger.Info("Not connected yet");
                    return false;
                }

                // message must not be null; its Length is read outside the try block.
                logger.Info("Sending message to: '{0}'. Length: {1}", sock.RemoteEndPoint, message.Length);
                // The UTF-8 decode runs only when tracing is on, so large payloads cost nothing
                // otherwise.
                if (logger.IsTraceEnabled)
                {
                    logger.Trace("Sending message: \"{0}\"", Encoding.UTF8.GetString(message));
                }

                try
                {
                    int bytesSent = 0;
                    // Send may accept fewer bytes than asked. For a 10000-byte message, if the
                    // first call takes 8192, the next sends offset 8192, count 1808.
                    while (bytesSent < message.Length)
                    {
                        var sent = sock.Send(message, bytesSent, message.Length - bytesSent, SocketFlags.None);
                        // Zero progress ends the loop so it cannot spin; the result is then false.
                        if (sent == 0)
                        {
                            break;
                        }
                        bytesSent += sent;
                    }
                    return bytesSent >= message.Length;
                }
                catch (SocketException ex)
                {
                    logger.Warn("Sending message failed: {0}", ex.Message);
                    return false;
                }
            }
        }

        /// <summary>
        /// Finishes the connection.
        /// </summary>
        protected override bool _FinishConnection()
        {
            lock (sockSyncRoot)
            {
                if (sock == null)
                {
                    return true;
                }

                // Shutdown throws SocketException on a socket that is not connected, so it is only
                // called when Connected.
                if (sock.Connected)
                {
                    sock.Shutdown(SocketShutdown.Both);
                    sock.Close();
                }

                if (sock != null)
                {
                    sock.Dispose();
                }
                // Cleared so IsConnected and RefreshConnectionState see no connection afterwards.
                sock = null;
                return true;
            }
        }

        #endregion
    }
}
