using NLog;
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;

namespace EZProtocolTranslator.Sender
{
	/// <summary>
	/// Represents a TCP connection to an end point
	/// </summary>
	public class TcpClientSender : Sender
	{
		/*********************************************************/
		/* ATTRIBUTES                                            */
		/*********************************************************/
		#region ATTRIBUTES

		/// <summary>used to synchronize access to the target</summary>
		private readonly object syncRoot = new object();

		/// <summary>Client used for transmission</summary>
		private TcpClient client = null;

		/// <summary>Stream of the tcp connection. Required due to limitations of the class</summary>
		private BufferedStream clientStream = null;

		/// <summary>Determins whether the sender has still a connection to target</summary>
		public override bool IsConnected
		{
			get
			{
				lock(sockSyncRoot)
				{
					// A null target means Connect was never called, so no reconnect is attempted.
					if (client == null || target == null)
						return false;

                    // If the probe fails, reading this property reconnects, which can block on a
                    // TCP connect and raise Disconnected.
                    if (RefreshConnectionState()) return true;

                    var result = Connect(target);
                    if (!result)
                        OnDisconnected();
                    return result;
				}
			}
		}

        private bool RefreshConnectionState()
        {
            if (client == null || clientStream == null || !client.Connected)
                return false;

            // The return from Connected refers to the socket state at the time
            // of the last operation, 
            // therefore we simulate a dummy operation to see if conn is still valid
            // "See also http://stackoverflow.com/questions/6993295/how-to-determine-if-the-tcp-is-connected-or-not/6995622#6995622"
            // Readable with nothing to read means the peer has closed the connection.
            if (client.Client.Poll(0, SelectMode.SelectRead) && client.Client.Available == 0)
                return false;
            var originalBlock = client.Client.Blocking;
            try
            {
                client.Client.Blocking = false;
                client.Client.Send(new byte[1], 0, SocketFlags.None); // write 0 byte on the socket itself
            }
            catch (SocketException x)
            {
                // WouldBlock means the socket is busy but alive, so it counts as still connected.
                if (x.SocketErrorCode != SocketError.WouldBlock)
                    return false;
            }
            finally
            {
                client.Client.Blocking = originalBlock;
            }

            // Connected is read again so it reflects the outcome of the probe write.
            return client.Connected;
        }

		/// <summary>Connects to a host (Host, Port)</summary>
		public override bool Connect(IPEndPoint target)
		{
			// Connecting to the current live target returns early; a different target first closes
			// the old link, which raises Disconnected.
			lock (sockSyncRoot)
			{
                // Check current connection state
                if (RefreshConnectionState())
                {
                    // Same target?
                    // If connected to a different target. Close socket to establish new conn
                    if (!target.Equals(this.target))
                        Disconnect();
                    else
                        return true;
                }

                // The target is recorded before the attempt, so after a failed connect Send
                // returns false instead of throwing.
                base.Connect(target);

				// Reset socket if necessary
				try
				{
                    if (clientStream != null)
                        clientStream.Dispose();

                    if (client != null)
                        client.Close();

                    client = new TcpClient();
                    client.Connect(target);
                    // Writes collect in the 32768-byte buffer until Flush, so every send must
                    // flush.
                    clientStream = new BufferedStream(client.GetStream(), 32768);
					logger.Info("Connected successfully");
					return true;
				}
				catch (Exception x)
				{
					logger.Error("Connection failed: " + x.Message);
				}

				// On failure the client and stream are cleared and Disconnected is raised.
				Disconnect();
				return false;
			}
		}

		/// <summary>Closes the connection to the host</summary>
		public override void Disconnect()
		{
			lock(sockSyncRoot)
			{
                if (clientStream != null)
                {
                    clientStream.Dispose();
                    clientStream = null;
                }

                if (client != null)
                {
				    client.Close();
				    client = null;
                }

                base.Disconnect();
				// Raised on every call, even when nothing was open.
				this.OnDisconnected();
			}
		}
		
		public override bool Send(byte[] message)
		{
			lock(sockSyncRoot)
			{
				// This check may reconnect to the stored target before sending.
				if (!this.IsConnected)
				{
                    if (target == null)
				        throw new InvalidOperationException("Connection needs to be established first");
                    return false;   // return false if the connection could not be re-established
				}
				
				logger.Info("Sending message to: '" + target + "'. Length: " + message.Length);
				#pragma warning disable 618
				if (logger.IsTraceEnabled)
					logger.Trace("Sending message: \"" + Encoding.ASCII.GetString(message) + "\"");
				#pragma warning restore 618

				try
				{
                    clientStream.Write(message, 0, message.Length);
                    clientStream.Flush();
                    return true;
				}
				catch (Exception x)
				{
					logger.Warn("Sending message failed: " + x.Message);
					return false;
				}
			}
		}

        #endregion

        #region UNUSED

        /// <summary>
        /// ConnectAndSend throws NotSupportedException on this class because these steps are not
        /// implemented.
        /// </summary>
        protected override bool _InitConnection(IPEndPoint target)
        {
            throw new NotSupportedException("Use Connect instead");
        }

        protected override bool _SendMessage(byte[] message)
        {
            throw new NotSupportedException("Use Send instead");
        }

        protected override bool _FinishConnection()
        {
            throw new NotSupportedException("Use Disconnect instead");
        }
    }
    #endregion
}
