
/*
 * Sends prefixed bytes on a numbered pipe with a busy-channel policy, raises BroadcastReceived,
 * and exposes two group-notification switches.
 */
namespace Broadcasting
{
    interface Broadcaster
    {
        event ESBasic.CbGeneric<string, string, int, byte[]> BroadcastReceived;

        //向群组发送字节流。
        void Broadcast(string prefix, int pipeID, byte[] bytes, SOLTADEX.Communication.Basic.ActionTypeOnChannelIsBusy actionOnChannelIsBusy);

        bool GroupNotifyEnabled { get; set; }

        bool UseGroupNotifyThread { get; set; }
    }
}
