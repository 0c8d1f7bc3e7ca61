/*
 * Forwards local whiteboard editing events to the other participants and fetches the current work
 * on demand. Each On... handler wraps its arguments in a contract object, serializes it with the
 * shared Serializer singleton, and broadcasts the bytes through eventBroadcaster under
 * RegistedAccountKey. Each broadcast uses a type taken from broadcastTypes and asks the channel to
 * continue when busy. WaitForWork instead sends a request through communication and blocks on a
 * ManualResetEvent until OnResponseWork stores the reply and signals it, or until
 * Timeout4LoadContent seconds pass. The key, broadcastTypes, communication and eventBroadcaster
 * are read but never assigned here, so they must be set before any of these methods run.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Drawing;
using ESBasic;
using ESBasic.Network;
using System.Net.Sockets;
using ESBasic.Security;
using ESBasic.Helpers;

using ESBasic.Emit.DynamicBridge;
using SOLTADEX.Communication;
using SOLTADEX.Communication.Basic;
using SOLTADEX.Passive;
using SOLTADEX.Passive.Service;
using DataSending;
using Naming;
using Networking;
using PropertySerialization;


namespace SOLTADEX.Paint
{
    /// <summary>
    /// Holds no per-call state except the wait handle and the last response, which WaitForWork and
    /// OnResponseWork share; every broadcast handler is otherwise stateless.
    /// </summary>
    public  class WBOutter
    {
        #region //RegistedAccountKey; 


        /// <summary>
        /// Used as the broadcast target by every handler and, with a separator prepended by
        /// PathUtil.PrependSeparator, as the send path in WaitForWork; it is also carried inside
        /// the RequestWorkContract.
        /// </summary>
        private string RegistedAccountKey;
        private WBBroadcastTypes broadcastTypes;
        private IDataSender communication;
        /// <summary>
        /// Channel that every On... handler broadcasts through; a null value makes each handler
        /// throw NullReferenceException after serializing.
        /// </summary>
        private IBroadcastChannel eventBroadcaster;
        private IEventBridge eventProxy;
        /// <summary>
        /// Bridge built by InitializeEventBridge; calling that method again replaces the stored
        /// reference with a new bridge.
        /// </summary>
        private IEventBridge responseEventProxy;
        /// <summary>
        /// Seconds, not milliseconds; WaitForWork multiplies by 1000, so 30 becomes 30000 ms. The
        /// setter does no checking: -1 gives -1000 ms, which WaitOne rejects with
        /// ArgumentOutOfRangeException.
        /// </summary>
        private int timeout4LoadContent = 30;//30秒超时

        public int Timeout4LoadContent
        {
            get { return timeout4LoadContent; }
            set { timeout4LoadContent = value; }
        }
        /// <summary>
        /// Starts unsignaled; only OnResponseWork sets it and only WaitForWork resets and waits on
        /// it.
        /// </summary>
        private ManualResetEvent mre = new ManualResetEvent (false);
        /// <summary>
        /// Overwritten by every response, so WaitForWork reads whichever contract arrived last
        /// before the signal.
        /// </summary>
        private ResponseWorkContract wkContract;//用来装响应的工作

        /// <summary>
        /// Runs on whatever thread delivers the response and takes no lock. The contract is stored
        /// before Set so that the thread woken in WaitForWork already sees it when it reads
        /// wkContract.Work.
        /// </summary>
        private void OnResponseWork(ResponseWorkContract wkContract)
        {
            this.wkContract = wkContract;
            this.mre.Set();//通知等待线程

        }

        internal void InitializeEventBridge(IWork work)
        {
            // Builds a bridge between the given work object and this instance through the ESBasic
            // dynamic bridge factory, then initializes it before storing nothing else.
            this.responseEventProxy = DynamicEventBridgeFactory.CreateEventBridge<IWork,WBOutter>(work, this);
            this.responseEventProxy.Initialize();
        }

        /// <summary>
        /// 加载当前会话中的工作内容，如果客户端没有会话，就会触发服务器发送会话内容的动作
        /// </summary>
        internal Work WaitForWork(int senderID)
        {
            // Locking the instance serializes concurrent callers, so only one request is
            // outstanding on the shared event and response field; a second caller blocks until the
            // first returns or throws.
            lock (this)
            {
                int timeoutMilliseconds = timeout4LoadContent * 1000;//毫秒计量的超时
                // Clear any signal left by a response that arrived after an earlier wait timed out.
                this.mre.Reset();
                // The request goes to senderID only and carries the account key; the reply is
                // expected to come back through OnResponseWork rather than as a return value of
                // Send.
                this.communication.Send(PathUtil.PrependSeparator(RegistedAccountKey), senderID,
                    Serializer.GetInstance().Serialize<RequestWorkContract>(new RequestWorkContract(this.RegistedAccountKey)));

                // Returns false only when the full timeout elapses without Set. A response that
                // arrives during Send still counts, because the reset happened before sending.
                bool isNotTimeout = mre.WaitOne(timeoutMilliseconds, false);
                if (!isNotTimeout)
                {
                    // The caller gets a TimeoutException and wkContract keeps whatever an earlier
                    // call left there; the event stays unsignaled unless a late reply sets it,
                    // which the next call's reset clears.
                    throw new TimeoutException("获取会话内容超时：客户端必须有加载会话内容超时！");
                }

                // Reset after a successful wait so the next call blocks again. On timeout the
                // method throws before reaching this line.
                this.mre.Reset();
                // Reads the field written by OnResponseWork; if the signal came from a late reply
                // to an earlier request, this returns that reply's work.
                return wkContract.Work;
            }
        }
        #endregion





        #region//激光笔//

        public void OnLaserPointerVisibleChanged(bool visible)
        {
            if (!visible)
            {
                // Hiding sends a position contract with a null position on the same broadcast type
                // as position updates. Showing sends nothing; the next position change is what
                // reaches the others.
                this.eventBroadcaster.Broadcast(RegistedAccountKey, this.broadcastTypes.LaserPointerPositionChanged,
                    Serializer.GetInstance().Serialize<PositionChangedContract>(new PositionChangedContract(null)), ActionTypeOnChannelIsBusy.Continue);
            }
        }

        public void OnLaserPointerPositionChanged(Point pos)
        {
            // Every move is serialized and broadcast at once, with no throttling or change check,
            // so a drag produces one broadcast per call.
            byte[] arraybyte = Serializer.GetInstance().Serialize<PositionChangedContract>(new PositionChangedContract(pos));

            this.eventBroadcaster.Broadcast(RegistedAccountKey, this.broadcastTypes.LaserPointerPositionChanged,
                arraybyte, ActionTypeOnChannelIsBusy.Continue);
        }




        #endregion

        #region 视图和工作空间
        public void OnWorkSpaceScrollPositionChanged(Point pos)
        {
            // Same position contract as the laser pointer, told apart only by the
            // ScrollPositionChanged broadcast type.
            byte[] arraybyte = Serializer.GetInstance().Serialize<PositionChangedContract>(new PositionChangedContract(pos));

            this.eventBroadcaster.Broadcast(RegistedAccountKey, this.broadcastTypes.ScrollPositionChanged,
                arraybyte, ActionTypeOnChannelIsBusy.Continue);
        }

        public void OnViewChanged(int pageID)
        {

        }

        public void OnViewChangedPassive(int pageID, List<string> views)
        {

        }

        public void OnViewRemovedPassive(int pageID, string views)
        {

        }



        public void OnTagChanged(IWork work, int tagType, string tag, bool sendToNetwork)
        {
            // When sendToNetwork is false the method returns before building any contract; the
            // work argument is never read.
            if (!sendToNetwork)
            {
                return;
            }

            TagChangedContract contract = new TagChangedContract(tagType, tag);
            byte[] bs = Serializer.GetInstance().Serialize<TagChangedContract>(contract);
            this.eventBroadcaster.Broadcast(RegistedAccountKey, this.broadcastTypes.TagChanged, bs, ActionTypeOnChannelIsBusy.Continue);
        }

        /// <summary>
        /// 添加视图
        /// </summary>
        /// <param name="view"></param>
        public void OnViewAdded(int pageID, IView view)
        {
            // The view object itself goes into the contract, so whatever AddViewContract
            // serializes of it is what the other side receives.
            byte[] arrayBytes = Serializer.GetInstance().Serialize<AddViewContract>(new AddViewContract(pageID, view));
            this.eventBroadcaster.Broadcast(RegistedAccountKey, this.broadcastTypes.AddView, arrayBytes, ActionTypeOnChannelIsBusy.Continue);
        }

        /// <summary>
        /// 删除视图
        /// </summary>
        public void OnViewRemoved(int pageID, string viewID)
        {

            // Only the page and view IDs are sent; OnPictureViewSetAsBackImage reuses this same
            // contract type with a different broadcast type.
            byte[] arrayBytes = Serializer.GetInstance().Serialize<BasicViewContract>(new BasicViewContract(pageID, viewID));
            this.eventBroadcaster.Broadcast(RegistedAccountKey, this.broadcastTypes.RemoveView, arrayBytes, ActionTypeOnChannelIsBusy.Continue);

        }


        /// <summary>
        /// 移动视图
        /// </summary>
        public void OnViewsMoved(int pageID, List<string> views, int deltX, int deltY)
        {
            // One broadcast covers every listed view; the same dx and dy apply to all of them.
            byte[] arrayBytes = Serializer.GetInstance().Serialize<MoveViewsContract>(new MoveViewsContract(pageID, views, deltX, deltY));
            this.eventBroadcaster.Broadcast(RegistedAccountKey, this.broadcastTypes.MoveViews, arrayBytes, ActionTypeOnChannelIsBusy.Continue);
        }

        /// <summary>
        /// 大小改变
        /// </summary>
        /// <param name="action"></param>
        /// <param name="endPt"></param>
        public void OnViewResized(int pageID, IResizeAction action, Point endPt)
        {
            // Sends the resize action and the end point rather than a final size.
            byte[] arrayBytes = Serializer.GetInstance().Serialize<ResizeViewContract>(new ResizeViewContract(pageID, action, endPt));
            this.eventBroadcaster.Broadcast(RegistedAccountKey, this.broadcastTypes.ResizeView, arrayBytes, ActionTypeOnChannelIsBusy.Continue);

        }

        public void OnViewTopMost(int pageID, string viewID)
        {
            // The four level-change handlers here build identical ChangeLevelContract payloads and
            // differ only in broadcast type: TopMost, BottomMost, TopMove and BottomMove.
            byte[] arrayBytes = Serializer.GetInstance().Serialize<ChangeLevelContract>(new ChangeLevelContract(pageID, viewID));
            this.eventBroadcaster.Broadcast(RegistedAccountKey, this.broadcastTypes.TopMost, arrayBytes, ActionTypeOnChannelIsBusy.Continue);
        }

        public void OnViewBotMost(int pageID, string viewID)
        {
            byte[] arrayBytes = Serializer.GetInstance().Serialize<ChangeLevelContract>(new ChangeLevelContract(pageID, viewID));
            this.eventBroadcaster.Broadcast(RegistedAccountKey, this.broadcastTypes.BottomMost, arrayBytes, ActionTypeOnChannelIsBusy.Continue);
        }

        public void OnViewTopStep(int pageID, string viewID)
        {
            byte[] arrayBytes = Serializer.GetInstance().Serialize<ChangeLevelContract>(new ChangeLevelContract(pageID, viewID));
            this.eventBroadcaster.Broadcast(RegistedAccountKey, this.broadcastTypes.TopMove, arrayBytes, ActionTypeOnChannelIsBusy.Continue);
        }

        public void OnViewBotStep(int pageID, string viewID)
        {
            byte[] arrayBytes = Serializer.GetInstance().Serialize<ChangeLevelContract>(new ChangeLevelContract(pageID, viewID));
            this.eventBroadcaster.Broadcast(RegistedAccountKey, this.broadcastTypes.BottomMove, arrayBytes, ActionTypeOnChannelIsBusy.Continue);
        }


        public void OnViewRotated(int pageID, string viewID, RotateAngle angle)
        {
            // The rotation is sent as a RotateAngle value, not as a computed transform.
            byte[] arrayBytes = Serializer.GetInstance().Serialize<RotateContract>(new RotateContract(pageID, viewID, angle));
            this.eventBroadcaster.Broadcast(RegistedAccountKey, this.broadcastTypes.Rotate, arrayBytes, ActionTypeOnChannelIsBusy.Continue);
        }

        public void OnPictureViewSetAsBackImage(int pageID, string viewID)
        {
            byte[] arrayBytes = Serializer.GetInstance().Serialize<BasicViewContract>(new BasicViewContract(pageID, viewID));
            this.eventBroadcaster.Broadcast(RegistedAccountKey, this.broadcastTypes.PictureViewSetAsBackImage, arrayBytes, ActionTypeOnChannelIsBusy.Continue);
        }

        /// <summary>
        ///设置图元的线宽>>>>

        /// </summary>
        /// <param name="viewID"></param>
        /// <param name="lineWidth"></param>
        public void OnLineWidthChanged(int pageID, string viewID, float lineWidth)
        {
            // Line width travels as a float in ChangeLineWidthContract, paired with the page and
            // view IDs.
            byte[] arrayBytes = Serializer.GetInstance().Serialize<ChangeLineWidthContract>(new ChangeLineWidthContract(pageID, viewID, lineWidth));
            this.eventBroadcaster.Broadcast(RegistedAccountKey, this.broadcastTypes.ChangeLineWidth, arrayBytes, ActionTypeOnChannelIsBusy.Continue);
        }

        /// <summary>
        /// 设置图元的虚线/实线>>>>
        /// </summary>
        /// <param name="viewID"></param>
        /// <param name="isDash"></param>
        public void OnLineDashChanged(int pageID, string viewID, bool isDash)
        {
            byte[] arrayBytes = Serializer.GetInstance().Serialize<ChangeLineDashContract>(new ChangeLineDashContract(pageID, viewID, isDash));
            this.eventBroadcaster.Broadcast(RegistedAccountKey, this.broadcastTypes.ChangeLineDash, arrayBytes, ActionTypeOnChannelIsBusy.Continue);
        }

        /// <summary>
        /// 设置图元线的颜色>>>>
        /// </summary>
        /// <param name="viewID"></param>
        /// <param name="color"></param>
        public void OnLineColorChanged(int pageID, string viewID, Color color)
        {
            // Line color and fill color share ChangeColorContract; only the broadcast type,
            // ChangeLineColor or ChangeFilledColor, tells them apart.
            byte[] arrayBytes = Serializer.GetInstance().Serialize<ChangeColorContract>(new ChangeColorContract(pageID, viewID, color));
            this.eventBroadcaster.Broadcast(RegistedAccountKey, this.broadcastTypes.ChangeLineColor, arrayBytes, ActionTypeOnChannelIsBusy.Continue);
        }

        /// <summary>
        /// 设置填充色>>
        /// </summary>
        /// <param name="viewID"></param>
        /// <param name="color"></param>
        public void OnFilledColorChanged(int pageID, string viewID, Color color)
        {
            byte[] arrayBytes = Serializer.GetInstance().Serialize<ChangeColorContract>(new ChangeColorContract(pageID, viewID, color));
            this.eventBroadcaster.Broadcast(RegistedAccountKey, this.broadcastTypes.ChangeFilledColor, arrayBytes, ActionTypeOnChannelIsBusy.Continue);
        }

        /// <summary>
        /// 修改字体>>
        /// </summary>
        /// <param name="viewID"></param>
        /// <param name="t2"></param>
        public void OnTextFontChanged(int pageID, string viewID, TextFont t2)
        {
            // The whole TextFont value is sent, not just the property that changed.
            byte[] arrayBytes = Serializer.GetInstance().Serialize<ChangeFontContract>(new ChangeFontContract(pageID, viewID, t2));
            this.eventBroadcaster.Broadcast(RegistedAccountKey, this.broadcastTypes.ChangeTextFont, arrayBytes, ActionTypeOnChannelIsBusy.Continue);
        }

        /// <summary>
        /// 文本内容改变
        /// </summary>
        /// <param name="pageID"></param>
        /// <param name="viewID"></param>
        /// <param name="content"></param>
        public void OnContentChanged(int pageID, string viewID, string content)
        {
            // Carries the complete new text content, so each edit resends the full string.
            byte[] arrayBytes = Serializer.GetInstance().Serialize<ChangeContentContract>(new ChangeContentContract(pageID, viewID, content));
            this.eventBroadcaster.Broadcast(RegistedAccountKey, this.broadcastTypes.ChangeContent, arrayBytes, ActionTypeOnChannelIsBusy.Continue);
        }

        #endregion


        #region 框架
        /// <summary>
        /// 移除某一页>>
        /// </summary>
        public void OnPageRemoved(int pageID, bool toNetwork)
        {
            bool toD = toNetwork;

            // When toNetwork is false nothing is serialized or broadcast.
            if (!toD)
            {
                return;
            }


            byte[] arrayBytes = Serializer.GetInstance().Serialize<RemovePageContract>(new RemovePageContract(pageID));
            this.eventBroadcaster.Broadcast(RegistedAccountKey, this.broadcastTypes.RemovePage, arrayBytes, ActionTypeOnChannelIsBusy.Continue);
        }

        /// <summary>
        ////增加一页>
        /// </summary>
        public void OnPageAdded(Page page, bool toNetwork)
        {
            bool toD = toNetwork;

            if (!toD)
            {
                return;
            }


            // Serializes the copy returned by CopyAndClearEventHandler instead of the page itself,
            // so the live page object is never handed to the serializer.
            byte[] arrayBytes = Serializer.GetInstance().Serialize<AddPageContract>(new AddPageContract(page.CopyAndClearEventHandler()));
            this.eventBroadcaster.Broadcast(RegistedAccountKey, this.broadcastTypes.AddPage, arrayBytes, ActionTypeOnChannelIsBusy.Continue);

        }

        public void OnWorkCleared()
        {
            // No arguments need sending, so the payload is null rather than a serialized contract.
            this.eventBroadcaster.Broadcast(RegistedAccountKey, this.broadcastTypes.ClearWork, null, ActionTypeOnChannelIsBusy.Continue);
        }

        /// <summary>
        /// 清空某页
        /// </summary>
        public void OnPageCleared(int pageID)
        {
            // Carries only the page ID; receivers learn which page to clear from the ClearPage
            // broadcast type.
            byte[] arrayBytes = Serializer.GetInstance().Serialize<ClearPageContract>(new ClearPageContract(pageID));
            this.eventBroadcaster.Broadcast(RegistedAccountKey, this.broadcastTypes.ClearPage, arrayBytes, ActionTypeOnChannelIsBusy.Continue);
        }

        public void OnCurrentPageIndexChanged(int index, bool sendToNetwork)
        {
            // Returns early when sendToNetwork is false; the value sent otherwise is a page index,
            // not a page ID.
            if (!sendToNetwork)
            {
                return;
            }
            byte[] arrayBytes = Serializer.GetInstance().Serialize<CurrentPageIndexChangedContract>(new CurrentPageIndexChangedContract(index));
            this.eventBroadcaster.Broadcast(RegistedAccountKey, this.broadcastTypes.CurrentPageIndexChanged, arrayBytes, ActionTypeOnChannelIsBusy.Continue);
        }
        #endregion





    }


}
