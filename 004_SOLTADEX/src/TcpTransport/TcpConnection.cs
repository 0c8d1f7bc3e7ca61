namespace TcpTransport
{
    using System;
    using System.Net;
    using System.Net.Sockets;
    using System.Collections.Generic;
    using System.Text;
    using ConnectTimeout;
    using HostNetworking;

    /// <summary>
    /// Helper that will give a connected TcpClient stream at the end of the OpenStream method.
    /// As the specified host name can be IPv4 or an IPv6 address & we don't know which AddressFamily
    /// to use in the TcpClient constructor. Therefore we first resolve the host and selecting the first
    /// element in the list. If this value is IPv6 we create an instance of type AddressFamily.InterNetworkV6,
    /// if IPv4 we create an instance of type AddressFamily.InterNetwork.
    /// 
    /// We also give the local address if wants the TcpClient to be bind to that network interface, if the port
    /// is also sent it will use that port too.
    /// </summary>
    internal sealed partial class TcpConnection : IDisposable
    {
        private TcpClient tcpClient;
        private string host;
        private int port;
        private int localPort;
        private string localAddress;
        private int sendBufferSize;
        private int receiveBufferSize;

        /// <summary>
        /// If host is an IPV6, create the TcpClient with the AddressFamily.InterNetworkV6 as local
        /// AddressFamily.InterNetwork otherwise.
        /// </summary>
        /// <param name="host"></param>
        /// <param name="port"></param>
        public TcpConnection(string host, int port) : this(host, port, 0, null){}

        /// <summary>
        /// If host is an IPV6, create the TcpClient with the AddressFamily.InterNetworkV6 as local
        /// AddressFamily.InterNetwork otherwise.  The TcpClient instance will also be bound to the
        /// local port specified.
        /// </summary>
        /// <param name="host"></param>
        /// <param name="port"></param>
        /// <param name="localPort"></param>
        public TcpConnection(string host, int port, int localPort) : this(host, port, localPort, null) {}

        /// <summary>
        /// Remote host hame or address.
        /// </summary>
        public string Host
        {
            get { return this.host; }
            set { this.host = value; }
        }

        /// <summary>
        /// Remote port to connect the TcpClient to.
        /// </summary>
        public int Port
        {
            get { return this.port; }
            set { this.port = value; }
        }

        /// <summary>
        /// Gets a value that specifies the size of the send buffer of the Socket.
        /// </summary>
        public int SendBufferSize
        {
            get { return this.sendBufferSize; }
            set { this.sendBufferSize = value; }
        }

        /// <summary>
        /// Gets a value that specifies the size of the receive buffer of the Socket.
        /// </summary>
        public int ReceiveBufferSize
        {
            get { return this.receiveBufferSize; }
            set { this.receiveBufferSize = value; }
        }

        /// <summary>
        /// Local IP address as to bind the TcpClient instance.
        /// </summary>
        public string LocalAddress
        {
            get { return this.localAddress; }
            set { this.localAddress = value; }
        }

        /// <summary>
        /// Local port to bind the TcpClient instance.
        /// </summary>
        public int LocalPort
        {
            get { return this.localPort; }
            set { this.localPort = value; }
        }

      

        /// <summary>
        /// Packs three integers into a 12-byte buffer.
        /// </summary>
        /// <param name="first"></param>
        /// <param name="second"></param>
        /// <param name="third"></param>
        /// <returns></returns>
        internal static byte[] PackIntsToBytes(int first, int second, int third) 
		{
			byte[] buffer;

			buffer = new byte[12];

			BitConverter.GetBytes( first ).CopyTo(buffer, 0);
			BitConverter.GetBytes(second).CopyTo( buffer, 4 );
			BitConverter.GetBytes( third ).CopyTo( buffer, 8 );

			return buffer;
        } 

        /// <summary>
        /// Connect to remote host.
        /// </summary>
        /// <returns>The network stream of the connected TcpClient instance.</returns>
        public NetworkStream OpenStream()
        {
            try
            {
                IPAddress   ipAddress;
                // Names that fail this pattern are resolved through DNS first; a value that
                // matches it is parsed directly below.
                if (!NetworkUtil.MatchesPattern(this.Host))
                {
                    IPHostEntry hostEntry;

                    // Let's normalize to an ip address object to determine the
                    // address family we need (in the case of host names)
                    hostEntry = Dns.GetHostEntry(this.Host);

                    // Host Name Resolution: Check if the resolution has an answer.
                    if (hostEntry.AddressList.Length > 0)
                    {
                        // Sets Host property to the IP resolved as string.
                        this.Host = hostEntry.AddressList[0].ToString();
                    }
                }

                // The parsed family picks the TcpClient constructor, so an IPv6 target gets an
                // IPv6 socket and an IPv4 target an IPv4 socket.
                ipAddress = IPAddress.Parse(this.Host);

                if (ipAddress.AddressFamily == AddressFamily.InterNetworkV6)
                {
                    if (!Socket.OSSupportsIPv6)
                        throw new NotSupportedException("OS or adapter do not suport IPv6");
                }
                else if (ipAddress.AddressFamily == AddressFamily.InterNetwork)
                {
                    if (!Socket.OSSupportsIPv4)
                        throw new NotSupportedException("OS or adapter do not suport IPv4");
                }

                // Create the local endpoint used to bind the TcpClient to a local port and address.
                if (this.LocalPort <= 0 && this.LocalAddress == null)
                {
                    this.tcpClient = new TcpClient(ipAddress.AddressFamily);
                }
                else
                {
                    if (this.LocalAddress == null)
                    {
                        // Only a local address of the target's family is picked, so the bound
                        // socket can reach the remote host; an empty list makes the index throw
                        // ArgumentOutOfRangeException.
                        List<string> localAddresses = NetworkUtil.GetLocalAddresses(ipAddress.AddressFamily);
                        this.LocalAddress = localAddresses[0];
                    }

                    // A LocalPort of 0 here binds to the chosen address with an ephemeral port.
                    this.tcpClient = new TcpClient(new IPEndPoint(IPAddress.Parse(this.LocalAddress), this.LocalPort));
                }

                // Options are set before connecting so the buffer sizes and reuse apply from the
                // first packet; a buffer size of 0 is passed to the socket as is.
                this.tcpClient.Client.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.ReuseAddress, true);
                this.tcpClient.Client.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.SendBuffer, this.SendBufferSize);
                this.tcpClient.Client.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.ReceiveBuffer, this.ReceiveBufferSize);
                // NoDelay turns off Nagle batching so small writes go out at once.
                this.tcpClient.Client.SetSocketOption(SocketOptionLevel.Tcp, SocketOptionName.NoDelay, true);

                // Connects the TcpClient instance to the Host & Port specified, with a timeout
                TimedTcpConnector connector = new TimedTcpConnector(this.tcpClient, this.Host, this.Port, 15000);
                this.tcpClient = connector.ConnectClient();

                // Because we aren't sure of the port being used we 
                // need to retrieve it after the connection is established.
                this.LocalPort = ((IPEndPoint)this.tcpClient.Client.LocalEndPoint).Port;
                this.LocalAddress = ((IPEndPoint)this.tcpClient.Client.LocalEndPoint).Address.ToString();

                NetworkStream networkStream = this.tcpClient.GetStream();

                return networkStream;
            }
            catch (Exception exception)
            {
                // The client is closed on any failure so a half-created socket is not left open;
                // the exception then goes on to the caller.
                if (this.tcpClient != null)
                    this.tcpClient.Close();
                throw exception;
            }
        }

        /// <summary>
        /// Implements the Disposable design pattern to close the current TcpClient instance.
        /// </summary>
        public void Dispose( )
        {
            if (this.tcpClient != null)
                this.tcpClient.Close( );
        }
    }
}
