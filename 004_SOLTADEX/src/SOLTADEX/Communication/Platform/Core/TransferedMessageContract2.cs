/*
 * Carries one relayed message for a list of destination users, so that a single contract can reach
 * several recipients. It keeps the same busy-channel settings as the single-user contract: a post
 * flag and an ActionTypeOnChannelIsBusy. All values come in through the only constructor, so the
 * class has no parameterless constructor, and each property can still be replaced afterward.
 */
using System;
using System.Collections.Generic;
using SOLTADEX.Communication.Basic;

namespace SOLTADEX.Communication.Platform.Core
{
    /// <summary>
    /// 表示中转消息服务要传送的消息。和TransferedMessageContract相同，唯一的区别是：该版的DestUserIDList是消息发送的列表，可以同时发给多个用户。这样减少了消息传递的次数。
    /// </summary>
    public class TransferedMessageContract2
    {
        public TransferedMessageContract2(byte[] _msg, List<string> dest, bool _post, ActionTypeOnChannelIsBusy ac)
        {
            this.destUserIDList = new List<string>();
            this.msg = _msg;
            // The caller's list is stored by reference and not copied, so adding or removing IDs
            // in it afterward changes this contract's recipients. A null dest leaves
            // DestUserIDList null.
            this.destUserIDList = dest;
            this.post = _post;
            this.action = ac;
        }


        /// <summary>
        /// 消息
        /// </summary>
        private byte[] msg;

        /// <summary>
        /// 获取或设置消息
        /// </summary>
        public byte[] Msg
        {
            get { return msg; }
            set { msg = value; }
        }

        /// <summary>
        /// 消息的目标UserID
        /// </summary>
        private List<string> destUserIDList;

        /// <summary>
        /// 获取或设置消息的目标UserID
        /// </summary>
        public List<string> DestUserIDList
        {
            get { return destUserIDList; }
            // Assigning a new list replaces the whole set of recipients at once.
            set { destUserIDList = value; }
        }
        
        /// <summary>
        /// 如果目标通道正忙，是否将消息投递到目标通道的检测中队列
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
