/*
 * Collects bytes received on one connection in a growable buffer and cuts them into whole
 * messages, working in one of two modes chosen on first data. The buffered text is checked for a
 * decoded resource string; if it is found, a reply built from that text is written back to the
 * stream, and later bytes are read as frames whose payloads are joined until a final frame.
 * Otherwise bytes are read as raw messages whose header BeaconMessageType parses. Callers write
 * into GetBuffer at GetDataLength, call CommitBytes, then call ReceiveFrame until it returns null.
 * IsMessageComplete and EnsureCapacity grow the buffer, and EncodeOutgoing wraps outgoing data in
 * frames only in framed mode.
 */
using System;
using System.Collections.Generic;
using System.Net;
using ESBasic;
using SOLTADEX.Communication.Basic;
using Sessions;
using Net.Framing;
using Messages;
using Diagnostics.Reporting;
using Resources;

namespace Framing
{
    internal sealed class WebSocketFrameReader : ReceiverBase
    {
        /// <summary>
        /// The buffer always starts at 10240 bytes whatever maxBufferLen is, and the mode stays
        /// null until ReceiveFrame decides it.
        /// </summary>
        public WebSocketFrameReader(System.IO.Stream stream, int maxBufferLen, int headerLen, IPEndPoint remoteEP, CbGeneric<ClientSession, Message> cb2SvrOperator, int clientSeq)
            : base(stream, remoteEP, cb2SvrOperator, clientSeq)
        {
            this.initialCapacity = 10240;
            this.maxBufferLength = 0;
            this.headerLength = 0;
            this.dataLength = 0; // 缓冲长度
            this.compressed = null; //如何知道HTTP协议包是编码过的还是未编码过的，还将使用该标志。
            this.finished = false;

            // Holds each frame's payload until the frame that ends the message arrives.
            this.fragments = new List<byte[]>();

            this.headerLength = headerLen;
            this.maxBufferLength = maxBufferLen;
            this.buffer = new byte[this.initialCapacity];
        }

        /// <summary>
        /// Null means the mode is not decided yet, so the next ReceiveFrame will inspect the
        /// buffer.
        /// </summary>
        public bool? GetCompressed()
        {
            return this.compressed;
        }

        public void SetCompressed(bool? a)
        {
            this.compressed = a;
        }

        public bool IsFinished()
        {
            return this.finished;
        }

        public byte[] GetBuffer()
        {
            return buffer;
        }

        public int GetDataLength()
        {
            return this.dataLength;
        }

        /// <summary>
        /// With a 10240-byte buffer holding 4000 bytes, this returns 6240.
        /// </summary>
        public int GetFreeSpace()
        {
            return this.buffer.Length - this.dataLength;
        }

        /// <summary>
        /// Does no bounds check, so the count must not exceed GetFreeSpace.
        /// </summary>
        public void CommitBytes(int a)
        {
            this.dataLength += a;
        }

        // 获取数据包，如果当前连接没有收到一个完整的数据包，那么该函数将返回null。
        public MessageBuffer ReceiveFrame()
        {
            // Detection runs once; after the flag is set, later calls go straight to parsing.
            if (!compressed.HasValue)
            {
                string sa = EncodingRegistry.GetEncoder().GetString(buffer, 0, dataLength);
                //先考察一下是否是http协议包
                if (sa.Length == 1)
                {
                    return null;
                }

                // The text is lowercased first, so the match ignores case.
                this.compressed = new bool?(sa.ToLower().Contains(ResourceStringDecoder.DecodeResourceString(43538)));
                if (compressed.Value)
                {
                    ReportBuilder builder = new ReportBuilder(sa);
                    // The request bytes are dropped before the reply is written, so they are never
                    // parsed as a frame.
                    this.dataLength = 0;
                    byte[] c = EncodingRegistry.GetEncoder().GetBytes(builder.Report());
                    GetStream().Write(c, 0, c.Length);
                    return null;
                }
            }

            if (compressed.Value)
            {
                PacketFrame e;
                // Each pass parses one frame from the buffer start. A null result leaves the
                // buffer and the fragments gathered so far in place, so the next call resumes the
                // message.
                do
                {
                    int f = 0;
                    e = PacketFrame.Parse(buffer, dataLength, out f);
                    if (e == null)
                    {
                        return null;
                    }

                    // The frame is not consumed; the connection is only marked finished.
                    if (e.Header.GetOpcode() == 8)
                    {
                        this.finished = true;
                        return null;
                    }

                    this.Consume(f);
                    byte[] payload = e.Payload();
                    // The long cast keeps the sum from overflowing. With a max of 65536, 60000
                    // bytes gathered and a payload of 8000, 68000 exceeds the max, so the
                    // fragments are dropped.
                    if (payload == null || (long)this.fragmentLength + payload.Length > this.maxBufferLength)
                    {
                        fragments.Clear();
                        this.fragmentLength = 0;
                        this.finished = true;
                        return null;
                    }

                    fragments.Add(payload);
                    this.fragmentLength += payload.Length;
                }
                while (!e.Header.IsFinal());

                byte[] w;
                // A single fragment is used as is and not copied.
                if (fragments.Count == 1)
                {
                    w = fragments[0];
                }
                else
                {
                    int total = 0;
                    for (int i = 0; i < fragments.Count; i++)
                    {
                        total += fragments[i].Length;
                    }

                    w = new byte[total];
                    int offset = 0;
                    for (int i = 0; i < fragments.Count; i++)
                    {
                        Buffer.BlockCopy(fragments[i], 0, w, offset, fragments[i].Length);
                        offset += fragments[i].Length;
                    }
                }
                fragments.Clear();
                this.fragmentLength = 0;

                // The header is read from the start of the joined payload, and the body starts at
                // the header length within w.
                BeaconMessageType x = BeaconMessageType.Parse(w, 0);
                // Any type other than WxSocket is replaced with WebSocket.
                if (x.GetClientType() != ClientType.WxSocket)
                {
                    x.SetClientType(ClientType.WebSocket);
                }

                this.ReleaseBuffer();

                return new MessageBuffer(x, w, x.GetHeaderLength(), this.GetRemoteEndPoint());
            }

            //说明是TCPSocket连接
            if (dataLength < headerLength)
            {
                return null;
            }

            BeaconMessageType g = BeaconMessageType.Parse(buffer, 0);
            // Negative lengths, or a total past the max, end the connection rather than waiting
            // for data that could never fit.
            if (g.GetBodyLength() < 0 || g.GetHeaderLength() < 0 ||
                (long)g.GetHeaderLength() + g.GetBodyLength() > this.maxBufferLength)
            {
                this.finished = true;
                return null;
            }

            if (g.GetBodyLength() == 0)
            {
                this.Consume(g.GetHeaderLength());
                return new MessageBuffer(g, (DataBuffer)null, this.GetRemoteEndPoint());
            }

            // Both minimums must hold: with a parsed header of 16 and a body of 100, at least 116
            // bytes are needed.
            if (dataLength < headerLength + g.GetBodyLength() || dataLength < g.GetHeaderLength() + g.GetBodyLength())
            {
                return null;
            }

            // The body is copied out before Consume shifts the buffer over it.
            byte[] b = new byte[g.GetBodyLength()];
            Buffer.BlockCopy(buffer, g.GetHeaderLength(), b, 0, g.GetBodyLength());
            this.Consume(g.GetHeaderLength() + g.GetBodyLength());

            this.ReleaseBuffer();

            return new MessageBuffer(g, b, 0, this.GetRemoteEndPoint());
        }

        //删除包的套接字流头部代表的长度。
        private void Consume(int a)
        {
            // Moves the remaining bytes to the front; the copy is skipped when everything is
            // consumed. The argument must not exceed dataLength.
            if (this.dataLength != a)
            {
                Buffer.BlockCopy(buffer, a, buffer, 0, this.dataLength - a);
            }
            this.dataLength = this.dataLength - a;
        }

        public override void EncodeOutgoing(ref byte[] a)
        {
            // Replaces the array with a framed copy; in raw mode the array is left unchanged.
            if (compressed.HasValue && compressed.Value)
            {
                PacketFrame wad = new PacketFrame(a, true);
                a = wad.ToBytes();
            }
        }

        public override List<byte[]> EncodeOutgoing(byte[] a)
        {
            if (compressed.HasValue && compressed.Value)
            {
                List<byte[]> r = new List<byte[]>();
                // Payloads up to 20480 bytes go out as one frame, and larger ones are split.
                int jaa = 20480;
                if (a.Length <= jaa)
                {
                    var ahh = new PacketFrame(a, true);
                    byte[] y = ahh.ToBytes();
                    r.Add(y);

                    return r;
                }
                else
                {
                    int dar = 0;
                    int lad = a.Length;
                    while (lad > 0)
                    {
                        // The first chunk passes 2 and later chunks pass 0. 50000 bytes become
                        // chunks of 20480, 20480 and 9040, and only the last is flagged final.
                        sbyte zy = dar == 0 ? (sbyte)2 : (sbyte)0;
                        var d13 = lad >= jaa ? jaa : lad;

                        byte[] l = new byte[d13];
                        Buffer.BlockCopy(a, dar, l, 0, d13);
                        dar += d13;
                        lad = a.Length - dar;
                        bool rt6 = lad <= 0;

                        PacketFrame waa = new PacketFrame(l, zy, rt6);
                        byte[] u = waa.ToBytes();
                        r.Add(u);
                    }

                    return r;
                }
            }

            // In raw mode or an undecided mode, the data is sent as one unframed array.
            return new List<byte[]>
            {
                a
            };
        }

        /// <summary>
        /// 判断包是满的。
        /// </summary>
        /// <returns>如果包的长度等于数组长度则表示满。</returns>
        public bool IsMessageComplete()
        {
            // Returns true only when the buffer is full and cannot grow; otherwise a full buffer
            // is enlarged and false is returned.
            if (this.dataLength < this.buffer.Length)
            {
                return false;
            }

            if (this.buffer.Length >= this.maxBufferLength && this.buffer.Length == this.dataLength)
            {
                return true;
            }

            bool a = EnsureCapacity();
            return !a;
        }

        private bool IsAtMaxSize()
        {
            return this.buffer.Length >= this.maxBufferLength;
        }

        public bool EnsureCapacity()
        {
            if (this.IsAtMaxSize())
            {
                return false;
            }

            // Doubling is capped at the max: with a max of 50000, 40960 grows to 50000 rather than
            // 81920.
            int a = this.buffer.Length * 2;
            if (a > this.maxBufferLength)
            {
                a = this.maxBufferLength;
            }

            byte[] b = new byte[a];
            Buffer.BlockCopy(this.buffer, 0, b, 0, this.buffer.Length);
            this.buffer = b;

            return true;
        }

        private void ReleaseBuffer()
        {
        }

        /// <summary>
        /// Clears only the buffered bytes; fragments and the mode are kept.
        /// </summary>
        public void Reset()
        {
            this.dataLength = 0;
        }

        private int initialCapacity;
        private int maxBufferLength;
        private int headerLength;
        /// <summary>
        /// Count of valid bytes at the start of buffer.
        /// </summary>
        private int dataLength;
        private byte[] buffer;
        private bool? compressed;

        private bool finished;
        private List<byte[]> fragments;
        /// <summary>
        /// Sum of the fragment lengths, checked against maxBufferLength.
        /// </summary>
        private int fragmentLength;
    }
}
