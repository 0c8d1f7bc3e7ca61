/*
 * Wraps a FilePackage in a message and hands it to the channel manager, and reports the channel
 * client's pending count as progress.
 */
using System;

class FilePackageSender : FileSenderBase
{
    private String ownerId;
    private ChannelManager channelManager;
    private MessageCodec serializer;
    private Int32 messageType;
    private ChannelClients.IChannelClient channelClient;


    public void SendPackage(String destUserId, SOLTADEX.Communication.Plus.FileTransceiver.FilePackage package)
    {
        Message message = this.serializer.CreateMessage<SOLTADEX.Communication.Plus.FileTransceiver.FilePackage>(
            this.ownerId, this.messageType, package, destUserId);

        // Passes false and ActionTypeOnChannelIsBusy.Continue, the action chosen for a busy
        // channel.
        this.channelManager.Send(message, false, SOLTADEX.Communication.Basic.ActionTypeOnChannelIsBusy.Continue);
    }

    public Int32 GetProgress()
    {
        return this.channelClient.GetPendingCount();
    }
}
