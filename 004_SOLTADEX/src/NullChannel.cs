/*
 * Channel host whose calls do nothing: every send and peer-channel check returns false.
 */
using System;
using SOLTADEX.Communication.Basic;

/// <summary>
/// 空通道，不发送任何消息。
/// </summary>
internal class NullChannel : IChannelEventHost, IDisposable
{
    public bool SendMessage(string p2pChannelName, Message message, bool needSendTimes, ActionTypeOnChannelIsBusy actionTypeWhenChannelBusy)
    {
        return false;
    }


    public bool IsP2PChannelExist(string p2pChannelName)
    {
        return false;
    }



    /// <summary>
    /// Holds nothing, so there is nothing to release.
    /// </summary>
    public void Dispose()
    {
    }


}
