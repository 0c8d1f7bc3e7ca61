/*
 * Holds the result of parsing one datagram: the sender's endpoint, the parsed message if there is
 * one, and a status code. IsEmpty reports whether that code is None.
 */
using System.Net;

using W2QdXh53V5nU6c4Ri0N;



namespace PacketModels
{
    partial class ParseOutcome
    {
        private IPEndPoint remoteEndPoint;
        private SOLTADEX.Communication.Basic.Message payload;
        private InvalidMessage packetType;

        public IPEndPoint RemoteEndPoint
        {
            get { return remoteEndPoint; }
            set { remoteEndPoint = value; }
        }

        public SOLTADEX.Communication.Basic.Message Payload
        {
            get { return payload; }
            set { payload = value; }
        }

        public InvalidMessage PacketType
        {
            get { return packetType; }
            set { packetType = value; }
        }

        /// <summary>
        /// Only the status code decides this, so setting Payload does not change it.
        /// </summary>
        public bool IsEmpty
        {
            get { return packetType == InvalidMessage.None; }
        }
    }
}
