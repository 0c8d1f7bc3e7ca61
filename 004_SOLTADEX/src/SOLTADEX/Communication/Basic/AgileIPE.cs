/*
 * Holds an IP address as text and a port so that the pair can be serialized, and builds a
 * System.Net.IPEndPoint from them only when it is asked for. Setting either value drops the cached
 * endpoint, so the next read of IPEndPoint parses the current text again. Equality, hashing and
 * the == and != operators all compare the stored address string and the port, not the parsed
 * address.
 */
using System;
using System.Net;

namespace SOLTADEX.Communication.Basic
{
    /// <summary>
    ///     灵活的IPEndPoint,这个主要不是为了可以实现被序列化。单纯使用IPEndPoint在序列化时，要求传入构造函数的参数必须要有值
    /// </summary>
    [Serializable]
    public sealed class AgileIPE : IEquatable<AgileIPE>
    {
        private string ipAddress;
        private int port;
        private IPEndPoint iPEndPoint;

        /// <summary>
        /// Leaves the address null and the port 0 until the properties are set.
        /// </summary>
        public AgileIPE()
        {
        }

        public AgileIPE(string ip, int port)
        {
            this.IPAddress = ip;
            this.port = port;
        }

        public AgileIPE(IPEndPoint endPoint)
        {
            this.ipAddress = endPoint.Address.ToString();
            this.port = endPoint.Port;
            // Keeps the caller's endpoint, so the IPEndPoint getter returns this same object until
            // a property changes.
            this.iPEndPoint = endPoint;
        }

        /// <summary>
        ///     IP地址
        /// </summary>
        public string IPAddress
        {
            get { return ipAddress; }
            set
            {
                do
                {
                    ipAddress = value;
                    if (ipAddress != null) ipAddress = ipAddress.Trim();
                    iPEndPoint = null;
                } while (false);
            }
        }

        /// <summary>
        ///     端口号
        /// </summary>
        public int Port { get { return port; } set { port = value; iPEndPoint = null; } }

        /// <summary>
        ///     得到一个IPEndPoint
        /// </summary>
        public IPEndPoint IPEndPoint
        {
            get
            {
                // Built on first read and rebuilt after IPAddress or Port changes.
                // Parse throws on a null or malformed address.
                if (iPEndPoint == null) iPEndPoint = new IPEndPoint(System.Net.IPAddress.Parse(ipAddress), port);
                return iPEndPoint;
            }
        }

        public override string ToString()
        {
            return string.Format(Localization.ResourceCipher.ReadEmbeddedString(24056), ipAddress, port);
        }

        #region IEquatable<AgileIPE> 成员

        /// <summary>
        ///     判断相等
        /// </summary>
        /// <param name="other">比较项</param>
        /// <returns>结果</returns>
        public bool Equals(AgileIPE other)
        {
            if (other is null)
                return false;

            // String == compares ordinally, so "::1" and "0:0:0:0:0:0:0:1" count as different even
            // though they parse to the same address.
            if (this.ipAddress == other.ipAddress)
                return this.port == other.port;
            else
                return false;
        }

        /// <summary>
        ///     判断相等
        /// </summary>
        /// <param name="obj">比较项</param>
        /// <returns>结果</returns>
        public override bool Equals(object obj)
        {
            AgileIPE other = obj as AgileIPE;
            if (other == null)
                return false;

            return Equals(other);
        }

        /// <summary>
        ///     获取哈希码
        /// </summary>
        /// <returns>结果</returns>
        public override int GetHashCode()
        {
            // Equal instances have the same string and port, so their hashes match. A null address
            // counts as 0, so a fresh instance hashes to 0 ^ 0 = 0.
            return (ipAddress == null ? 0 : ipAddress.GetHashCode()) ^ port;
        }

        #endregion

        /// <summary>
        ///     重构相等符号
        /// </summary>
        /// <param name="a">比较项</param>
        /// <param name="b">比较项</param>
        /// <returns>结果</returns>
        public static bool operator ==(AgileIPE a, AgileIPE b)
        {
            // Both-null is handled here, and one-null is handled next, so a.Equals is never called
            // on a null reference.
            if (a is null && b is null)
                return true;

            if (a is null || b is null)
                return false;

            return a.Equals(b);
        }

        /// <summary>
        ///     重构不等符号
        /// </summary>
        /// <param name="a">比较项</param>
        /// <param name="b">比较项</param>
        /// <returns>结果</returns>
        public static bool operator !=(AgileIPE a, AgileIPE b)
        {
            return !(a == b);
        }
    }
}
