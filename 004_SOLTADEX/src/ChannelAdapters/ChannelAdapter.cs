/*
 * Wraps a channel transport and a response queue so callers can send a message without waiting,
 * block for a reply, or get a reply callback. Every send is forwarded to the transport's
 * SendMessage or SendToPeer. Replies are matched to requests by the header's MessageID in the
 * response queue. SetChannel must be called before any send or Connected. SetResponseHub must be
 * called before any wait or callback send, since both fields start null.
 */
using ESBasic;
using SOLTADEX.Communication.Basic;
using ResponseQueues;

namespace ChannelAdapters
{
    /// <summary>
    /// 发送消息的实现类
    /// </summary>
    internal sealed class ChannelAdapter : ChannelManager
    {
        /// <summary>
        /// Holds replies keyed by MessageID; only the wait and callback sends use it.
        /// </summary>
        IResponseQueue messageResponser;
        /// <summary>
        /// Carries every outgoing message; each public send method forwards to it.
        /// </summary>
        IChannelTransport messageSendRecver;

        public void SetResponseHub(IResponseQueue value)
        {
            this.messageResponser = value;
        }

        public IResponseQueue GetResponseHub()
        {
            return this.messageResponser;
        }

        public void SetChannel(IChannelTransport value)
        {
            this.messageSendRecver = value;
        }

        public IChannelTransport GetChannel()
        {
            return this.messageSendRecver;
        }

        
        /// <summary>
        /// Passes the transport's nullable state through unchanged, so an unknown state stays null
        /// rather than becoming false.
        /// </summary>
        public bool? Connected
        {
            get
            {
                return this.messageSendRecver.Connected;
            }
        }

        public bool IsP2PChannelExist(string p2pChannelName)
        {
            return this.messageSendRecver.IsP2PChannelExist(p2pChannelName);
        }

        /// <summary>
        /// Differs from SendDirect only in the second SendMessage argument, false here and true
        /// there; needSendTimes and the busy action go through as given.
        /// </summary>
        public bool Send(Message message, bool needSendTimes, ActionTypeOnChannelIsBusy actionTypeWhenChannelBusy)
        {
            return this.messageSendRecver.SendMessage(message, false, needSendTimes, actionTypeWhenChannelBusy);
        }

        public bool SendDirect(Message message, bool needSendTimes, ActionTypeOnChannelIsBusy actionTypeWhenChannelBusy)
        {
            return this.messageSendRecver.SendMessage(message, true, needSendTimes, actionTypeWhenChannelBusy);
        }

        /// <summary>
        /// Goes to the transport's peer send instead of SendMessage, so the direct flag does not
        /// apply; the peer attribute, standby flag and sign are passed untouched.
        /// </summary>
        public bool SendToPeer(Message message, ChannelMode2 p2pAttribute, bool isStandbyP2P, string p2pSign, ActionTypeOnChannelIsBusy actionTypeWhenChannelBusy)
        {
            return this.messageSendRecver.SendToPeer(message, p2pAttribute, isStandbyP2P, p2pSign, actionTypeWhenChannelBusy);
        }


        /// <summary>
        /// 同步发送消息，并等待应答。
        /// timeOut为null时不等待，返回null。
        /// </summary>
        /// <param name="message"></param>
        /// <param name="timeOut"></param>
        /// <returns></returns>
        public Message SendAndWait(Message message, int? timeOut)
        {
            //一、发送消息
            this.messageSendRecver.SendMessage(message, false, false, ActionTypeOnChannelIsBusy.Continue);

            //二、等待响应
            //2.1、是否需要等待
            if (timeOut == null)
            {
                // The message was already sent above, so a null timeout still transmits it and
                // only the reply is dropped.
                return null;
            }

            //2.2、获得拾取到的消息
            return this.messageResponser.PickupResponse((int)timeOut, message.Header.MessageID);
        }

        /// <summary>
        /// 同步备用发送消息，并等待应答。
        /// timeOut为null时不等待，返回null。
        /// </summary>
        /// <param name="message"></param>
        /// <param name="timeOut"></param>
        /// <returns></returns>
        public Message SendDirectAndWait(Message message, int? timeOut)
        {
            //一、发送消息
            this.messageSendRecver.SendMessage(message, true, true, ActionTypeOnChannelIsBusy.Continue);

            //二、等待响应
            //2.1、是否需要等待
            if (timeOut == null)
            {
                // Here too the send has already happened before the null check. Unlike
                // SendAndWait, needSendTimes is passed as true.
                return null;
            }

            //2.2、获得拾取到的消息
            return this.messageResponser.PickupResponse((int)timeOut, message.Header.MessageID);
        }



        /// <summary>
        /// 以异步、回调通知方式发送消息。
        /// </summary>
        /// <param name="message"></param>
        /// <param name="timeOut"></param>
        /// <param name="callback">应答回调</param>
        /// <param name="state">用户自定义状态对象</param>
        public void SendWithCallback(Message message, int timeOut, ResponseCallback callback, object state)
        {
            // Registering before sending means a reply that comes back before SendMessage returns
            // already finds a callback stored under its MessageID.
            this.messageResponser.RegisterCallback(timeOut, message.Header.MessageID, callback, state);
            this.messageSendRecver.SendMessage(message, false, true, ActionTypeOnChannelIsBusy.Continue);
        }


        /// <summary>
        /// Same as SendWithCallback except that the second SendMessage flag is true.
        /// </summary>
        public void SendDirectWithCallback(Message message, int timeOut, ResponseCallback callback, object state)
        {
            this.messageResponser.RegisterCallback(timeOut, message.Header.MessageID, callback, state);
            this.messageSendRecver.SendMessage(message, true, true, ActionTypeOnChannelIsBusy.Continue);
        }

    }
}
