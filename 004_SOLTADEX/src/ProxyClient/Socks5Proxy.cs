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

            //握手：版本5，无需认证；设了用户名时再提供用户名/密码认证
            byte[] greeting = string.IsNullOrEmpty(userName) ? new byte[] { 5, 1, 0 } : new byte[] { 5, 2, 0, 2 };
            stream.Write(greeting, 0, greeting.Length);
            byte[] greetingReply = new byte[2];
            int greetingCount = stream.Read(greetingReply, 0, greetingReply.Length);
            if (greetingCount < 2)
            {
                throw new Exception(ResourceCipher.ReadEmbeddedString(48676));
            }
            if (greetingReply[1] == 2 && !string.IsNullOrEmpty(userName))
            {
                byte[] userBytes = System.Text.Encoding.UTF8.GetBytes(userName);
                byte[] passBytes = System.Text.Encoding.UTF8.GetBytes(password ?? string.Empty);
                byte[] auth = new byte[3 + userBytes.Length + passBytes.Length];
                auth[0] = 1;
                auth[1] = (byte)userBytes.Length;
                Array.Copy(userBytes, 0, auth, 2, userBytes.Length);
                auth[2 + userBytes.Length] = (byte)passBytes.Length;
                Array.Copy(passBytes, 0, auth, 3 + userBytes.Length, passBytes.Length);
                stream.Write(auth, 0, auth.Length);
                byte[] authReply = new byte[2];
                if (stream.Read(authReply, 0, authReply.Length) < 2 || authReply[1] != 0)
                {
                    throw new Exception(ResourceCipher.ReadEmbeddedString(48676));
                }
            }
            else if (greetingReply[1] != 0)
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
