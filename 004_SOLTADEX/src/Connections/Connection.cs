/*
 * Internal contract for one connection: it exposes a NetworkStream and receiver state, tracks
 * connected state, an optional auth result and last activity time, splits incoming bytes into
 * frames, and reports header, body and buffered sizes.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Sockets;
using Network.Receiving;

namespace Connections
{
    internal interface Connection
    {
        NetworkStream GetStream();
        bool IsReadable();
        DateTime GetLastActivityTime();
        IPEndPoint GetLocalEndPoint();
        DataReceiver GetChannelState();
        bool IsConnected();
        void SetConnected(bool connected);
        bool? GetAuthResult();
        List<byte[]> SplitFrames(byte[] data);
        void Open();
        void Close();
        void Flush();
        void Shutdown();
        void GetFrameSize(out int headerSize, out int bodySize);
        int GetBufferedCount();
    }
}
