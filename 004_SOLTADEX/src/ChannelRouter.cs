using ChannelClients;
using DefaultFilters;
using Naming;
using SOLTADEX.Communication.Basic;

internal class ChannelRouter : IChannelTransport
{
    private ChannelRegistry channelRegistry;
    private IChannelEventHost p2pChannel;
    private IChannelClient transport;

    #region IChannelTransport Members

    public void SetChannelRegistry(ChannelRegistry registry)
    {
        // A null registry is replaced by a pass-through filter, so ApplyFilter always has a
        // target.
        if (registry == null)
        {
            this.channelRegistry = new PassThroughFilter();
            return;
        }
        this.channelRegistry = registry;
    }

    public void SetP2PChannel(IChannelEventHost channel)
    {
        // A null channel is replaced by a NullChannel, so later calls never dereference null.
        if (channel == null)
        {
            this.p2pChannel = new NullChannel();
            return;
        }
        this.p2pChannel = channel;
    }

    public void SetTransport(IChannelClient client)
    {
        this.transport = client;
    }

    public IChannelClient GetTransport()
    {
        return this.transport;
    }

    public bool? Connected
    {
        get
        {
            // Returns null, not false, when the transport is not a ClientSocket, so the state is
            // unknown.
            ClientSocket st = this.transport as ClientSocket;
            if (st == null)
            {
                return null;
            }
            return st.Connected;
        }
    }

    public bool IsP2PChannelExist(string destUserID)
    {
        return this.p2pChannel.IsP2PChannelExist(destUserID);
    }

    public bool SendMessage(Message msg, bool mustArriveDest, bool congestionAllowed, ActionTypeOnChannelIsBusy actionType)
    {
        // Empty destinations, destinations starting with a separator, and messages that must reach
        // their destination go straight to the server; all others try the peer-to-peer channel
        // first.
        if (PathUtil.IsEmptyOrStartsWithSeparator(msg.Header.DestUserID) || mustArriveDest)
        {
            Message filtered = this.channelRegistry.ApplyFilter(msg);
            if (filtered == null)
            {
                return false;
            }
            return this.transport.TrySendMessage(msg, congestionAllowed, actionType);
        }

        return this.SendViaChannel(msg, ChannelMode2.RedirectedMessage, congestionAllowed, msg.Header.DestUserID, actionType);
    }

    /// <summary>
    /// use p2p to send a message to the destUser.
    /// </summary>
    public bool SendViaChannel(Message msg, ChannelMode2 p2pType, bool congestionAllowed, string destUserID, ActionTypeOnChannelIsBusy actionType)
    {
        Message filtered = this.channelRegistry.ApplyFilter(msg);
        if (filtered == null)
        {
            return false;
        }

        // A successful peer-to-peer send ends here, so the server never gets that message.
        if (this.p2pChannel.SendMessage(destUserID, filtered, congestionAllowed, actionType))
        {
            return true;
        }

        // This mode has no server fallback, so a failed peer-to-peer send is reported as false.
        if (p2pType == ChannelMode2.RedirectedMessageButNotArriveServer)
        {
            return false;
        }

        return this.transport.TrySendMessage(filtered, congestionAllowed, actionType);
    }

    #endregion
}
