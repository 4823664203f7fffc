namespace TCP
{
    using VFXConnections;

    /// <summary>
    /// This class is for extending functionalities of TcpClient.
    /// </summary>
    public class ClientTCP : TcpClient
    {
        /// <summary>
        /// The connection is started here without waiting. The object returns before the connection
        /// is established.
        /// </summary>
        public ClientTCP(string username, string password, string address, int port) : base(address, port)
        {
            // Connect to the given server in a seperate thread.
            ConnectAsync();
        }

        /// <summary>
        /// Server connection establishment function
        /// </summary>
        protected override void OnConnected()
        {
            base.OnConnected();
        }
    }
}
