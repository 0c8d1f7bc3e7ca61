/*
 * Carries one relayed message for a single user. It holds the raw bytes, the destination user ID,
 * and two settings for when the destination channel is busy: whether to post the message to that
 * channel's queue, and which ActionTypeOnChannelIsBusy to apply. All four are plain properties
 * with no checks, so null bytes or a null ID pass through unchanged.
 */
using System;
using SOLTADEX.Communication.Basic;

namespace SOLTADEX.Communication.Platform.Core
{
    /// <summary>
    /// 表示中转消息服务要传送的消息
    /// </summary>
    public class TransferedMessageContract
    {
        public TransferedMessageContract()
        {
        }

        public TransferedMessageContract(byte[] msg, string destUserID, bool post, ActionTypeOnChannelIsBusy action)
        {
            this.Msg = msg;
            this.DestUserID = destUserID;
            this.Post = post;
            this.Action = action;
        }

        /// <summary>
        /// 消息
        /// </summary>
        private byte[] msg;

        /// <summary>
        /// 获取消息
        /// </summary>
        public byte[] Msg
        {
            get { return msg; }
            // Only the array reference is stored, so later changes the caller makes to that array
            // show up in this contract.
            set { msg = value; }
        }


        /// <summary>
        /// 消息的目标UserID
        /// </summary>
        private string destUserID;

        /// <summary>
        /// 获取或设置消息的目标UserID
        /// </summary>
        public string DestUserID
        {
            get { return destUserID; }
            set { destUserID = value; }
        }
        
        /// <summary>
        /// 如果目标通道正忙，指示是否将消息投递到目标通道的检测中队列
        /// </summary>
        private bool post;

        /// <summary>
        /// 获取或设置如果目标通道正忙，是否将消息投递到目标通道的检测中队列
        /// </summary>
        public bool Post
        {
            get { return post; }
            set { post = value; }
        }

        /// <summary>
        /// 当通道正忙时，应如何处理消息
        /// </summary>
        private ActionTypeOnChannelIsBusy action;

        /// <summary>
        /// 获取或设置当通道正忙时，应如何处理消息
        /// </summary>
        public ActionTypeOnChannelIsBusy Action
        {
            get { return action; }
            set { action = value; }
        }
        
    }
}
