/*
 * Lets a message handler send messages on behalf of one user: each dispatch override passes the
 * stored userID as the sender and hands the message, destinations and delivery options to the
 * transmitter. Any exception from the transmitter is caught, logged at high level with the message
 * type, and turned into a void return or false, so callers never see it. SetRouter, SetLogger and
 * SetUserId must run before the first dispatch.
 */
using System;
using System.Collections.Generic;
using ESBasic.Loggers;
using SOLTADEX.Communication.Basic;
using Localization;
using Transmission;

namespace MessageHandling
{
    /// <summary>
    /// 将消息通过转发器投递给用户的处理器。
    /// </summary>
    internal class ChannelMessageHandler : MessageHandlerBase, IMessageHandler, IChannelHandler
    {
        /// <summary>
        /// Both the transmitter and the logger are needed on a failing call: a null transmitter
        /// raises an exception that the catch block logs, but a null logger makes the catch block
        /// itself throw.
        /// </summary>
        private ITransmitter transmitter;
        protected IAgileLogger logger;
        /// <summary>
        /// Sender ID passed to every Transmit and Forward call; it stays null until SetUserId is
        /// called.
        /// </summary>
        private string userID;

        public void SetRouter(ITransmitter transmitter)
        {
            this.transmitter = transmitter;
        }

        public void SetLogger(IAgileLogger logger)
        {
            this.logger = logger;
        }

        public string GetUserId()
        {
            return this.userID;
        }

        public void SetUserId(string userID)
        {
            this.userID = userID;
        }

        protected override void DispatchToUsers(Message message, IEnumerable<string> destUserIDs, bool post, ActionTypeOnChannelIsBusy action)
        {
            try
            {
                this.transmitter.Transmit(this.userID, message, destUserIDs, post, action);
            }
            catch (Exception ee)
            {
                // The log text is an embedded format string looked up by number, with the message
                // type as its argument.
                this.logger.Log(ee, string.Format(ResourceCipher.ReadEmbeddedString(22134), message.Header.MessageType), ErrorLevel.High);
            }
        }

        protected override bool DispatchToUser(Message message, string destUserID, bool post, ActionTypeOnChannelIsBusy action)
        {
            try
            {
                return this.transmitter.Transmit(this.userID, message, destUserID, post, action);
            }
            catch (Exception ee)
            {
                this.logger.Log(ee, string.Format(ResourceCipher.ReadEmbeddedString(22330), message.Header.MessageType, destUserID), ErrorLevel.High);
                return false;
            }
        }

        protected override bool DispatchToUserChannel(Message message, string destUserID, string target, int index, bool post)
        {
            try
            {
                return this.transmitter.Transmit(this.userID, message, destUserID, target, index, post);
            }
            catch (Exception ee)
            {
                // Reuses the single-user failure text, so the channel target and index do not
                // appear in the log.
                this.logger.Log(ee, string.Format(ResourceCipher.ReadEmbeddedString(22330), message.Header.MessageType, destUserID), ErrorLevel.High);
                return false;
            }
        }

        protected override void Forward(Message message)
        {
            try
            {
                // The result of Forward is discarded; only an exception gets logged.
                this.transmitter.Forward(this.userID, message);
            }
            catch (Exception ee)
            {
                this.logger.Log(ee, string.Format(ResourceCipher.ReadEmbeddedString(22556), message.Header.MessageType, message.Header.DestUserID), ErrorLevel.High);
            }
        }

        /// <summary>
        /// 将消息投递给其目标用户。
        /// </summary>
        public void Deliver(Message message)
        {
            // Always posts and continues when the channel is busy; the bool from DispatchToUser is
            // dropped, so a failed delivery shows up only in the log.
            this.DispatchToUser(message, message.Header.DestUserID, true, ActionTypeOnChannelIsBusy.Continue);
        }
    }
}
