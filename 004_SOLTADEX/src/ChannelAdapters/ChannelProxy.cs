/*
 * Wraps an inner ChannelBase and a response queue so client code can send messages one-way, over
 * the P2P path, or as requests whose replies are matched by message ID. Every send goes to the
 * inner channel's SendMessage or SendViaChannel, where SendMessage's second argument selects the
 * P2P path when true. Blocking requests send first and then wait on the response queue, while
 * callback requests register with the queue before sending. Both dependencies can be replaced
 * after construction, so each call uses whichever queue and channel are current.
 */
using Callbacks;
using Messages;
using ResponseQueues;
using SOLTADEX.Communication.Basic;
using System;

namespace ChannelAdapters
{
    /// <summary>
    /// 表示客户端的C/S消息处理代理,负责发送请求和接收响应.
    /// </summary>
    internal sealed class ChannelProxy : ChannelManager
    {
        #region 公开属性
        private IResponseQueue responseManager;

        /// <summary>
        /// Neither argument is checked, so a null inner channel only surfaces as a
        /// NullReferenceException on the first send or Connected read.
        /// </summary>
        public ChannelProxy(IResponseQueue responseManager, ChannelBase innerChannel)
        {
            this.responseManager = responseManager;
            this.clientP2PTunnelProtocol = innerChannel;
        }

        /// <summary>
        /// Replacing the queue affects only pickups and registrations made after this call.
        /// </summary>
        public void SetResponseStore(IResponseQueue value)
        {
            responseManager = value;
        }

        public IResponseQueue GetResponseStore()
        {
            return responseManager;
        }

        /// <summary>
        /// Every send, the Connected flag and IsP2PChannelExist delegate to this channel.
        /// </summary>
        private ChannelBase clientP2PTunnelProtocol;

        public void SetInnerChannel(ChannelBase value)
        {
            clientP2PTunnelProtocol = value;
        }

        public ChannelBase GetInnerChannel()
        {
            return clientP2PTunnelProtocol;
        }

        /// <summary>
        /// 指示该通道是否已经建立.
        /// </summary>
        public bool? Connected => this.clientP2PTunnelProtocol.Connected;

        /// <summary>
        /// 判断P2P通道是否存在
        /// </summary>
        /// <param name="serviceType"></param>
        /// <returns></returns>
        public bool IsP2PChannelExist(string serviceType) =>
            this.clientP2PTunnelProtocol.IsP2PChannelExist(serviceType);
        #endregion

        #region Send
        /// <summary>
        /// 异步发送消息，无需等待响应.
        /// </summary>
        /// <param name="message"></param>
        /// <param name="bg">是否可以进行批量发送</param>
        /// <param name="ctrlTypeOnChannelIsBusy"></param>
        public bool Send(Message message, bool bg, ActionTypeOnChannelIsBusy ctrlTypeOnChannelIsBusy)
        {
            // Passes false for the P2P flag, forwarding bg and the busy policy unchanged and
            // returning the channel's result.
            return this.clientP2PTunnelProtocol.SendMessage(message, false, bg, ctrlTypeOnChannelIsBusy);
        }

        /// <summary>
        /// 通过P2P通道发送消息.
        /// </summary>
        /// <param name="request"></param>
        public bool SendP2P(Message request, bool bg, ActionTypeOnChannelIsBusy ctrlTypeOnChannelIsBusy)
        {
            // Same as Send except the P2P flag is true.
            return this.clientP2PTunnelProtocol.SendMessage(request, true, bg, ctrlTypeOnChannelIsBusy);
        }


        public bool SendToPeer(Message request, MessageKind p2PType, bool bg, string serviceType, ActionTypeOnChannelIsBusy ctrlTypeOnChannelIsBusy)
        {
            // Uses SendViaChannel instead, which also takes the message kind and service type.
            return this.clientP2PTunnelProtocol.SendViaChannel(request, p2PType, bg, serviceType, ctrlTypeOnChannelIsBusy);
        }
        #endregion

        #region Request
        /// <summary>
        /// 请求，默认实现是阻塞式等待响应消息，如果没有阻塞式等待，建议使用Response方法。
        /// </summary>
        /// <param name="request"></param>
        /// <param name="ms">等待的毫秒数, 为null则不等待响应</param>
        /// <returns></returns>
        public Message SendAndAwaitReply(Message request, Nullable<int> ms)
        {
            // Sent non-P2P, not batched, with the Continue policy; the send result is ignored, so
            // a failed send still leads to a wait when ms is set.
            this.clientP2PTunnelProtocol.SendMessage(request, false, false, ActionTypeOnChannelIsBusy.Continue);

            // A null ms means fire-and-forget: null is returned without touching the response
            // queue.
            if (ms == null)
                return null;

            // Waits up to ms milliseconds for the reply carrying the request's MessageID; for
            // example ms = 3000 waits at most three seconds.
            return responseManager.PickupResponse((int)ms, request.Header.MessageID);
        }

        public Message SendP2PAndAwaitReply(Message request, Nullable<int> ms)
        {
            // Unlike SendAndAwaitReply, this uses the P2P path and allows batched sending.
            this.clientP2PTunnelProtocol.SendMessage(request, true, true, ActionTypeOnChannelIsBusy.Continue);

            if (ms == null)
                return null;

            return responseManager.PickupResponse((int)ms, request.Header.MessageID);
        }
        #endregion

        #region Response
        /// <summary>
        /// 同Request方法，但是以回调的方式处理响应消息。
        /// </summary>
        /// <param name="request"></param>
        /// <param name="cacheMS"></param>
        /// <param name="callback"></param>
        /// <param name="callbackState"></param>
        public void SendWithCallback(Message request, int cacheMS, ResponseCallback callback, object callbackState)
        {
            // Registering before sending means a reply that arrives quickly already has its
            // callback; the send result is not checked.
            this.responseManager.RegisterCallback(cacheMS, request.Header.MessageID, callback, callbackState);
            this.clientP2PTunnelProtocol.SendMessage(request, false, true, ActionTypeOnChannelIsBusy.Continue);
        }

        public void SendP2PWithCallback(Message request, int cacheMS, ResponseCallback callback, object callbackState)
        {
            this.responseManager.RegisterCallback(cacheMS , request.Header.MessageID, callback, callbackState);
            // Same as SendWithCallback, but sent over the P2P path.
            this.clientP2PTunnelProtocol.SendMessage(request, true, true, ActionTypeOnChannelIsBusy.Continue);
        }
        #endregion


    }
}
