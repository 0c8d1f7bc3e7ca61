/*
 * Disposable message channel that also reports whether it is hosting, exposes an IUdpServer and
 * its connection mode, and accepts a new mode through SetSessionInfo.
 */
using System;
using MessageChannels;
using Authorization;
using P2pChannels;
using Sessions;
using StatusReporting;
using AudioProcessing;
using Protocol;
using UdpServers;
using ConnectionStatus;
using ESBasic;
using SOLTADEX;
using SOLTADEX.Communication.Basic;
using O5kQN876DOA15mwR9cc;
using System.Net.Sockets;

namespace Streams
{
    interface IChannelBase : IMessageChannel, System.IDisposable
    {
        bool IsHosting();
        IUdpServer GetHostSettings();
        ConnectionMode GetTransportInfo();
        void SetSessionInfo(ConnectionMode mode);
    }
}
