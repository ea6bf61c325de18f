using NLog;
using System;
using System.Net;
using System.Net.Sockets;
using System.Text;

namespace EZProtocolTranslator.Sender
{
	/// <summary>
	/// Represents all senders
	/// </summary>
	public abstract class Sender : IDisposable
	{
		/*********************************************************/
		/* REGION UTILITIES and ATTRIBUTES                       */
		/*********************************************************/
		#region UTILITIES

		/// <summary>default logger</summary>
		protected static readonly ILogger logger = LogManager.GetCurrentClassLogger();

		#endregion

		/*********************************************************/
		/* REGION ATTRIBUTES                                     */
		/*********************************************************/
		#region ATTRIBUTES

		/// <summary>Used to synchronize socket access</summary>
		protected readonly object sockSyncRoot = new object();

		/// <summary>Socket for connecting to target. Might be NULL</summary>
		protected Socket sock = null;

		/// <summary>Target for streaming. Used to reconnect if the connection is lost</summary>
		protected IPEndPoint target = null;

		/// <summary>Determins whether the sender has still a connection to target</summary>
		public virtual bool IsConnected
		{
			get
			{
				// Only checks that a socket object exists, not that the peer is still reachable.
				return this.sock != null;
			}
		}

		#endregion

		/// <summary>Destructor</summary>
		~Sender()
		{
			// The flag is not used, so finalization runs the same Disconnect as an explicit
			// Dispose.
			this.Dispose(false);
		}

		/// <summary>Called when a socket was disconnected</summary>
		protected virtual void OnDisconnected()
		{
			if (Disconnected != null)
				Disconnected(this, EventArgs.Empty);
		}

		/// <summary>Called when a socket is connected</summary>
		protected virtual void OnConnected()
		{
			if (Connected != null)
				Connected(this, EventArgs.Empty);
		}

		/// <summary>Establishes connection to target</summary>
		public virtual bool Connect(IPEndPoint target)
		{
			logger.Info("Connecting to \"" + target + "\"");
			// Only records the target and always returns true; opening the socket is left to
			// derived classes.
			this.target = target;
			return true;
		}

		/// <summary>Closes the connection to target</summary>
		public virtual void Disconnect()
		{
			// Shares the lock with Send, so the socket cannot be closed while a send is in
			// progress.
			lock(sockSyncRoot)
			{
				if (sock != null)
				{
					if (sock.Connected)
						logger.Info("Disconnecting from \"" + sock.RemoteEndPoint + "\"");
					sock.Close();
					// Clearing the field makes IsConnected false and makes Send throw until a new
					// socket is set.
					sock = null;
				}
			}
		}

		/// <summary>Sends a message to the target</summary>
		public virtual bool Send(byte[] message)
		{
			lock(sockSyncRoot)
			{
				if (sock == null)
					throw new InvalidOperationException("Socket has not been initialized");
				logger.Info("Sending message to: '" + target + "'. Length: " + message.Length);
#pragma warning disable 618
				// Trace output decodes as ASCII, so bytes above 0x7F are logged as '?'.
				if (logger.IsTraceEnabled)
					logger.Trace("Sending message: \"" + Encoding.ASCII.GetString(message) + "\"");
#pragma warning restore 618

				try
				{
					// Socket.Send may accept fewer bytes than requested. For example, with a
					// 10-byte message, a first call returning 6 moves the offset to 6 and the next
					// call asks for 4.
					var offset = 0;
					while (offset < message.Length)
					{
						var sendLength = sock.Send(message, offset, message.Length - offset, SocketFlags.None);
						if (sendLength == 0)
						{
							// Peer left?
							if (this.IsConnected)
								break;
							this.OnDisconnected();
							break;
						}
						offset += sendLength;
					}
					// True only when every byte went out; an empty message skips the loop and
					// returns true.
					return offset >= message.Length;
				}
				catch (SocketException x)
				{
					// Only socket errors become false plus a Disconnected event; other exceptions
					// reach the caller.
					logger.Warn("Sending message failed: " + x.Message);
					this.OnDisconnected();
					return false;
				}
			}
		}

		/// <summary>Disposes all resources of the sender</summary>
		public void Dispose()
		{
			this.Dispose(true);
			// The finalizer is suppressed so it does not disconnect a second time.
			GC.SuppressFinalize(this);
		}

		/// <summary>Disposes all resources of the sender</summary>
		protected virtual void Dispose(bool disposing)
		{
			this.Disconnect();
		}

		/// <summary>Connects to host and sends the complete message</summary>
		public bool ConnectAndSend(IPEndPoint target, byte[] message)
		{
			var result = false;
			// _FinishConnection runs even when opening fails, in which case the send is skipped
			// and false is returned.
			if (_InitConnection(target))
				result = _SendMessage(message);
			_FinishConnection();
			return result;
		}

		/// <summary>Opens the connection to the host</summary>
		protected abstract bool _InitConnection(IPEndPoint target);

		/// <summary>Sends the complete message over the opened connection</summary>
		protected abstract bool _SendMessage(byte[] message);

		/// <summary>Closes the connection opened for sending</summary>
		protected abstract bool _FinishConnection();

		/// <summary>Occurrs when the sender is connected</summary>
		public event EventHandler Connected;

		/// <summary>Occurrs when the sender is disconnected</summary>
		public event EventHandler Disconnected;
	}
}
