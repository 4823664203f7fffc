// Stand-in for VFXConnections' TcpClient (VFXConnections): a client socket to the trading server.
// It connects in the background, sends text as UTF-8, and hands each chunk it receives to
// OnReceived as it comes; it can connect again after Disconnect.
using System;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading.Tasks;

namespace VFXConnections
{
    /// <summary>
    /// A TCP client. Subclasses learn what happens through OnConnected, OnReceived (on a
    /// background thread, one chunk at a time), OnDisconnected and OnError.
    /// </summary>
    public class TcpClient
    {
        readonly object gate = new object();
        Socket socket;
        bool connecting;

        public TcpClient(string address, int port)
        {
            Endpoint = IPAddress.TryParse(address, out var ip)
                ? (EndPoint)new IPEndPoint(ip, port)
                : new DnsEndPoint(address, port);
        }

        /// <summary>
        /// Where ConnectAsync connects to.
        /// </summary>
        public EndPoint Endpoint { get; set; }

        /// <summary>
        /// Whether the socket is connected now.
        /// </summary>
        public bool IsConnected
        {
            get
            {
                lock (gate)
                {
                    return socket != null && !connecting;
                }
            }
        }

        /// <summary>
        /// Starts connecting to Endpoint and returns at once (false when already connected or
        /// connecting). Then OnConnected is called and receiving starts, or OnError is called with
        /// the reason the connection failed.
        /// </summary>
        public bool ConnectAsync()
        {
            Socket connection;
            lock (gate)
            {
                if (socket != null)
                {
                    return false;
                }
                connection = new Socket(SocketType.Stream, ProtocolType.Tcp) { NoDelay = true };
                socket = connection;
                connecting = true;
            }
            Task.Run(() => Run(connection, Endpoint));
            return true;
        }

        /// <summary>
        /// Closes the connection (false when there is none); OnDisconnected is called if it was
        /// connected.
        /// </summary>
        public bool Disconnect()
        {
            return Close(null, SocketError.Success);
        }

        /// <summary>
        /// Sends text as UTF-8 and returns the number of bytes sent, 0 when not connected or when
        /// sending failed (then OnError is called and the connection is closed).
        /// </summary>
        public long Send(string text)
        {
            Socket connection;
            lock (gate)
            {
                if (socket == null || connecting)
                {
                    return 0;
                }
                connection = socket;
            }
            var bytes = Encoding.UTF8.GetBytes(text);
            try
            {
                lock (connection)
                {
                    return connection.Send(bytes);
                }
            }
            catch (SocketException e)
            {
                Close(connection, e.SocketErrorCode);
                return 0;
            }
            catch (ObjectDisposedException)
            {
                return 0;
            }
        }

        protected virtual void OnConnected()
        {
        }

        protected virtual void OnDisconnected()
        {
        }

        /// <summary>
        /// Called with each chunk of bytes received: buffer[offset .. offset + size).
        /// </summary>
        protected virtual void OnReceived(byte[] buffer, long offset, long size)
        {
        }

        protected virtual void OnError(SocketError error)
        {
        }

        async Task Run(Socket connection, EndPoint endpoint)
        {
            try
            {
                await connection.ConnectAsync(endpoint);
            }
            catch (SocketException e)
            {
                Close(connection, e.SocketErrorCode);
                return;
            }
            catch (ObjectDisposedException)
            {
                return;
            }
            lock (gate)
            {
                if (socket != connection)
                {
                    return;
                }
                connecting = false;
            }
            OnConnected();
            var buffer = new byte[8192];
            while (true)
            {
                int size;
                try
                {
                    size = connection.Receive(buffer);
                }
                catch (SocketException e)
                {
                    Close(connection, e.SocketErrorCode);
                    return;
                }
                catch (ObjectDisposedException)
                {
                    return;
                }
                if (size == 0)
                {
                    Close(connection, SocketError.Success);
                    return;
                }
                OnReceived(buffer, 0, size);
            }
        }

        /// <summary>
        /// Closes connection (the current one when null) if it is still the current one; reports
        /// error (unless Success) and, if it was connected, the disconnection.
        /// </summary>
        bool Close(Socket connection, SocketError error)
        {
            bool wasConnected;
            lock (gate)
            {
                if (socket == null || (connection != null && socket != connection))
                {
                    return false;
                }
                connection = socket;
                wasConnected = !connecting;
                socket = null;
                connecting = false;
            }
            try
            {
                connection.Shutdown(SocketShutdown.Both);
            }
            catch (SocketException)
            {
            }
            catch (ObjectDisposedException)
            {
            }
            connection.Dispose();
            if (error != SocketError.Success)
            {
                OnError(error);
            }
            if (wasConnected)
            {
                OnDisconnected();
            }
            return true;
        }
    }
}
