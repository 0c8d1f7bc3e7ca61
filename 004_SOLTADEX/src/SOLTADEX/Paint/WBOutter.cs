/*
 * Sends this client's whiteboard edits to the other members of a workspace group, and fetches the
 * whole work from the group on request. The constructor, and later AddWork, bridge events from a
 * workspace device and from an IWork to the public On... methods. Each of those methods packs its
 * arguments into a contract, serializes it and broadcasts it to worksapceID under the matching
 * code from broadcastTask. GetWork sends a request and then blocks on synEvent. OnWorkArrived,
 * called from the loader, stores the reply in loadedWorkContract and then signals synEvent.
 */
using SOLTADEX.Communication.Basic;
using ESBasic.Emit.DynamicBridge;
using PropertySerialization;
using Naming;
using PaintSync;
using Messaging;
using Object = System.Object;

using System;
using System.Collections.Generic;
using System.Drawing;
using System.Threading;

namespace SOLTADEX.Paint
{
    public class WBOutter
    {
        /// <summary>
        /// Target ID of every broadcast; GetWork also puts a separator in front of it to form the
        /// request destination.
        /// </summary>
        private String worksapceID;
        /// <summary>
        /// Supplies the broadcast type code that tells receivers which kind of edit each message
        /// carries.
        /// </summary>
        private WBBroadcastTypes broadcastTask;

        /// <summary>
        /// Used only by GetWork to send the work request; all edits go through referenceManager.
        /// </summary>
        private MessageChannel transceiver;
        private BroadcastHub referenceManager;

        private IEventBridge workBridge;
        /// <summary>
        /// Stays null when the constructor receives no device.
        /// </summary>
        private IEventBridge scrollOffsetBridge;

        /// <summary>
        /// Given in seconds: GetWork multiplies it by 1000 for WaitOne, so the default 5 gives 5000
        /// ms. It is separate from the timeout argument of GetWork, which goes only to Send.
        /// </summary>
        private int timeout4LoadContent = 5;
        public int Timeout4LoadContent
        {
            get { return timeout4LoadContent; }
            set { timeout4LoadContent = value; }
        }

        /// <summary>
        /// Starts unsignaled. OnWorkArrived sets it, and GetWork resets it both before sending and
        /// after a successful wait.
        /// </summary>
        private ManualResetEvent synEvent;
        /// <summary>
        /// Written on the loader's callback and read by GetWork once synEvent is signaled.
        /// </summary>
        private ResponseWorkContract loadedWorkContract;

        /// <summary>
        /// The board's broadcast types, the information channel the work request goes out on, the
        /// broadcast groups the edits go to, the workspace (group) ID, the workspace device whose
        /// laser pointer and scroll moves are relayed (may be null), and the loader whose full-work
        /// response GetWork waits for.
        /// </summary>
        internal WBOutter(WBBroadcastTypes broadcastTask, MessageChannel transceiver, BroadcastHub referenceManager, String worksapceID, WorkSpaceDevice device, WorkLoader loader)
        {
            this.broadcastTask = broadcastTask;
            this.transceiver = transceiver;
            this.referenceManager = referenceManager;
            this.worksapceID = worksapceID;
            this.synEvent = new ManualResetEvent(false);
            loader.ResponseWorkReceived += this.OnWorkArrived;
            if (device != null)
            {
                this.scrollOffsetBridge = DynamicEventBridgeFactory.CreateEventBridge<WorkSpaceDevice, WBOutter>(device, this);
                this.scrollOffsetBridge.Initialize();
            }
        }

        /// <summary>
        /// The contract is stored before Set, so a waiter that wakes up already sees it. Every
        /// response raises this, including one that nobody is waiting for, and such a reply leaves
        /// the event set until the next GetWork resets it.
        /// </summary>
        private void OnWorkArrived(ResponseWorkContract workContract)
        {
            this.loadedWorkContract = workContract;
            this.synEvent.Set();
        }

        internal void AddWork(IWork work)
        {
            // Routes every edit event of work to the matching On... method here, which broadcasts
            // it. Calling this again replaces the earlier bridge.
            this.workBridge = DynamicEventBridgeFactory.CreateEventBridge<IWork, WBOutter>(work, this);
            this.workBridge.Initialize();
        }

        /// <summary>
        /// Two timeouts apply here: timeout goes to Send, while the wait for the reply uses
        /// Timeout4LoadContent. The lock lets only one caller at a time send a request and wait on
        /// the shared event and field.
        /// </summary>
        internal Work GetWork(int timeout)
        {
            lock (this)
            {
                // The request goes to the workspace's group (its ID behind the separator). The
                // answer arrives asynchronously through the loader's ResponseWorkReceived, not as
                // the return of Send.
                string destination = PathUtil.PrependSeparator(this.worksapceID);
                // Clear any signal left by a reply that arrived after an earlier wait timed out.
                this.synEvent.Reset();
                this.transceiver.Send(destination, timeout, Serializer.GetInstance().Serialize<RequestWorkContract>(new RequestWorkContract(this.worksapceID)));

                // With Timeout4LoadContent at 5, this waits up to 5000 ms and throws a
                // TimeoutException if no response arrives in that time.
                if (!this.synEvent.WaitOne(this.timeout4LoadContent * 1000))
                {
                    throw new TimeoutException("Load content from whiteboard timeout ! ");
                }

                // Leaves the event unsignaled for the next call once this call has consumed the
                // reply.
                this.synEvent.Reset();

                return this.loadedWorkContract.Work;
            }
        }


        /// <summary>
        /// Hiding is sent as a laser pointer position change whose position is null. Showing sends
        /// nothing here; the next OnLaserPointerPositionChanged broadcasts a real position.
        /// </summary>
        public void OnLaserPointerVisibleChanged(bool visible)
        {
            if (!visible)
            {
                byte[] positionContent = Serializer.GetInstance().Serialize<PositionChangedContract>(new PositionChangedContract(null));
                // Every broadcast in this class passes ActionTypeOnChannelIsBusy.Continue.
                this.referenceManager.Broadcast(this.worksapceID, this.broadcastTask.LaserPointerPositionChanged, positionContent, ActionTypeOnChannelIsBusy.Continue);
            }
        }

        /// <summary>
        /// Uses the same broadcast type and contract as the hide message above, but with the actual
        /// point.
        /// </summary>
        public void OnLaserPointerPositionChanged(Point pos)
        {
            byte[] positionContent = Serializer.GetInstance().Serialize<PositionChangedContract>(new PositionChangedContract(pos));
            this.referenceManager.Broadcast(this.worksapceID, this.broadcastTask.LaserPointerPositionChanged, positionContent, ActionTypeOnChannelIsBusy.Continue);
        }

        /// <summary>
        /// Same contract as the laser pointer, told apart only by the ScrollPositionChanged type.
        /// </summary>
        public void OnWorkSpaceScrollPositionChanged(Point pos)
        {
            byte[] positionContent = Serializer.GetInstance().Serialize<PositionChangedContract>(new PositionChangedContract(pos));
            this.referenceManager.Broadcast(this.worksapceID, this.broadcastTask.ScrollPositionChanged, positionContent, ActionTypeOnChannelIsBusy.Continue);
        }



        public void OnViewChanged(int pageID)
        {
        }

        public void OnViewChangedPassive(int pageID, List<String> views)
        {
           
        }

        public void OnViewRemovedPassive(int pageID, String views)
        {
           
        }

        /// <summary>
        /// When sendToNetwork is false, the method returns without broadcasting. Only tagType and
        /// tag are put into the contract.
        /// </summary>
        public void OnTagChanged(IWork work, int tagType, String tag, bool sendToNetwork)
        {
            if (!sendToNetwork)
            {
                return;
            }

            TagChangedContract ctt  = new TagChangedContract(tagType, tag);
            Byte[] content = Serializer.GetInstance().Serialize<TagChangedContract>(ctt);
            this.referenceManager.Broadcast(this.worksapceID, this.broadcastTask.TagChanged, content, ActionTypeOnChannelIsBusy.Continue);
        }

        /// <summary>
        /// The contract carries the whole view together with its page ID, so receivers get the
        /// view's content, not just its ID.
        /// </summary>
        public void OnViewAdded(int pageID, IView view)
        {
            Byte[] content = Serializer.GetInstance().Serialize<AddViewContract>(new AddViewContract(pageID , view));
            this.referenceManager.Broadcast(this.worksapceID, this.broadcastTask.AddView, content, ActionTypeOnChannelIsBusy.Continue);
        }

        /// <summary>
        /// Only the page and view IDs travel. The same BasicViewContract is used by
        /// OnPictureViewSetAsBackImage, and the broadcast type tells the two apart.
        /// </summary>
        public void OnViewRemoved(int pageID, String viewID)
        {
            Byte[] content = Serializer.GetInstance().Serialize<BasicViewContract>(new BasicViewContract(pageID ,viewID));
            this.referenceManager.Broadcast(this.worksapceID, this.broadcastTask.RemoveView, content, ActionTypeOnChannelIsBusy.Continue);
        }

        /// <summary>
        /// A single message carries every listed view ID and one shared offset, deltX by deltY.
        /// </summary>
        public void OnViewsMoved(int pageID, List<String> views, int deltX, int deltY)
        {
            Byte[] content = Serializer.GetInstance().Serialize<MoveViewsContract>(new MoveViewsContract(pageID, views, deltX, deltY));
            this.referenceManager.Broadcast(this.worksapceID, this.broadcastTask.MoveViews, content, ActionTypeOnChannelIsBusy.Continue);
        }

        /// <summary>
        /// Sends the resize action and the point where the drag ended.
        /// </summary>
        public void OnViewResized(int pageID, IResizeAction action, Point endPt)
        {
            Byte[] content = Serializer.GetInstance().Serialize<ResizeViewContract>(new ResizeViewContract(pageID ,action, endPt));
            this.referenceManager.Broadcast(this.worksapceID, this.broadcastTask.ResizeView, content, ActionTypeOnChannelIsBusy.Continue);
        }

        /// <summary>
        /// This method and the three after it send an identical ChangeLevelContract. Only the
        /// broadcast type (TopMost, BottomMost, TopMove, BottomMove) distinguishes bringing a view
        /// to the front, sending it to the back, or moving it one step.
        /// </summary>
        public void OnViewTopMost(int pageID, String viewID)
        {
            Byte[] content = Serializer.GetInstance().Serialize<ChangeLevelContract>(new ChangeLevelContract(pageID, viewID));
            this.referenceManager.Broadcast(this.worksapceID, this.broadcastTask.TopMost, content, ActionTypeOnChannelIsBusy.Continue);
        }

        public void OnViewBotMost(int pageID, String viewID)
        {
            Byte[] content = Serializer.GetInstance().Serialize<ChangeLevelContract>(new ChangeLevelContract(pageID,viewID));
            this.referenceManager.Broadcast(this.worksapceID, this.broadcastTask.BottomMost, content, ActionTypeOnChannelIsBusy.Continue);
        }

        public void OnViewTopStep(int pageID, String viewID)
        {
            Byte[] content = Serializer.GetInstance().Serialize<ChangeLevelContract>(new ChangeLevelContract(pageID,viewID));
            this.referenceManager.Broadcast(this.worksapceID, this.broadcastTask.TopMove, content, ActionTypeOnChannelIsBusy.Continue);
        }

        public void OnViewBotStep(int pageID, String viewID)
        {
            Byte[] content = Serializer.GetInstance().Serialize<ChangeLevelContract>(new ChangeLevelContract(pageID, viewID));
            this.referenceManager.Broadcast(this.worksapceID, this.broadcastTask.BottomMove, content, ActionTypeOnChannelIsBusy.Continue);
        }

        public void OnViewRotated(int pageID, String viewID, RotateAngle angle)
        {
            Byte[] content = Serializer.GetInstance().Serialize<RotateContract>(new RotateContract(pageID, viewID, angle));
            this.referenceManager.Broadcast(this.worksapceID, this.broadcastTask.Rotate, content, ActionTypeOnChannelIsBusy.Continue);
        }

        public void OnPictureViewSetAsBackImage(int pageID, String viewID)
        {
            Byte[] content = Serializer.GetInstance().Serialize<BasicViewContract>(new BasicViewContract(pageID, viewID));
            this.referenceManager.Broadcast(this.worksapceID, this.broadcastTask.PictureViewSetAsBackImage, content, ActionTypeOnChannelIsBusy.Continue);
        }

        /// <summary>
        /// Each style handler below sends the page ID, the view ID and the single changed property.
        /// </summary>
        public void OnLineWidthChanged(int pageID, string viewID, float lineWidth)
        {
            Byte[] content = Serializer.GetInstance().Serialize<ChangeLineWidthContract>(new ChangeLineWidthContract(pageID, viewID, lineWidth));
            this.referenceManager.Broadcast(this.worksapceID, this.broadcastTask.ChangeLineWidth, content, ActionTypeOnChannelIsBusy.Continue);
        }

        public void OnLineDashChanged(int pageID, string viewID, bool isDash)
        {
            Byte[] content = Serializer.GetInstance().Serialize<ChangeLineDashContract>(new ChangeLineDashContract(pageID, viewID, isDash));
            this.referenceManager.Broadcast(this.worksapceID, this.broadcastTask.ChangeLineDash, content, ActionTypeOnChannelIsBusy.Continue);
        }

        /// <summary>
        /// OnFilledColorChanged uses the same ChangeColorContract; the ChangeLineColor and
        /// ChangeFilledColor types tell them apart.
        /// </summary>
        public void OnLineColorChanged(int pageID, string viewID, Color color)
        {
            Byte[] content = Serializer.GetInstance().Serialize<ChangeColorContract>(new ChangeColorContract(pageID, viewID, color));
            this.referenceManager.Broadcast(this.worksapceID, this.broadcastTask.ChangeLineColor, content, ActionTypeOnChannelIsBusy.Continue);
        }

        public void OnFilledColorChanged(int pageID, string viewID, Color color)
        {
            Byte[] content = Serializer.GetInstance().Serialize<ChangeColorContract>(new ChangeColorContract(pageID,viewID,color));
            this.referenceManager.Broadcast(this.worksapceID, this.broadcastTask.ChangeFilledColor, content, ActionTypeOnChannelIsBusy.Continue);
        }

        public void OnTextFontChanged(int pageID, string viewID, TextFont t2)
        {
            Byte[] content = Serializer.GetInstance().Serialize<ChangeFontContract>(new ChangeFontContract(pageID, viewID, t2));
            this.referenceManager.Broadcast(this.worksapceID, this.broadcastTask.ChangeTextFont, content, ActionTypeOnChannelIsBusy.Continue);
        }

        /// <summary>
        /// The serialized bytes are named c because the parameter content holds the new text.
        /// </summary>
        public void OnContentChanged(int pageID, string viewID, String content)
        {
            Byte[] c = Serializer.GetInstance().Serialize<ChangeContentContract>(new ChangeContentContract(pageID, viewID, content));
            this.referenceManager.Broadcast(this.worksapceID, this.broadcastTask.ChangeContent, c, ActionTypeOnChannelIsBusy.Continue);
        }

        /// <summary>
        /// When toNetwork is false, the method returns without broadcasting.
        /// </summary>
        public void OnPageRemoved(int pageID,bool toNetwork)
        {
            if (!toNetwork)
            {
                return;
            }

            Byte[] content = Serializer.GetInstance().Serialize<RemovePageContract>(new RemovePageContract(pageID));
            this.referenceManager.Broadcast(this.worksapceID, this.broadcastTask.RemovePage, content, ActionTypeOnChannelIsBusy.Continue);
        }

        /// <summary>
        /// When toNetwork is false, the method returns without broadcasting.
        /// </summary>
        public void OnPageAdded(Page page,bool toNetwork)
        {
            if (!toNetwork)
            {
                return;
            }

            // The serialized object is the result of page.CopyAndClearEventHandler(), not the live
            // page instance.
            Byte[] content = Serializer.GetInstance().Serialize<AddPageContract>(new AddPageContract(page.CopyAndClearEventHandler()));
            this.referenceManager.Broadcast(this.worksapceID, this.broadcastTask.AddPage, content, ActionTypeOnChannelIsBusy.Continue);
        }

        public void OnWorkCleared()
        {
            // This is the only broadcast here that carries no content; the ClearWork type alone is
            // the message.
            this.referenceManager.Broadcast(this.worksapceID, this.broadcastTask.ClearWork, null, ActionTypeOnChannelIsBusy.Continue);
        }

        public void OnPageCleared(int pageID)
        {
            // Carries only the ID of the page to clear.
            Byte[] content = Serializer.GetInstance().Serialize<ClearPageContract>(new ClearPageContract(pageID));
            this.referenceManager.Broadcast(this.worksapceID, this.broadcastTask.ClearPage, content, ActionTypeOnChannelIsBusy.Continue);
        }

        /// <summary>
        /// When sendToNetwork is false, the method returns without broadcasting; otherwise it sends
        /// only the new page index.
        /// </summary>
        public void OnCurrentPageIndexChanged(int index ,bool sendToNetwork)
        {
            if (!sendToNetwork)
            {
                return;
            }

            Byte[] content = Serializer.GetInstance().Serialize<CurrentPageIndexChangedContract>(new CurrentPageIndexChangedContract(index));
            this.referenceManager.Broadcast(this.worksapceID, this.broadcastTask.CurrentPageIndexChanged, content, ActionTypeOnChannelIsBusy.Continue);
        }
    }
}
