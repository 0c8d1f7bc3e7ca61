/*
 * Sends a FilePackage to one user. SendFile has the codec wrap the package, the current user id
 * and the message type into a Message addressed to destUserId, then hands it to the channel.
 * GetQueueCount reports a count taken from the sendable.
 */
namespace FileTransfer.Sender
{
    using System.Runtime.CompilerServices;
    using PackageSending;
    using iGNiF5UBatBEkC7QWHX;
    using MjTTIKU6rsCeyV82nb5;
    using Messages;
    using SOLTADEX.Communication.Basic;
    using SOLTADEX.Communication.Plus.FileTransceiver;

    internal class FileSender : PackageSender
    {
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void SendFile(string destUserId, FilePackage filePackage)
        {
            Message msg = this.codec.CreateMessage<FilePackage>(
                this.currentUserId, 
                this.messageType, 
                filePackage, 
                destUserId);
            // The message goes out with false and ActionTypeOnChannelIsBusy.Continue as given;
            // SendFile returns nothing and does not check the result.
            this.channel.Send(msg, false, ActionTypeOnChannelIsBusy.Continue);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public int GetQueueCount()
        {
            // Delegates wholly to the sendable; this class keeps no count of its own.
            return this.sendable.zwDG9VD1I1x();
        }

        private string currentUserId;

        private Channel channel;

        private MessageCodec codec;

        private int messageType;

        private ISendable sendable;
    }
}
