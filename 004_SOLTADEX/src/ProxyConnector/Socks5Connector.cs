using System;
using System.Net;
using System.Net.Sockets;
using System.Runtime.CompilerServices;
using Networking;
using Resources;

namespace ProxyConnector
{
    /// <summary>
    /// Socks5代理。
    /// </summary>
    internal class Socks5Connector
    {
        public string Host
        {
            [MethodImplAttribute(MethodImplOptions.NoInlining)]
            get { return host; }
            [MethodImplAttribute(MethodImplOptions.NoInlining)]
            set { host = value; }
        }
        private string host = null;

        public int Port
        {
            [MethodImplAttribute(MethodImplOptions.NoInlining)]
            get { return port; }
            [MethodImplAttribute(MethodImplOptions.NoInlining)]
            set { port = value; }
        }
        private int port = 0;

        public string Username
        {
            [MethodImplAttribute(MethodImplOptions.NoInlining)]
            get { return username; }
            [MethodImplAttribute(MethodImplOptions.NoInlining)]
            set { username = value; }
        }
        private string username = null;

        public string Password
        {
            [MethodImplAttribute(MethodImplOptions.NoInlining)]
            get { return password; }
            [MethodImplAttribute(MethodImplOptions.NoInlining)]
            set { password = value; }
        }
        private string password = null;
        #region 通信

        [MethodImplAttribute(MethodImplOptions.NoInlining)]
        internal NetworkStream ConnectThroughProxy(string destIP, int destPort, int receiveBufferSize, int timeout, out TcpDialer dialer)
        {            
            dialer = new TcpDialer(host, port);
            dialer.ReceiveBufferSize = receiveBufferSize;
            dialer.Timeout = timeout;
            NetworkStream networkStream = dialer.Connect();
            byte[] array = new byte[string.IsNullOrEmpty(username) ? 3 : 4];
            array[0] = 5;
            array[1] = (byte)(array.Length - 2);
            if (array.Length == 4)
            {
                array[3] = 2;
            }
            byte[] sendData = array;
            networkStream.Write(sendData, 0, sendData.Length);
            byte[] respData = new byte[2];
            int num = networkStream.Read(respData, 0, respData.Length);
            if (num < 2)
            {
                throw new Exception(ResourceStringDecoder.DecodeResourceString(48546));
            }
            if (respData[1] == 2 && !string.IsNullOrEmpty(username))
            {
                byte[] userBytes = System.Text.Encoding.UTF8.GetBytes(username);
                byte[] passBytes = System.Text.Encoding.UTF8.GetBytes(password ?? string.Empty);
                byte[] authData = new byte[3 + userBytes.Length + passBytes.Length];
                authData[0] = 1;
                authData[1] = (byte)userBytes.Length;
                Array.Copy(userBytes, 0, authData, 2, userBytes.Length);
                authData[2 + userBytes.Length] = (byte)passBytes.Length;
                Array.Copy(passBytes, 0, authData, 3 + userBytes.Length, passBytes.Length);
                networkStream.Write(authData, 0, authData.Length);
                byte[] authResp = new byte[2];
                int authNum = networkStream.Read(authResp, 0, authResp.Length);
                if (authNum < 2 || authResp[1] != 0)
                {
                    throw new Exception(ResourceStringDecoder.DecodeResourceString(48546));
                }
            }
            else if (respData[1] != 0)
            {
                throw new Exception(ResourceStringDecoder.DecodeResourceString(48546));
            }
            byte[] array2 = new byte[10];
            array2[0] = 5;
            array2[1] = 1;
            array2[2] = 0;
            array2[3] = 1;
            sendData = array2;
            Array.Copy(IPAddress.Parse(destIP).GetAddressBytes(), 0, sendData, 4, 4);
            Array.Copy(BitConverter.GetBytes(IPAddress.HostToNetworkOrder(destPort)), 2, sendData, 8, 2);
            networkStream.Write(sendData, 0, sendData.Length);
            respData = new byte[512];
            int num2 = networkStream.Read(respData, 0, respData.Length);
            if (num2 == 0)
            {
                throw new Exception(ResourceStringDecoder.DecodeResourceString(48648));
            }
            if (respData[1] != 0)
            {
                throw new Exception(ResourceStringDecoder.DecodeResourceString(48648));
            }
            return networkStream;
        }
        #endregion	

        [MethodImplAttribute(MethodImplOptions.NoInlining)]
        internal static bool IsSupported()
        {
            return true;
        }

        [MethodImplAttribute(MethodImplOptions.NoInlining)]
        internal static bool IsUnsupported()
        {
            return false;
        }
    }
}
