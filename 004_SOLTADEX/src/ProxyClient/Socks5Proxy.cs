using Localization;
using System;
using System.Net;
using System.Net.Sockets;
using TcpTransport;

namespace ProxyClient
{
    /// <summary>
    /// SOCKS5代理，通过代理服务器建立到目标地址的连接。
    /// </summary>
    internal class Socks5Proxy
    {
        private string host;
        private int port;
        private string userName;
        private string password;

        public string Host
        {
            get { return host; }
            set { host = value; }
        }

        public int Port
        {
            get { return port; }
            set { port = value; }
        }

        public string UserName
        {
            get { return userName; }
            set { userName = value; }
        }

        public string Password
        {
            get { return password; }
            set { password = value; }
        }

        internal NetworkStream OpenTunnel(string targetIP, int targetPort, int receiveBufferSize, int sendBufferSize, out TcpConnection connection)
        {
            connection = new TcpConnection(host, port);
            connection.ReceiveBufferSize(receiveBufferSize);
            connection.SendBufferSize(sendBufferSize);
            NetworkStream stream = connection.OpenStream();

            //握手：版本5，1种认证方式，无需认证
            byte[] greeting = new byte[] { 5, 1, 0 };
            stream.Write(greeting, 0, greeting.Length);
            byte[] greetingReply = new byte[2];
            int greetingCount = stream.Read(greetingReply, 0, greetingReply.Length);
            if (greetingCount < 2)
            {
                throw new Exception(ResourceCipher.ReadEmbeddedString(48676));
            }
            if (greetingReply[1] != 0)
            {
                throw new Exception(ResourceCipher.ReadEmbeddedString(48676));
            }

            //连接请求：版本5，CONNECT命令，IPv4地址
            byte[] request = new byte[10];
            request[0] = 5;
            request[1] = 1;
            request[2] = 0;
            request[3] = 1;
            Array.Copy(IPAddress.Parse(targetIP).GetAddressBytes(), 0, request, 4, 4);
            Array.Copy(BitConverter.GetBytes(IPAddress.HostToNetworkOrder(targetPort)), 2, request, 8, 2);
            stream.Write(request, 0, request.Length);

            byte[] reply = new byte[512];
            int replyCount = stream.Read(reply, 0, reply.Length);
            if (replyCount == 0)
            {
                throw new Exception(ResourceCipher.ReadEmbeddedString(48778));
            }
            if (reply[1] != 0)
            {
                throw new Exception(ResourceCipher.ReadEmbeddedString(48778));
            }
            return stream;
        }
    }
}
