using System;
using System.Collections.Generic;
using System.Text;
using ESBasic;
using System.Net;
using System.Net.Sockets;
using Newtonsoft.Json;
using ESBasic.Helpers;
using ESBasic.Security;
using Identifiers;
using Timeouts;

namespace Networking
{
    /// <summary>
    /// Client connect Server using TCP/IP.
    /// </summary>
    internal sealed class TcpDialer : IDisposable
    {
        private TcpClient client;
        private string serverIPAddress;

        /// <summary>
        /// remote port.
        /// </summary>
        private int serverPort;
        private int localPort;
        private string localIPAddress;

        /// <summary>
        /// send buffer size.
        /// </summary>
        private int sendBufferSize;

        /// <summary>
        /// receive buffer size.
        /// </summary>
        private int receiveBufferSize;

        #region consturctor

        /// <summary>
        /// consturctor.
        /// </summary>
        /// <param name="serverIPAddress"></param>
        /// <param name="port"></param>
        public TcpDialer(string serverIPAddress, int port)
            : this(serverIPAddress, port, 0, null)
        {
        }

        /// <summary>
        /// consturctor.
        /// </summary>
        /// <param name="serverIPAddress"></param>
        /// <param name="port"></param>
        /// <param name="localPort">local port to bind.</param>
        public TcpDialer(string serverIPAddress, int port, int localPort)
            : this(serverIPAddress, port, localPort, null)
        {
        }
        #endregion


        #region Property

        /// <summary>
        /// Holds a host name or an address; Connect replaces a name with the first address it
        /// resolves to.
        /// </summary>
        public string Host
        {
            get { return this.serverIPAddress; }
            set { this.serverIPAddress = value; }
        }

        /// <summary>
        /// remote server port.
        /// </summary>
        public int Port
        {
            get { return this.serverPort; }
            set { this.serverPort = value; }
        }

        /// <summary>
        /// local port to bind.
        /// </summary>
        public int LocalPort
        {
            get { return this.localPort; }
            set { this.localPort = value; }
        }

        public string LocalAddress
        {
            get { return this.localIPAddress; }
            set { this.localIPAddress = value; }
        }

        public int SendBufferSize
        {
            get { return sendBufferSize; }
            set { this.sendBufferSize = value; }
        }

        public int ReceiveBufferSize
        {
            get { return this.receiveBufferSize; }
            set { this.receiveBufferSize = value; }
        }
       
        #endregion

        /// <summary>
        /// connect the remote server.
        /// </summary>
        /// <returns></returns>
        /// <summary>
        /// How long Connect waits, in ms (15 seconds unless set).
        /// </summary>
        public int Timeout { get; set; } = 15000;

        public NetworkStream Connect()
        {
            try
            {
                // Anything but a whole dotted IPv4 address is taken as a host name and
                // resolved by DNS. The first returned address overwrites Host, so later calls skip
                // resolution.
                if (!IdentifierProvider.IsIpAddress(this.serverIPAddress))//we consider it is a host name
                {
                    IPHostEntry ipHostInfo = Dns.GetHostEntry(this.serverIPAddress);
                    // If DNS returns no addresses the name is kept, and IPAddress.Parse below
                    // throws FormatException, which the catch rethrows.
                    if (ipHostInfo.AddressList.Length > 0)//resolve it to get IP address.
                    {
                        this.serverIPAddress = ipHostInfo.AddressList[0].ToString();
                    }
                }

                IPAddress ipAddress = IPAddress.Parse(this.serverIPAddress);
                // Reject address families the OS cannot open sockets for before any TcpClient is
                // created.
                if (ipAddress.AddressFamily == AddressFamily.InterNetworkV6 && !Socket.OSSupportsIPv6)
                {
                    throw new NotSupportedException("Do not support address family");
                }

                if (ipAddress.AddressFamily == AddressFamily.InterNetwork && !Socket.OSSupportsIPv4)
                {
                    throw new NotSupportedException("Do not support address family");
                }

                // With no local port and no local address, the OS picks the local endpoint. The
                // socket family follows the server address, so an IPv6 target gets an IPv6 socket.
                if (this.localPort <= 0 && this.localIPAddress == null)//do not use local aspects
                {
                    this.client = new TcpClient(ipAddress.AddressFamily);
                }
                else
                {
                    // When only a port is given, bind to the first local address of the server's
                    // family. addrList[0] throws if the host has no address of that family.
                    if (this.localIPAddress == null)//only local port is useful
                    {
                        List<string> addrList = IdentifierProvider.GetLocalAddresses(ipAddress.AddressFamily);
                        this.localIPAddress = addrList[0];
                    }

                    // A local port of 0 here lets the OS choose the port on the given address.
                    this.client = new TcpClient(new IPEndPoint(IPAddress.Parse(this.localIPAddress), this.localPort));
                }

                this.client.Client.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.IpTimeToLive, true);
                // Neither constructor sets the buffer sizes, so they are 0 unless SendBufferSize
                // or ReceiveBufferSize was assigned before Connect.
                this.client.Client.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.SendBuffer, this.sendBufferSize);
                this.client.Client.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.ReceiveBuffer, this.receiveBufferSize);
                this.client.Client.SetSocketOption(SocketOptionLevel.Tcp, SocketOptionName.Debug, true);

                // Connects using the address string, which may have been resolved above, and waits
                // at most Timeout ms.
                TimedConnector connector = new TimedConnector(this.client, this.serverIPAddress, this.serverPort, this.Timeout);
               
                this.client = connector.Connect();

                // Read back the endpoint the OS actually bound, so LocalPort and LocalAddress
                // report real values after an automatic choice.
                IPEndPoint localEP = (IPEndPoint)this.client.Client.LocalEndPoint;

                this.localPort = localEP.Port;
                this.localIPAddress = localEP.Address.ToString();

                // The stream belongs to client, so Dispose, which closes client, also ends this
                // stream.
                NetworkStream netStream = this.client.GetStream();                

                return netStream;
            }
            catch (Exception ee)//if some exception occurs, we have to close the tcp client.
            {
                // client is still null when DNS, parsing or the family checks fail before it is
                // created.
                if (this.client != null)
                {
                    this.client.Close();
                }

                throw ee;
            }
        }

        /// <summary>
        /// consturctor.
        /// </summary>
        /// <param name="serverIPAddress"></param>
        /// <param name="port"></param>
        /// <param name="localPort">local port to bind.</param>
        /// <param name="localIPAddress">local IP address to bind. If it's null, it is chosen automatically.</param>
        public TcpDialer(string serverIPAddress, int port, int localPort, string localIPAddress)
        {
            this.serverIPAddress = serverIPAddress;
            this.serverPort = port;
            this.localPort = localPort;
            this.localIPAddress = localIPAddress;
        }


        public void Dispose()
        {
            // Does nothing when Connect never created a client.
            if (client != null)
            {
                client.Close();
            }
        }
        /// <summary>
        /// Layout is three 4-byte ints: length at offset 0, version at 4, check code at 8.
        /// BitConverter uses machine byte order, so on little-endian hosts a length of 256 is
        /// written as 00 01 00 00.
        /// </summary>
        internal static byte[] PackHeader(int packetLength, int version, int checkCode)
        {
            byte[] bufferBytes = new byte[12]; //an int is 4 bytes.

            BitConverter.GetBytes(packetLength).CopyTo(bufferBytes, 0);
            BitConverter.GetBytes(version).CopyTo(bufferBytes, 4);
            BitConverter.GetBytes(checkCode).CopyTo(bufferBytes, 8);


            return bufferBytes;
        }
    }
}
