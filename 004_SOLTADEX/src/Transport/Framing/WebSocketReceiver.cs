/*
 * Turns bytes read from a client stream into MessageBuffer objects, and shapes outgoing bytes, for
 * connections that are either plain header-and-body or WebSocket. The receive buffer is exposed
 * through ReceiveBuffer, BufferedLength, RemainingCapacity and CommitBytes so bytes can be
 * appended before ReadFrame is called. On its first calls ReadFrame picks the connection kind from
 * the decoded text and, for WebSocket, writes the handshake reply. Later calls parse WebSocket
 * packets and join fragments, or read a header and body; consumed bytes are shifted out by
 * Discard. SplitFrames and DecodeFrame wrap outgoing data in packets only once the kind is known
 * to be WebSocket.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Security;
using System.Runtime.CompilerServices;
using ESBasic;
using Framing;
using Localization;
using SOLTADEX.Communication.Basic;
using Sessions;

namespace Transport.Framing
{
    internal sealed class WebSocketReceiver : ClientSession
    {
        /// <summary>
        /// Minimum byte count needed before a plain-connection header is parsed.
        /// </summary>
        private int headerLength;
        /// <summary>
        /// Count of valid bytes at the front of buffer; everything past it is free space.
        /// </summary>
        private int bufferedLength;
        private byte[] buffer;
        /// <summary>
        /// Null until ReadFrame has inspected the first data, then fixed to the connection kind.
        /// </summary>
        private bool? isWebSocket;
        /// <summary>
        /// Set when a packet with opcode 8 arrives or the joined message grows too large.
        /// </summary>
        private bool endOfMessage;
        /// <summary>
        /// Payloads of a fragmented message collected until a packet marked final arrives.
        /// </summary>
        private List<byte[]> fragments;
        private long fragmentLength;

        /// <summary>
        /// Header size is stored in headerLength, and the receive buffer is allocated once at
        /// bufferSize and never grown.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public WebSocketReceiver(Stream stream, int bufferSize, int headerSize, IPEndPoint remoteEndPoint, CbGeneric<AsyncOperation, Message> callback, int option) : base(stream, remoteEndPoint, callback, option)
        {
            headerLength = 0;
            bufferedLength = 0;
            isWebSocket = default(bool?);
            endOfMessage = false;
            fragments = new List<byte[]>();
            headerLength = headerSize;
            buffer = new byte[bufferSize];
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        [SpecialName]
        public bool? IsWebSocketUpgrade()
        {
            return isWebSocket;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        [SpecialName]
        public void IsWebSocketUpgrade(bool? value)
        {
            isWebSocket = value;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        [SpecialName]
        public bool IsEndOfMessage()
        {
            return endOfMessage;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        [SpecialName]
        public byte[] ReceiveBuffer()
        {
            return buffer;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        [SpecialName]
        public int BufferedLength()
        {
            return bufferedLength;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        [SpecialName]
        public int RemainingCapacity()
        {
            return buffer.Length - bufferedLength;
        }

        /// <summary>
        /// Adds count to the buffered total with no bound check, so count must not exceed
        /// RemainingCapacity.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void CommitBytes(int count)
        {
            bufferedLength += count;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public MessageBuffer ReadFrame()
        {
            if (!isWebSocket.HasValue)
            {
                // Detection runs on the whole buffered content decoded as text.
                string text = EncodingRegistry.GetInstance().DecodeText(buffer, 0, bufferedLength);
                // A one-character text leaves isWebSocket null and returns, so the next call
                // repeats detection with more data.
                if (text.Length == 1)
                {
                    return null;
                }
                isWebSocket = new bool?(text.ToLower().Contains(ResourceCipher.ReadEmbeddedString(43518)));
                if (isWebSocket.Value)
                {
                    ReportBuilder handshake = new ReportBuilder(text);
                    // The handshake request is dropped from the buffer before the reply is written
                    // straight to the stream.
                    bufferedLength = 0;
                    byte[] response = EncodingRegistry.GetInstance().EncodeText(handshake.BuildSummary());
                    GetStream().Write(response, 0, response.Length);
                    return null;
                }
            }

            if (isWebSocket.Value)
            {
                while (true)
                {
                    int consumed = 0;
                    // A null packet means too few bytes for a whole packet; the bytes stay
                    // buffered for a later call.
                    Packet packet = Packet.Parse(buffer, bufferedLength, out consumed);
                    if (packet == null)
                    {
                        return null;
                    }
                    // The opcode 8 packet is not discarded; the call only marks the end and
                    // returns.
                    if (packet.Header.GetOpcode() == 8)
                    {
                        endOfMessage = true;
                        return null;
                    }
                    // Bytes are removed before the payload is stored, so the next loop pass parses
                    // the following packet.
                    Discard(consumed);
                    byte[] fragment = packet.GetPayload();
                    fragments.Add(fragment);
                    fragmentLength += fragment.Length;
                    // The joined message is held to the receive buffer's size, the limit of an
                    // unfragmented packet; going over drops the fragments and ends the connection.
                    if (fragmentLength > buffer.Length)
                    {
                        fragments.Clear();
                        fragmentLength = 0;
                        endOfMessage = true;
                        return null;
                    }
                    if (packet.Header.IsFinal())
                    {
                        break;
                    }
                }

                byte[] payload = null;
                // A single fragment is used as is, without copying.
                if (fragments.Count == 1)
                {
                    payload = fragments[0];
                }
                else
                {
                    // For example, fragments of 100 and 40 bytes give a 140-byte payload with the
                    // second copied at offset 100.
                    int total = 0;
                    for (int i = 0; i < fragments.Count; i++)
                    {
                        total += fragments[i].Length;
                    }
                    payload = new byte[total];
                    int offset = 0;
                    for (int i = 0; i < fragments.Count; i++)
                    {
                        Buffer.BlockCopy(fragments[i], 0, payload, offset, fragments[i].Length);
                        offset += fragments[i].Length;
                    }
                }
                fragments.Clear();
                fragmentLength = 0;

                BeaconMessageType frameHeader = BeaconMessageType.Parse(payload, 0);
                // The client type in the payload header is replaced unless it is WxSocket,
                // choosing the SSL variant when the stream is an SslStream.
                if (frameHeader.GetClientType() != ClientType.WxSocket)
                {
                    frameHeader.SetClientType(GetStream() is SslStream ? ClientType.WebSocket_SSL : ClientType.WebSocket);
                }
                return new MessageBuffer(frameHeader, payload, frameHeader.GetPacketSize(), GetRemoteEndPoint());
            }

            // Plain path: nothing is parsed until a full header is buffered.
            if (bufferedLength < headerLength)
            {
                return null;
            }
            BeaconMessageType header = BeaconMessageType.Parse(buffer, 0);
            // A header with no body is consumed by its packet size and returned without data.
            if (header.GetBodyLength() == 0)
            {
                Discard(header.GetPacketSize());
                return new MessageBuffer(header, (DataBuffer)null, GetRemoteEndPoint());
            }
            if (bufferedLength < headerLength + header.GetBodyLength())
            {
                return null;
            }
            // A negative body length returns null and leaves the bytes buffered.
            if (header.GetBodyLength() < 0)
            {
                return null;
            }
            byte[] body = new byte[header.GetBodyLength()];
            // The body is copied from just after the header's packet size, then header and body
            // are removed together.
            Buffer.BlockCopy(buffer, header.GetPacketSize(), body, 0, header.GetBodyLength());
            Discard(header.GetPacketSize() + header.GetBodyLength());
            return new MessageBuffer(header, body, 0, GetRemoteEndPoint());
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void Discard(int count)
        {
            // Moves the remaining bytes to the front; for example, 100 buffered and count 30
            // shifts 70 bytes and leaves bufferedLength at 70. When all bytes are consumed no copy
            // is needed.
            if (bufferedLength != count)
            {
                Buffer.BlockCopy(buffer, count, buffer, 0, bufferedLength - count);
            }
            bufferedLength -= count;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public bool IsBufferFull()
        {
            return buffer.Length == bufferedLength;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void ResetBuffer()
        {
            bufferedLength = 0;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public override void DecodeFrame(ref byte[] data)
        {
            // Replaces data with the bytes of a Packet built from it; data is left as is on plain
            // connections.
            if (isWebSocket.HasValue && isWebSocket.Value)
            {
                Packet packet = new Packet(data, true);
                data = packet.ToBytes();
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public override List<byte[]> SplitFrames(byte[] data)
        {
            if (isWebSocket.HasValue && isWebSocket.Value)
            {
                List<byte[]> list = new List<byte[]>();
                // Data at or under this size goes out as one packet; plain connections always get
                // the data back as one item.
                int maxFrameSize = 20480;
                int remaining = data.Length;
                if (remaining <= maxFrameSize)
                {
                    Packet packet = new Packet(data, true);
                    byte[] frame = packet.ToBytes();
                    list.Add(frame);
                    return list;
                }

                int offset = 0;
                while (remaining > 0)
                {
                    // Only the first chunk carries opcode 2; later chunks carry 0. For example,
                    // 50000 bytes become chunks of 20480, 20480 and 9040, and only the last is
                    // marked final.
                    int opcode = offset == 0 ? 2 : 0;
                    int size = remaining >= maxFrameSize ? maxFrameSize : remaining;
                    byte[] chunk = new byte[size];
                    Buffer.BlockCopy(data, offset, chunk, 0, size);
                    offset += size;
                    remaining = data.Length - offset;
                    bool isLast = remaining <= 0;
                    Packet packet = new Packet(chunk, (sbyte)opcode, isLast);
                    byte[] frame = packet.ToBytes();
                    list.Add(frame);
                }
                return list;
            }
            return new List<byte[]> { data };
        }
    }
}
