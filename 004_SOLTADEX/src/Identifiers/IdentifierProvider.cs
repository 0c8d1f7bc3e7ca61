/*
 * Helper functions with no shared state. The first group looks up the machine's own host name
 * through DNS and returns the addresses as strings, either all of them or only one address family.
 * WaitForIPv4Address takes the first IPv4 result of that lookup. ReadExactly allocates a buffer
 * and has ReadStreamToEnd fill it from a stream. GetMinimumMtu finds the smallest IPv4 MTU across
 * the non-tunnel interfaces. IsIpAddress checks a string against a dotted IPv4 pattern.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using System.IO;
using System.Text.RegularExpressions;

namespace Identifiers
{
    internal static class IdentifierProvider
    {
        /// <summary>
        /// get IP addresses.
        /// </summary>
        /// <returns></returns>
        public static List<string> GetLocalIPAddresses()
        {
            // Resolves this host's own name, so the list may hold both IPv4 and IPv6 entries, in
            // whatever order DNS returns them.
            IPAddress[] ipList = Dns.GetHostAddresses(Dns.GetHostName());
            List<string> list = new List<string>();
            foreach (IPAddress ip in ipList)
            {
                list.Add(ip.ToString());
            }

            return list;
        }

        /// <summary>
        /// 得到指定".Net IP Address family"的IP地址。
        /// </summary>
        /// <param name="family"></param>
        /// <returns></returns>
        public static List<string> GetLocalAddresses(AddressFamily family)
        {
            IPAddress[] ipList = Dns.GetHostAddresses(Dns.GetHostName());
            List<string> list = new List<string>();
            foreach (IPAddress ip in ipList)
            {
                // Keeps only exact family matches; for example, InterNetwork keeps IPv4 entries
                // and drops InterNetworkV6 ones.
                if (ip.AddressFamily == family)
                {
                    list.Add(ip.ToString());
                }
            }

            return list;
        }

        public static string WaitForIPv4Address()
        {
            List<string> ipList = GetLocalAddresses(AddressFamily.InterNetwork);
            // An empty result gives null rather than an index exception, so callers must check for
            // null.
            if (ipList.Count == 0)
            {
                return null;
            }

            return ipList[0];
        }

        public static byte[] ReadExactly(Stream stream,int length)
        {           
            // A length of zero returns an empty array without reading from the stream.
            byte[] r = new byte[length];
            ReadStreamToEnd(stream, r, 0, length);

            return r;
        }

        public static void ReadStreamToEnd(Stream stream,byte[] bufferBytes,int offset,int length)
        {
            int p = 0;
            int temp;
            int destOffset = offset;
            int destLength;
            // Stream.Read may return fewer bytes than requested, so the loop keeps reading. For
            // example, with length 10, a first read of 4 leads to a second request for 6 bytes at
            // offset+4.
            while (p < length)
            {
                destLength = length - p;
                temp = stream.Read(bufferBytes, destOffset, destLength);
                // A read of 0 means the stream ended early; the exception leaves any bytes already
                // read in the buffer.
                if (temp == 0)
                {
                    throw new IOException("Can not read stream to end");
                }

                destOffset += temp;
                p += temp;
            }
        }

        /// <summary>
        /// get min mtu of all local interfaces.
        /// </summary>
        public static ushort GetMinimumMtu()
        {
            try
            {
                // Any interface reporting a smaller value replaces this start value; if none
                // reports one, 65535 is returned.
                int mtu = 65535;//65535 is allow maximum value.

                NetworkInterface[] networkInterfaceList = NetworkInterface.GetAllNetworkInterfaces();
                foreach (NetworkInterface n in networkInterfaceList)
                {
                    if (n.NetworkInterfaceType == NetworkInterfaceType.Tunnel)
                    {
                        continue;
                    }

                    // A failure on one interface is ignored so the remaining interfaces still
                    // count toward the minimum.
                    try
                    {
                        IPv4InterfaceProperties p = n.GetIPProperties().GetIPv4Properties();
                        if (p != null)
                        {
                            mtu = Math.Min(mtu, p.Mtu);
                        }
                    }
                    catch
                    {
                    }
                }

                return (ushort)mtu;
            }
            catch (Exception)
            {
                // If listing the interfaces fails, the method falls back to a fixed 576.
                return 576;
            }
        }

        /// <summary>
        /// 是否是一个IP地址
        /// </summary>
        /// <param name="ipAddress"></param>
        /// <returns></returns>
        public static bool IsIpAddress(string ipAddress)
        {
            // True only for a whole string of four dotted values from 0 to 255, so IPv6 literals
            // return false and go through DNS in Connect.
            return Regex.IsMatch(ipAddress, "^(25[0-5]|2[0-4][0-9]|1?[0-9]?[0-9])([.](25[0-5]|2[0-4][0-9]|1?[0-9]?[0-9])){3}\\z");
        }
    }
}
