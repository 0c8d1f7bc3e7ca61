/*
 * Keeps a record for each peer user whose link is open, fed by two sources created in Initialize:
 * a server host object and a channel manager object. Both sources report opened and closed links
 * to the same two handlers. Opening a link adds a DeviceRequest to the shared dictionary, raises
 * P2PChannelOpened and sends a test message. Closing a link removes the record and raises
 * P2PChannelClosed. SendMessage looks up that record, then sends through the channel manager when
 * it has a channel for the peer and through the server host otherwise. Initialize must run before
 * the methods that call the host or the channel manager without a null check.
 */
namespace P2PChannelManagement
{
    using System;
    using System.Collections.Generic;
    using System.Net;
    using System.Runtime.CompilerServices;
    using System.Threading.Tasks;
    using ESBasic;
    using ESBasic.Loggers;
    using ESBasic.ObjectManagement.Managers;
    using Localization;
    using SOLTADEX.Communication.Basic;
    using SOLTADEX.Communication.Plus.Application.P2PSession;
    using P2PServer;
    using P2PSessionClient;

    internal class P2PChannelManager : IDisposable
    {
        // Fields
        private string userID;
        /// <summary>
        /// Keyed by peer user ID, it holds the record of every link reported open and not yet
        /// closed, and SendMessage consults it before any send.
        /// </summary>
        private SafeDictionary<string, DeviceRequest> channelDictionary = new SafeDictionary<string, DeviceRequest>();
        private P2PServerHost serverHost;
        private P2PChannels.P2PChannelManager channelManager;
        private ClientSocket clientSocket;
        private IAgileLogger logger;
        private P2PSessionMessageTypeRoom messageTypeRoom;
        /// <summary>
        /// Copied into each record's active flag when its link opens, so changing it later does not
        /// affect links that are already open.
        /// </summary>
        private bool isRunning;
        /// <summary>
        /// Volatile because ProcessUserAddressInBackground reads it on a thread-pool thread; it
        /// stays false until Initialize has wired both sources.
        /// </summary>
        private volatile bool initialized;

        // Events
        public event CbGeneric<DeviceRequest> P2PChannelOpened = delegate { };

        public event CbGeneric<DeviceRequest> P2PChannelClosed = delegate { };

        // Methods
        /// <summary>
        /// The client's connection to the server: the channels take its codec and port.
        /// </summary>
        public P2PChannelManager(ClientSocket socket, P2PSessionMessageTypeRoom room, IAgileLogger agileLogger)
        {
            this.clientSocket = socket;
            this.messageTypeRoom = room;
            // A null logger is replaced, so later Log calls need no null check.
            this.logger = agileLogger ?? new EmptyAgileLogger();
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void SetLocalEndpoint(ClientSocket socket)
        {
            // Only later reads of clientSocket see the new socket, such as the codec in
            // OnChannelOpened and GetLocalPort; the host and the channel manager keep the socket
            // passed to them in Initialize.
            this.clientSocket = socket;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void SetLogger(IAgileLogger agileLogger)
        {
            // The channel manager keeps the logger it was given in Initialize, so this change
            // reaches only this class's own logging in SendMessage.
            this.logger = agileLogger ?? new EmptyAgileLogger();
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void SetMessageRoom(P2PSessionMessageTypeRoom room)
        {
            this.messageTypeRoom = room;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public bool GetIsRunning()
        {
            return this.isRunning;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void SetIsRunning(bool running)
        {
            // This affects only links opened afterwards: with false, the next link to open gets an
            // inactive record, and SendMessage returns false for it, including for its own test
            // message.
            this.isRunning = running;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public int GetLocalPort()
        {
            return this.clientSocket.Port;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void Initialize(string currentUserID, int port, string serverIP)
        {
            this.userID = currentUserID;
            this.channelManager = new P2PChannels.P2PChannelManager();
            this.channelManager.Configure(serverIP, this.clientSocket, this.logger);
            this.serverHost = new P2PServerHost();
            this.serverHost.Start(serverIP, port, this.clientSocket, this.messageTypeRoom);
            // Both sources feed the same handlers, so the dictionary gives one view of the links
            // from both.
            this.serverHost.P2PChannelClosed += new CbGeneric<string>(this.OnChannelClosed);
            this.serverHost.P2PChannelOpened += new CbGeneric<string, IPEndPoint, bool>(this.OnChannelOpened);
            this.channelManager.P2PChannelClosed += new CbGeneric<string>(this.OnChannelClosed);
            this.channelManager.P2PChannelOpened += new CbGeneric<string, IPEndPoint, bool>(this.OnChannelOpened);
            this.initialized = true;
            // Running from here on, so the links opened from now on can send.
            this.isRunning = true;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void OnChannelOpened(string destUserID, IPEndPoint endPoint, bool isInitiator)
        {
            DeviceRequest sender = new DeviceRequest(destUserID, default(ChannelState), new AgileIPE(endPoint), DateTime.Now, true, isInitiator);
            sender.SetIsActive(this.isRunning);
            // The record is stored before the event and the send, because SendMessage finds the
            // peer through this dictionary.
            this.channelDictionary.Add(destUserID, sender);
            this.P2PChannelOpened(sender);
            MessageCodec serializer = this.clientSocket.GetCompressor();
            Message message = serializer.CreateMessage<ContactMessage>(this.userID, this.messageTypeRoom.TcpP2PChannelTest, null, destUserID);
            // The message is non-critical and its result is ignored, so an inactive record simply
            // sends nothing.
            this.SendMessage(destUserID, message, false, ActionTypeOnChannelIsBusy.Continue);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void OnChannelClosed(string destUserID)
        {
            DeviceRequest sender = this.channelDictionary.Get(destUserID);
            // A close for an unknown peer, such as one after CloseAllChannels has cleared the
            // dictionary, raises no event.
            if (sender == null)
            {
                return;
            }
            this.channelDictionary.Remove(destUserID);
            this.P2PChannelClosed(sender);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void Dispose()
        {
            // Both fields are created in Initialize, so Dispose needs Initialize to have run.
            this.serverHost.ReleaseChannel();
            this.channelManager.Shutdown();
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void ProcessUserAddress(UserAddressInfo address)
        {
            // Addresses that arrive before Initialize are dropped, not queued.
            if (!this.initialized)
            {
                return;
            }
            // No connection attempt is made for a user that the server host already reports as
            // online.
            if (this.serverHost.IsUserOnline(address.UserID))
            {
                return;
            }
            this.channelManager.ConnectToUser(address);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void ProcessUserAddressInBackground(UserAddressInfo address)
        {
            // Returns at once without waiting, and the check and the connect run on a thread-pool
            // thread.
            Task.Run(() => this.ProcessUserAddress(address));
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void CloseChannel(string destUserID)
        {
            // The host is called before the channel manager, and the dictionary entry is removed
            // only when a source raises its closed event.
            this.serverHost.WaitForUserAddress(destUserID);
            this.channelManager.CloseChannel(destUserID);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void CloseAllChannels()
        {
            // Records are dropped without raising P2PChannelClosed, and the null checks let this
            // run before Initialize.
            this.channelDictionary.Clear();
            if (this.serverHost != null)
            {
                this.serverHost.Stop();
            }
            if (this.channelManager != null)
            {
                this.channelManager.DisposeAllChannels();
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void StartChannels()
        {
            // This needs Initialize, because both objects are created there.
            this.serverHost.Rebuild();
            this.channelManager.OnIdle();
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public Dictionary<string, DeviceRequest> GetP2PChannels()
        {
            return this.channelDictionary.ToDictionary();
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public DeviceRequest GetP2PChannel(string destUserID)
        {
            return this.channelDictionary.Get(destUserID);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public bool SendMessage(string destUserID, Message message, bool critical, ActionTypeOnChannelIsBusy action)
        {
            DeviceRequest sender = this.channelDictionary.Get(destUserID);
            // An unknown or inactive peer fails without trying either source.
            if ((sender == null) || !sender.GetIsActive())
            {
                return false;
            }
            try
            {
                // A direct channel takes priority, and the server host carries the message only
                // when the channel manager has no channel for this peer.
                bool flag = this.channelManager.HasChannel(destUserID);
                if (flag)
                {
                    this.channelManager.ForwardToChannel(destUserID, message, critical, action);
                }
                else
                {
                    this.serverHost.RouteMessage(destUserID, message, critical, action);
                }
                // A send is counted only after the send call has returned without throwing.
                sender.MessageSent();
            }
            catch (Exception exception)
            {
                // Any exception from either path is logged and reported as false.
                this.logger.Log(exception, ResourceCipher.ReadEmbeddedString(29760), ErrorLevel.Standard);
                return false;
            }
            return true;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public bool IsP2PChannelExist(string destUserID)
        {
            return this.channelDictionary.Contains(destUserID);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public bool? GetChannelStatus(string destUserID)
        {
            // Returns null for an untracked peer; for a tracked one the channel manager's answer
            // wins, then the host's, and the result is null if neither knows the peer.
            if (this.GetP2PChannel(destUserID) == null)
            {
                return null;
            }
            bool? nullable = this.channelManager.IsChannelConnected(destUserID);
            if (nullable != null)
            {
                return new bool?(nullable.Value);
            }
            nullable = this.serverHost.IsChannelOpen(destUserID);
            if (nullable != null)
            {
                return new bool?(nullable.Value);
            }
            return null;
        }
    }
}
