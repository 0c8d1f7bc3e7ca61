using System;
using System.Net;
using System.Runtime.CompilerServices;
using SOLTADEX.Communication.Basic;
using Messages;
using Resources;
using VOm0KmZM0S6yWKAyVmZ;

namespace RelayProtocol
{
    [Serializable]
    internal class ReceiveContext : Message
    {
        public string Payload
        {
            [MethodImplAttribute(MethodImplOptions.NoInlining)]
            get { return this.payload; }
            [MethodImplAttribute(MethodImplOptions.NoInlining)]
            set { this.payload = value; }
        }
        private string payload = null;

        public MessageHeader Header
        {
            [MethodImplAttribute(MethodImplOptions.NoInlining)]
            get { return this.header; }
        }

        private DecodedMessage header = null;

        public IPEndPoint RemoteEndPoint
        {
            [MethodImplAttribute(MethodImplOptions.NoInlining)]
            get { return this.remoteEndPoint; }
        }
        private IPEndPoint remoteEndPoint = null;

        [MethodImplAttribute(MethodImplOptions.NoInlining)]
        public int PayloadLength()
        {
            return payload.Length;
        }

        [MethodImplAttribute(MethodImplOptions.NoInlining)]
        public byte[] EncodePayload()
        {
            return header.GetCodec().Encode(payload);
        }

        /// <summary>
        /// 克隆。
        /// </summary>
        /// <returns></returns>
        [MethodImplAttribute(MethodImplOptions.NoInlining)]
        public object ShallowCopy()
        {
            return this.MemberwiseClone();
        }

        /// <summary>
        /// ToString。
        /// </summary>
        /// <returns></returns>
        [MethodImplAttribute(MethodImplOptions.NoInlining)]
        public override string ToString()
        {
            return string.Format(ResourceStringDecoder.DecodeResourceString(48768), this.header.MessageType, this.header.UserID, this.header.DestUserID);
        }

        [MethodImplAttribute(MethodImplOptions.NoInlining)]
        internal static bool IsEnabled()
        {
            return true;
        }

        [MethodImplAttribute(MethodImplOptions.NoInlining)]
        internal static bool IsDisabled()
        {
            return false;
        }
    }
}
