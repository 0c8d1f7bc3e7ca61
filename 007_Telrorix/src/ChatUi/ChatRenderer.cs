/*
 * Renders a scrolling chat transcript as a list of chat items stacked top to bottom, each placed
 * by adding its RenderHeight and NextItemSpaceLength to a running top. Initialize wires up the
 * control's mouse, size, scroll and visibility events. The Add methods insert items under a lock,
 * keep totalHeight in step and push it to the control. Every list, scroll or size change drops the
 * cached layout, so GetItemLayout rebuilds the visible window on its next use, and Render, hit
 * testing and hover all walk that one cached window with the same running top. File transfer
 * events from the registered controllers update the matching file item by project ID, and a
 * thread-pool timer advances GIF frames while the control is visible.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Threading;
using ESBasic.ObjectManagement.Managers;
using ESFramework;
using ESPlus.Application.FileTransfering;
using ESPlus.Application.FileTransfering.Passive;
using ESPlus.FileTransceiver;
using SOLTADEX.Communication.Plus.FileTransceiver;
using Telrorix.ChatRendering;

namespace ChatUi
{
    /// <summary>
    /// Implements IChatRender over an ISysRender and treats chatItems as the single source for
    /// layout. It also owns a timer, so Dispose has to be called to stop the ticks.
    /// </summary>
    internal class ChatRenderer : IChatRender, IDisposable
    {
        /// <summary>
        /// Created while the control is visible and disposed when it is hidden, so null means no
        /// animation ticks are running.
        /// </summary>
        private Timer animationTimer;
        /// <summary>
        /// Serves both as the timer period and as the elapsed milliseconds handed to each GIF's
        /// AdvanceFrame, so frame timing and tick rate stay in step.
        /// </summary>
        private int animationInterval = 1000;//毫秒

        /// <summary>
        /// Raised with any exception caught inside the mouse-down and mouse-up handlers, which
        /// otherwise swallow it.
        /// </summary>
        public event Action<Exception> ExceptionOccured;
        public event Action<string, string> CardClicked;
        public event Action<string> CommunicateClicked;
        public event Action<string> SnapClicked;
        public event Action<string, object> ImageClicked;
        public event Action<string, object> AudioMessageClicked;
        /// <summary>
        /// Raised on a right-button release over the item that took the mouse-down, with the point,
        /// message type and message ID.
        /// </summary>
        public event Action<System.Drawing.Point, ChatMessageType, string> ContextMenuCalled;
        public event Action<System.Drawing.Point, string> HeadImageContextMenuCalled;
        public event Action<string> HeadImageClicked;
        public event Action<ChatMessageType, string> ChatItemClicked;
        public event Action<string> RecalledMessageReEdit;

        private IRenderDataProvider dataProvider;
        private IChatControl chatControl;
        private ISysRender sysRender;
        /// <summary>
        /// Running sum, starting from contentTop, of every item's RenderHeight plus
        /// NextItemSpaceLength. It is pushed to the control after each change so the scroll range
        /// matches the content.
        /// </summary>
        private int totalHeight;
        private List<IChatItem> chatItems = new List<IChatItem>();
        /// <summary>
        /// Latest vertical scroll position reported by the control, in the same units as the
        /// running item tops used for layout.
        /// </summary>
        private int scrollOffset;
        private System.Drawing.Size surfaceSize;
        private int contentTop;
        /// <summary>
        /// Item whose main body took the last mouse-down. Mouse-up only acts on this item, and
        /// GetSelectedText reads from it.
        /// </summary>
        private IChatItem mouseDownChatItem;

        /// <summary>
        /// Must run before any other member, since every handler uses the control, renderer and
        /// provider set here. Handlers are only added here, so a second call would subscribe each
        /// one twice.
        /// </summary>
        public void Initialize(ISysRender render, IRenderDataProvider provider, IChatControl control, string currentUser, string friend, bool groupMode)
        {
            sysRender = render;
            dataProvider = provider;
            chatControl = control;

            chatControl.WhenMouseLeave += new Action<System.Drawing.Point>(OnMouseLeave);
            chatControl.WhenMouseMove += new Action<System.Drawing.Point>(OnMouseMove);
            chatControl.WhenMouseDown += new Action<bool, System.Drawing.Point>(OnMouseDown);
            chatControl.WhenMouseUp += new Action<bool, System.Drawing.Point>(OnMouseUp);
            chatControl.RenderSurfaceSizeChanged += new Action<System.Drawing.Size>(OnSurfaceSizeChanged);
            chatControl.RenderSurfaceYScrollChanged += new Action<int>(OnScrollChanged);
            chatControl.VisiableChanged += new Action<bool>(OnVisibleChanged);

            currentUserID = currentUser;
            friendID = friend;
            isGroupMode = groupMode;
            // Starts from the control's current size so the first layout has a window height
            // before any size-change event arrives.
            surfaceSize = chatControl.RenderSize;
            totalHeight = contentTop;
            // Treats the control as visible from the start, so the GIF timer runs at once.
            OnVisibleChanged(true);
        }

        /// <summary>
        /// Starts the GIF timer when the control is shown and disposes it when it is hidden. A
        /// repeated "shown" keeps the existing timer, so at most one timer exists.
        /// </summary>
        private void OnVisibleChanged(bool visible)
        {
            if (visible)
            {
                if (animationTimer == null)
                {
                    // The first tick comes after one second, then one every animationInterval
                    // milliseconds, on a thread-pool thread rather than the UI thread.
                    animationTimer = new Timer(OnAnimationTimerTick, null, 1000, animationInterval);
                }
            }
            else
            {
                if (animationTimer != null)
                {
                    animationTimer.Dispose();
                }
                animationTimer = null;
            }
        }

        /// <summary>
        /// Runs on a timer thread, so it takes the same lock as item changes while stepping frames.
        /// Only GIFs in the cached visible layout advance; off-screen ones stay on their current
        /// frame.
        /// </summary>
        private void OnAnimationTimerTick(object state)
        {
            bool shouldRedraw = false;
            lock (this)
            {
                ChatItems.ChatItemContainer layout = GetItemLayout();
                for (int i = 0; i < layout.GetItems().Count; i++)
                {
                    App.ChatItems.Gif.GifChatItem gif = layout.GetItems()[i] as App.ChatItems.Gif.GifChatItem;
                    if (gif != null && gif.AdvanceFrame(animationInterval))
                    {
                        shouldRedraw = true;
                    }
                }
            }
            // Invalidation happens after the lock is released, at most once per tick however many
            // GIFs changed frame.
            if (shouldRedraw)
            {
                chatControl.InvalidateSurface();
            }
        }

        public ISysRender SysRender => sysRender;

        #region 处理文件传输请求

        /// <summary>
        /// The current user decides which items are laid out as local; friendID is the only sender
        /// whose incoming file requests get a file item.
        /// </summary>
        string currentUserID, friendID;
        private bool isGroupMode;
        /// <summary>
        /// Maps a transfer project ID to its file item, so transfer events, which carry only the
        /// project, can find the box to update.
        /// </summary>
        private ObjectManager<string, ChatFileItems.FileChatItem> fileItemManager = new ObjectManager<string, ChatFileItems.FileChatItem>();//projectID->FileChatItem

        private IFileController4Render fileController;
        private IFileController4Render receiverFileController;
        /// <summary>
        /// A null filter passed at registration is replaced with one that accepts every project.
        /// </summary>
        private Func<ITransferingProject, bool> fileFilter;
        private IFileOperator fileOperator;
        /// <summary>
        /// Single-controller form: the same controller handles both sending and receiving.
        /// </summary>
        public void RegisterFileController(IFileController4Render controller, Func<ITransferingProject, bool> filter, IFileOperator operatorOfFile)
        {
            this.RegisterFileController(controller, controller, filter, operatorOfFile);
        }
        /// <summary>
        /// Subscribes the sending controller to request-sent and all transfer events, and the
        /// receiving controller to request-received. When both are the same object, the transfer
        /// events are not subscribed again and only FileRequestReceived is added, so each progress
        /// event reaches a file item once.
        /// </summary>
        public void RegisterFileController(IFileController4Render controller, IFileController4Render receiverController, Func<ITransferingProject, bool> filter, IFileOperator operatorOfFile)
        {
            // Records in the shared RenderSettings.IsInitialized flag whether the receiving side
            // implements IFileOutter.
            RenderSettings.IsInitialized = receiverController is IFileOutter;
            this.fileController = controller;
            this.receiverFileController = receiverController;
            this.fileOperator = operatorOfFile;

            this.fileFilter = filter ?? ((project) => true);
            if (fileController != null)
            {
                fileController.FileRequestSent += new ESBasic.CbGeneric<ITransferingProject>(OnFileRequestSent);
                fileController.FileTransferingEvents.FileTransStarted += new ESBasic.CbGeneric<ITransferingProject>(OnFileTransStarted);
                fileController.FileTransferingEvents.FileTransProgress += new CbFileSendedProgress(OnFileTransProgress);
                fileController.FileTransferingEvents.FileTransDisruptted += new ESBasic.CbGeneric<ITransferingProject, FileTransDisrupttedType, string>(OnFileTransDisruptted);
                fileController.FileTransferingEvents.FileTransCompleted += new ESBasic.CbGeneric<ITransferingProject>(OnFileTransCompleted);
                fileController.FileTransferingEvents.FileResumedTransStarted += new ESBasic.CbGeneric<ITransferingProject>(OnFileResumedTransStarted);
            }
            if (receiverFileController != null)
            {
                if (receiverFileController != fileController)
                {
                    receiverFileController.FileRequestReceived += new CbFileRequestReceived(OnFileRequestReceived);
                    receiverFileController.FileTransferingEvents.FileTransStarted += new ESBasic.CbGeneric<ITransferingProject>(OnFileTransStarted);
                    receiverFileController.FileTransferingEvents.FileTransProgress += new CbFileSendedProgress(OnFileTransProgress);
                    receiverFileController.FileTransferingEvents.FileTransDisruptted += new ESBasic.CbGeneric<ITransferingProject, FileTransDisrupttedType, string>(OnFileTransDisruptted);
                    receiverFileController.FileTransferingEvents.FileTransCompleted += new ESBasic.CbGeneric<ITransferingProject>(OnFileTransCompleted);
                    receiverFileController.FileTransferingEvents.FileResumedTransStarted += new ESBasic.CbGeneric<ITransferingProject>(OnFileResumedTransStarted);
                }
                else
                {
                    fileController.FileRequestReceived += new CbFileRequestReceived(OnFileRequestReceived);
                }
            }
            else
            {
                // With no receiving controller, incoming requests are taken from the sending
                // controller.
                fileController.FileRequestReceived += new CbFileRequestReceived(OnFileRequestReceived);
            }
        }

        /// <summary>
        /// Wraps the request in a TransferingProject only so the same filter used for sent projects
        /// can judge it. It then appends a not-started file item to the end of the list.
        /// </summary>
        private void OnFileRequestReceived(string projectID, string senderID, ESFramework.ClientType clientType, string localSavePath, ulong totalSize, ResumedProjectItem resumeItem, string comment)
        {
            ITransferingProject project = new TransferingProject()
            {
                ProjectID = projectID,
                SenderID = senderID,
                AccepterID = currentUserID,
                Comment = comment,
                TotalSize = totalSize,
                IsSender = false,
                LocalSavePath = localSavePath
            };

            // Filtering runs first, so a rejected project is dropped even when it comes from the
            // friend.
            if (!this.fileFilter(project))
            {
                return;
            }
            // Requests from anyone but the friend are dropped, so this view shows only incoming
            // files for this conversation.
            if (friendID != senderID)
            {
                return;
            }
            // The isOutgoing argument here receives whether the request carried a non-empty
            // comment.
            this.AddChatItemFile(projectID, senderID, localSavePath, totalSize, FileTransState.NotStart, null, !string.IsNullOrEmpty(comment));
        }

        /// <summary>
        /// Adds a file item for a project this side sent, after the same filter used for incoming
        /// requests.
        /// </summary>
        private void OnFileRequestSent(ITransferingProject project)
        {
            if (!this.fileFilter(project))
            {
                return;
            }
            // A project that already has an item is skipped, so a repeated event for the same
            // project adds no second box.
            if (this.fileItemManager.Get(project.ProjectID) != null)
            {
                return;
            }
            // The cast expects a TransferingProject, the type that carries Comment.
            TransferingProject transferingProject = (TransferingProject)project;
            this.AddChatItemFile(project.ProjectID, project.Sender, project.ProjectName, project.TotalSize, FileTransState.NotStart, null, !string.IsNullOrEmpty(transferingProject.Comment));
        }

        /// <summary>
        /// Resuming a transfer shows the item as transferring again, the same state a fresh start
        /// gives.
        /// </summary>
        private void OnFileResumedTransStarted(ITransferingProject project)
        {
            ChatFileItems.FileChatItem fileItem = this.fileItemManager.Get(project.ProjectID);
            if (fileItem == null)
            {
                return;
            }
            fileItem.SetTransferState(FileTransState.Trasnfering, null);
        }

        /// <summary>
        /// A cancel by the destination shows as Cancelled and every other disruption type as
        /// Disruptted. The description is chosen by type and by whether this side is the sender.
        /// </summary>
        private void OnFileTransDisruptted(ITransferingProject project, FileTransDisrupttedType type, string localPath)
        {
            ChatFileItems.FileChatItem fileItem = this.fileItemManager.Get(project.ProjectID);
            if (fileItem == null)
            {
                return;
            }
            fileItem.SetTransferState(type == FileTransDisrupttedType.DestCancel ? FileTransState.Cancelled : FileTransState.Disruptted, FileTransferingHelper.GetDescription4DisrupttedType(type, project.IsSender));
        }

        private void OnFileTransCompleted(ITransferingProject project)
        {
            ChatFileItems.FileChatItem fileItem = this.fileItemManager.Get(project.ProjectID);
            if (fileItem == null)
            {
                return;
            }
            fileItem.SetTransferState(FileTransState.Completed, null);
        }

        /// <summary>
        /// Only the sent byte count is passed on; the item's total was fixed when it was created.
        /// As in the other transfer handlers, events for projects without an item are ignored.
        /// </summary>
        private void OnFileTransProgress(string projectID, ulong length, ulong lengthHaveSended)
        {
            ChatFileItems.FileChatItem fileItem = this.fileItemManager.Get(projectID);
            if (fileItem == null)
            {
                return;
            }
            fileItem.UpdateTransferProgress(lengthHaveSended);
        }

        private void OnFileTransStarted(ITransferingProject project)
        {
            ChatFileItems.FileChatItem fileItem = this.fileItemManager.Get(project.ProjectID);
            if (fileItem == null)
            {
                return;
            }
            fileItem.SetTransferState(FileTransState.Trasnfering, null);
        }

        #endregion

        #region 鼠标事件

        /// <summary>
        /// A left press first clears any selection. The handler then finds the first visible item
        /// whose main body or head image contains the point, walking tops the same way Render does.
        /// A body hit becomes the mouse-down item and gets first chance to handle the press; if it
        /// declines a left press, ChatItemClicked is raised. A head-image hit raises the click or
        /// context-menu event by button and returns early.
        /// </summary>
        private void OnMouseDown(bool left, System.Drawing.Point p)
        {
            try
            {
                if (left)
                {
                    this.ClearSelText();
                }
                // Captured after ClearSelText, so on a left press it is already null. The reset
                // below therefore only applies when a right press lands on a different item.
                IChatItem lastMouseDownChatItem = mouseDownChatItem;
                ChatItems.ChatItemContainer list = GetItemLayout();
                IChatItem headImageItem = null;
                // Starts at the top of the first visible item, the same origin Render uses, so
                // hits line up with what is drawn.
                int top = list.GetPosition();
                for (int i = 0; i < list.GetItems().Count; i++)
                {
                    IChatItem item = list.GetItems()[i];
                    if (item.MessageMainBodyContains(top, p))
                    {
                        this.mouseDownChatItem = item;
                        bool handled = item.OnMouseDown(left, top, p);
                        if (!handled && left)
                        {
                            var ps = ChatItemClicked;
                            if (ps != null) ps(item.ChatMessageType, item.MessageID);
                        }
                        // The loop stops at the first hit, so items are tested in list order.
                        break;
                    }
                    if (item.HeadImageContains(top, p))
                    {
                        headImageItem = item;
                        break;
                    }
                    top += item.RenderHeight + item.NextItemSpaceLength;
                }

                if (headImageItem != null)
                {
                    if (left)
                    {
                        var ps = HeadImageClicked;
                        if (ps != null) ps(headImageItem.SpeakerID);
                    }
                    else
                    {
                        var ps = HeadImageContextMenuCalled;
                        if (ps != null) ps(p, headImageItem.SpeakerID);
                    }
                    return;
                }

                // A miss leaves mouseDownChatItem unchanged and the previous item keeps its state;
                // only a hit on another item resets the old one.
                if (lastMouseDownChatItem != null && lastMouseDownChatItem != this.mouseDownChatItem)
                {
                    lastMouseDownChatItem.Reset();
                }
            }
            catch (Exception ex)
            {
                if (this.ExceptionOccured != null)
                {
                    this.ExceptionOccured(ex);
                }
            }
        }

        /// <summary>
        /// Completes a click only if the release lands on the main body of the item that took the
        /// press, and that item is still in the visible layout. A right release raises
        /// ContextMenuCalled. A left release raises the click event that matches the item's type:
        /// card, image, snap, audio or text bubble.
        /// </summary>
        private void OnMouseUp(bool left, System.Drawing.Point p)
        {
            try
            {
                if (this.mouseDownChatItem == null)
                {
                    return;
                }

                var list = this.GetItemLayout();
                int top = list.GetPosition();
                for (int i = 0; i < list.GetItems().Count; i++)
                {
                    var item = list.GetItems()[i];
                    if (item == this.mouseDownChatItem)
                    {
                        if (!item.MessageMainBodyContains(top, p))
                        {
                            return;
                        }
                        break;
                    }
                    // Reaching the last item without meeting the pressed one means it is no longer
                    // in the visible window, so the release is ignored.
                    if (i == list.GetItems().Count - 1)
                    {
                        return;
                    }
                    top += item.RenderHeight + item.NextItemSpaceLength;
                }

                // The item sees the release before any event is raised, so its own state is
                // settled when listeners run.
                this.mouseDownChatItem.OnMouseUp(left);

                if (!left)
                {
                    var ps = this.ContextMenuCalled;
                    if (ps != null) ps(p, this.mouseDownChatItem.ChatMessageType, this.mouseDownChatItem.MessageID);
                    return;
                }

                // Each check tests its own item type and raises its own event when the pressed
                // item is of that type.
                var card = this.mouseDownChatItem as CardChatItems.CardChatItem;
                if (card != null)
                {
                    var ps = this.CardClicked;
                    if (ps != null) ps(card.MessageID, card.GetUserId());
                }
                var image = this.mouseDownChatItem as App.ChatItems.Image.ImageChatItem;
                if (image != null)
                {
                    var ps = this.ImageClicked;
                    if (ps != null) ps(image.MessageID, image.GetImage());
                }
                var snap = this.mouseDownChatItem as SnapChatItems.SnapChatItem;
                if (snap != null)
                {
                    var ps = this.SnapClicked;
                    if (ps != null) ps(snap.MessageID);
                }
                var audio = this.mouseDownChatItem as AudioChatItems.AudioChatItem;
                if (audio != null)
                {
                    var ps = this.AudioMessageClicked;
                    if (ps != null) ps(audio.MessageID, audio.GetPayload());
                }
                var textBubble = this.mouseDownChatItem as App.ChatItems.Text.TextBubbleChatItem;
                if (textBubble != null)
                {
                    var ps = this.CommunicateClicked;
                    if (ps != null) ps(textBubble.MessageID);
                }
            }
            catch (Exception ex)
            {
                if (this.ExceptionOccured != null)
                {
                    this.ExceptionOccured(ex);
                }
            }
        }

        /// <summary>
        /// Scrolling changes which items fall in the window, so the cache is dropped. No repaint is
        /// requested here.
        /// </summary>
        private void OnScrollChanged(int offset)
        {
            this.scrollOffset = offset;
            this.cachedLayout = null;
        }

        /// <summary>
        /// A new width changes how items lay out, so every item, visible or not, gets the width,
        /// and the total height is summed again from contentTop.
        /// </summary>
        private void OnSurfaceSizeChanged(System.Drawing.Size size)
        {
            this.surfaceSize = size;
            {
                totalHeight = contentTop;
                for (int i = 0; i < chatItems.Count; i++)
                {
                    IChatItem item = chatItems[i];
                    item.ChangeSurfaceRenderWidth(surfaceSize.Width);
                    // This adds NextItemSpaceLength per item, the same step AddChatItem and
                    // RemoveChatItem use for the running total.
                    this.totalHeight += item.RenderHeight + item.NextItemSpaceLength;
                }
                chatControl.SetRenderTotalHeight(this.totalHeight);
            }
            this.cachedLayout = null;
        }

        /// <summary>
        /// Only items in the visible layout are told the mouse has left.
        /// </summary>
        private void OnMouseLeave(System.Drawing.Point p)
        {
            ChatItems.ChatItemContainer layout = GetItemLayout();
            foreach (IChatItem item in layout.GetItems())
            {
                item.OnMouseLeave();
            }
        }

        /// <summary>
        /// Each visible item under the point gets the move with its own top, and every other
        /// visible item is told the mouse has left, so hover state clears as the pointer crosses
        /// items.
        /// </summary>
        private void OnMouseMove(System.Drawing.Point p)
        {
            ChatItems.ChatItemContainer layout = GetItemLayout();
            int top = layout.GetPosition();
            for (int i = 0; i < layout.GetItems().Count; i++)
            {
                IChatItem item = layout.GetItems()[i];
                if (item.MessageMainBodyContains(top, p))
                {
                    item.OnMouseMove(top, p);
                }
                else
                {
                    item.OnMouseLeave();
                }
                top += item.RenderHeight + item.NextItemSpaceLength;
            }
        }

        #endregion

        /// <summary>
        /// Resets the pressed item, forgets it and asks the control to repaint. OnMouseDown calls
        /// this on every left press.
        /// </summary>
        public void ClearSelText()
        {
            if (this.mouseDownChatItem != null)
            {
                this.mouseDownChatItem.Reset();
            }
            this.mouseDownChatItem = null;
            chatControl.InvalidateSurface();
        }

        /// <summary>
        /// Holds the first context passed to Render; it only serves to detect that first call.
        /// </summary>
        private object drawingContext;
        public void SetComputeGraphics(object g)
        {
            this.sysRender.SetComputeGraphics(g);
        }

        /// <summary>
        /// Draws each item in the cached visible window at its running top. On the first call only,
        /// every item gets the surface width again and the cache is dropped, so sizes computed
        /// before the first draw are redone.
        /// </summary>
        public void Render(object g)
        {
            sysRender.SetDrawingContext(g);
            if (drawingContext == null)
            {
                drawingContext = g;
                cachedLayout = null;
                foreach (IChatItem item in chatItems)
                {
                    item.ChangeSurfaceRenderWidth(surfaceSize.Width);
                }
            }
            ChatItems.ChatItemContainer layout = GetItemLayout();
            int top = layout.GetPosition();
            for (int i = 0; i < layout.GetItems().Count; i++)
            {
                IChatItem item = layout.GetItems()[i];
                item.Render(sysRender, top);
                top += item.RenderHeight + item.NextItemSpaceLength;
            }
        }

        /// <summary>
        /// Distance added above and below the scroll window when items are chosen, so items just
        /// outside the view are already in the layout.
        /// </summary>
        private int preloadMargin = 100;
        private ChatItems.ChatItemContainer cachedLayout = null;
        /// <summary>
        /// Builds the list of items that fall within the window widened by preloadMargin, plus the
        /// top of the first one, once per invalidation. Items are scanned in order with a running
        /// top from contentTop. An item is kept if its top or bottom lies in the widened window, or
        /// if it spans the whole window. Example: scroll 500 and height 400 give a window of 500 to
        /// 900. An item at 380 with height 50 has its bottom at 430; 430 + 100 ≥ 500 and 430 − 100
        /// ≤ 900, so it is kept.
        /// </summary>
        public ChatItems.ChatItemContainer GetItemLayout()
        {
            if (cachedLayout == null)
            {
                int scrollTop = this.scrollOffset;
                int scrollBottom = this.scrollOffset + this.surfaceSize.Height;
                int topScan = this.contentTop;
                int? top = null;
                List<IChatItem> items = new List<IChatItem>();
                for (int i = 0; i < this.chatItems.Count; i++)
                {
                    IChatItem item = this.chatItems[i];
                    int bottom = topScan + item.RenderHeight;
                    bool visible;
                    if (topScan + preloadMargin >= scrollTop && topScan - preloadMargin <= scrollBottom)
                    {
                        visible = true;
                    }
                    else if (bottom + preloadMargin >= scrollTop && bottom - preloadMargin <= scrollBottom)
                    {
                        visible = true;
                    }
                    else
                    {
                        // Catches items taller than the window. Example: top 200, height 1000,
                        // bottom 1200 against 500 to 900. Then 100 < 500 and 1300 > 900, so the
                        // item is kept although neither edge is in range.
                        visible = topScan - preloadMargin < scrollTop && bottom + preloadMargin > scrollBottom;
                    }
                    if (visible)
                    {
                        if (!top.HasValue)
                        {
                            top = topScan;
                        }
                        items.Add(item);
                    }
                    topScan += item.RenderHeight + item.NextItemSpaceLength;
                }

                ChatItems.ChatItemContainer layout = new ChatItems.ChatItemContainer();
                layout.SetItems(items);
                // With no visible items the list is empty and the position is 0.
                layout.SetPosition(top ?? 0);
                cachedLayout = layout;
            }
            return cachedLayout;
        }

        #region 增加消息列表项

        /// <summary>
        /// Messages from the current user are laid out as local, and speaker names show only for
        /// others' messages in group mode. Like every Add method, it sizes the new item to the
        /// control's current width.
        /// </summary>
        public void AddChatItemImage(string messageID, string speakerID, object image, System.Drawing.Size size, IProgressObserverable p = null, int? index = null)
        {
            bool local = speakerID == currentUserID;
            bool showSpeakerName = (this.isGroupMode && !local);
            App.ChatItems.Image.ImageChatItem item = new App.ChatItems.Image.ImageChatItem(this.sysRender, this.dataProvider, chatControl.RenderSize.Width, messageID, speakerID, local, showSpeakerName, image, size, p);
            this.AddChatItem(item, index);
        }

        /// <summary>
        /// Same rules as the image form, but the item is a GifChatItem, the type the animation
        /// timer advances while it is in the visible window.
        /// </summary>
        public void AddChatItemGif(string messageID, string speakerID, GifImage gifImage, int? index = null)
        {
            bool local = speakerID == this.currentUserID;
            bool showSpeakerName = (this.isGroupMode && !local);
            App.ChatItems.Gif.GifChatItem gifItem = new App.ChatItems.Gif.GifChatItem(this.sysRender, this.dataProvider, chatControl.RenderSize.Width, messageID, speakerID, local, showSpeakerName, gifImage);
            this.AddChatItem(gifItem, index);
        }

        /// <summary>
        /// 增加一项文本消息
        /// </summary>
        /// <param name="color">颜色，为null则采用默认颜色</param>
        public void AddChatItemText(string messageID, string speakerID, string content, ReferencedChatMessage referencedMessage = null, System.Drawing.Color? color = null, int? index = null)
        {
            bool local = speakerID == this.currentUserID;
            bool showSpeakerName = (this.isGroupMode && !local);
            EmotionChatItems.EmotionChatItem textItem = new EmotionChatItems.EmotionChatItem(this.sysRender, this.dataProvider, chatControl.RenderSize.Width, messageID, speakerID, local, showSpeakerName, content, color);
            this.AddChatItem(textItem, index);
            // A referenced message becomes its own item right after the text item: at index + 1
            // when an index is given, otherwise appended next. SetEmotionInfo links it to the text
            // item, so recall and delete remove both.
            if (referencedMessage != null)
            {
                int? referencedIndex = null;
                if (index.HasValue)
                {
                    referencedIndex = new int?(index.Value + 1);
                }
                App.ChatItems.Referenced.ReferencedChatItem referencedItem = new App.ChatItems.Referenced.ReferencedChatItem(this.sysRender, this.dataProvider, chatControl.RenderSize.Width, local, referencedMessage);
                textItem.SetEmotionInfo(referencedItem);
                this.AddChatItem(referencedItem, referencedIndex);
            }
        }

        /// <summary>
        /// The file name and isAudioOrVideo go to a text bubble item; a left click on that item
        /// raises CommunicateClicked.
        /// </summary>
        public void AddChatItemMedia(string messageID, string speakerID, string fileName, bool isAudioOrVideo, int? index = null)
        {
            bool local = speakerID == currentUserID;
            bool showSpeakerName = (this.isGroupMode && !local);
            App.ChatItems.Text.TextBubbleChatItem mediaItem = new App.ChatItems.Text.TextBubbleChatItem(this.sysRender, this.dataProvider, chatControl.RenderSize.Width, messageID, speakerID, local, showSpeakerName, fileName, isAudioOrVideo);
            AddChatItem(mediaItem, index);
        }

        public void AddChatItemCard(string messageID, string speakerID, string xmlContent, int? index = null)
        {
            // Local and name display are computed inline with the same rules as the other Add
            // methods.
            CardChatItems.CardChatItem card = new CardChatItems.CardChatItem(this.sysRender, this.dataProvider, chatControl.RenderSize.Width, messageID, speakerID, speakerID == currentUserID, isGroupMode && !(speakerID == currentUserID), xmlContent);
            AddChatItem(card, index);
        }

        public void AddChatItemSnap(string messageID, string speakerID, int? index = null)
        {
            bool local = speakerID == currentUserID;
            bool showSpeakerName = (this.isGroupMode && !local);
            SnapChatItems.SnapChatItem snapItem = new SnapChatItems.SnapChatItem(this.sysRender, this.dataProvider, chatControl.RenderSize.Width, messageID, speakerID, local, showSpeakerName);
            AddChatItem(snapItem, index);
        }

        /// <summary>
        /// messageID must be unique among audio items: Dictionary.Add throws on a repeat, and by
        /// then the item is already in the list.
        /// </summary>
        public void AddChatItemAudio(string messageID, string speakerID, int seconds, object image, int? index = null)
        {
            bool local = speakerID == currentUserID;
            bool showSpeakerName = (this.isGroupMode && !local);
            AudioChatItems.AudioChatItem audioItem = new AudioChatItems.AudioChatItem(this.sysRender, this.dataProvider, chatControl.RenderSize.Width, messageID, speakerID, local, showSpeakerName, seconds, image);
            AddChatItem(audioItem, index);
            this.audioItems.Add(messageID, audioItem);
        }

        /// <summary>
        /// System messages get no speaker, message ID or data provider.
        /// </summary>
        public void AddChatItemSystemMessage(string text, int? index = null)
        {
            TextChatItems.TextChatItem systemItem = new TextChatItems.TextChatItem(this.sysRender, chatControl.RenderSize.Width, text, null);
            AddChatItem(systemItem, index);
        }

        /// <summary>
        /// Time stamps are PlainTextChatItem items, which RemoveChatMessage also deletes when one
        /// sits directly before a deleted message.
        /// </summary>
        public void AddChatItemTime(DateTime t, int? index = null)
        {
            PlainTextItems.PlainTextChatItem timeItem = new PlainTextItems.PlainTextChatItem(this.sysRender, chatControl.RenderSize.Width, t);
            AddChatItem(timeItem, index);
        }

        /// <summary>
        /// Items built by the caller go through the same insert path, so they count toward total
        /// height and layout.
        /// </summary>
        public void AddChatItemCustomized(IChatItem chatItem, int? index = null)
        {
            AddChatItem(chatItem, index);
        }

        /// <summary>
        /// The item is registered under its project ID before it is inserted, so transfer events
        /// that arrive afterwards find it.
        /// </summary>
        public void AddChatItemFile(string projectID, string speakerID, string fileName, ulong totalSize, FileTransState state, int? index = null, bool isOutgoing = true)
        {
            bool local = speakerID == this.currentUserID;
            bool showSpeakerName = (this.isGroupMode && !local);
            ChatFileItems.FileChatItem fileItem = new ChatFileItems.FileChatItem(this.sysRender, this.dataProvider, chatControl.RenderSize.Width, projectID, speakerID, local, showSpeakerName, fileName, totalSize, state);
            // The item is made inactive when the receiving controller is an IBaseFileController.
            fileItem.SetIsActive(!(this.receiverFileController is IBaseFileController));
            // Button presses on the box come back through OnFileBoxButtonClicked with the project
            // ID.
            fileItem.AddButtonClicked(new ESBasic.CbGeneric<string, FileBoxButtonType, bool, string>(this.OnFileBoxButtonClicked));
            fileItem.isOutgoing = isOutgoing;
            this.fileItemManager.Add(projectID, fileItem);
            AddChatItem(fileItem, index);
        }

        /// <summary>
        /// Routes a file box button to the sending or receiving controller according to isSender.
        /// Open and OpenFolder go to the file operator, and Cancel and Reject go to the controller.
        /// Each action is skipped when what it needs is null.
        /// </summary>
        private void OnFileBoxButtonClicked(string projectID, FileBoxButtonType buttonType, bool isSender, string fileName)
        {
            IFileController4Render controller = isSender ? this.fileController : this.receiverFileController;
            if (buttonType == FileBoxButtonType.Open)
            {
                if (this.fileOperator != null)
                {
                    this.fileOperator.OpenFile(projectID);
                }
                return;
            }
            if (buttonType == FileBoxButtonType.OpenFolder)
            {
                if (this.fileOperator != null)
                {
                    this.fileOperator.OpenFolder(projectID);
                }
                return;
            }
            if (buttonType == FileBoxButtonType.Cancel)
            {
                if (controller != null)
                {
                    controller.CancelTransfering(projectID);
                }
                return;
            }
            if (buttonType == FileBoxButtonType.Accept)
            {
                if (controller == null)
                {
                    return;
                }
                ITransferingProject project = controller.GetProject(projectID);
                // A receiver may accept even when the controller returns no project, but a sender
                // with no project stops here. The save path comes from the data provider by file
                // name.
                if (project == null && isSender)
                {
                    return;
                }
                string savePath = this.dataProvider.GetFilePathToSave(fileName);
                controller.BeginReceiveFile(projectID, savePath);
                return;
            }
            if (buttonType == FileBoxButtonType.Reject)
            {
                if (controller != null)
                {
                    controller.RejectFile(projectID);
                }
                return;
            }
            if (buttonType == FileBoxButtonType.TurnOffline)
            {
                // The project is fetched before the cancel, and its OriginPath is then handed to
                // the file operator for sending offline.
                TransferingProject transferingProject = controller == null ? null : controller.GetProject(projectID) as TransferingProject;
                if (controller != null)
                {
                    controller.CancelTransfering(projectID);
                }
                if (transferingProject != null && this.fileOperator != null)
                {
                    this.fileOperator.TurnOfflineSendFile(transferingProject.OriginPath);
                }
            }
        }

        private void AddChatItem(IChatItem item, int? index = null)
        {
            // Item list changes lock on this instance so the list, total height and cache stay
            // consistent across threads; the mouse handlers read the layout without this lock.
            lock (this)
            {
                // Initialize runs before RenderHeight is added to the total. Subscribing
                // NeedRedraw lets the item request a repaint on its own.
                item.Initialize();
                item.NeedRedraw += new Action<IChatItem>(OnItemNeedRedraw);
                if (!index.HasValue)
                {
                    chatItems.Add(item);
                }
                else
                {
                    // List.Insert accepts 0 through Count; any other index throws
                    // ArgumentOutOfRangeException.
                    chatItems.Insert(index.Value, item);
                }
                totalHeight += item.RenderHeight + item.NextItemSpaceLength;
                chatControl.SetRenderTotalHeight(totalHeight);
                cachedLayout = null;
            }
        }

        #endregion

        /// <summary>
        /// Subtracts the item's current height and spacing, the reverse of AddChatItem, and drops
        /// audio items from the audio lookup as well. Calls from RecallChatMessage and
        /// RemoveChatMessage take this lock again while already holding it, which works because
        /// Monitor locks are reentrant on one thread.
        /// </summary>
        private void RemoveChatItem(IChatItem item)
        {
            lock (this)
            {
                totalHeight -= item.RenderHeight + item.NextItemSpaceLength;
                chatItems.Remove(item);
                if (item is AudioChatItems.AudioChatItem)
                {
                    audioItems.Remove(item.MessageID);
                }
                chatControl.SetRenderTotalHeight(totalHeight);
                cachedLayout = null;
            }
        }

        /// <summary>
        /// Any item may request a full repaint; the item argument does not narrow it.
        /// </summary>
        private void OnItemNeedRedraw(IChatItem chatItem)
        {
            chatControl.InvalidateSurface();
        }

        #region recall

        /// <summary>
        /// 召回消息 全类型
        /// </summary>
        /// <param name="messageID"></param>
        public void RecallChatMessage(string messageID)
        {
            this.RecallChatMessage(messageID, null);
        }

        /// <summary>
        /// Replaces the first item with the given message ID by a tip naming who recalled it. The
        /// tip is inserted at the same index, which pushes the old item down one place, and the old
        /// item is then removed by reference, so the tip ends up exactly where the message was. A
        /// linked referenced item is removed too. An unknown ID does nothing.
        /// </summary>
        public void RecallChatMessage(string messageID, string displayName)
        {
            lock (this)
            {
                int index = this.chatItems.FindIndex((x) => { return x.MessageID == messageID; });
                if (index < 0)
                {
                    return;
                }

                IChatItem item = this.chatItems[index];
                string speakerName;
                // The current user's name comes from a string resource and others are looked up by
                // ID; a non-empty displayName overrides both.
                if (item.SpeakerID == currentUserID)
                    speakerName = Localization.StringResources.GetString(252);
                else speakerName = this.dataProvider.GetUserName(item.SpeakerID);
                if (!string.IsNullOrEmpty(displayName))
                {
                    speakerName = displayName;
                }
                string tip = speakerName + Localization.StringResources.GetString(258);

                // Text messages become a re-edit item carrying the original rich text, whose open
                // callback raises RecalledMessageReEdit; other kinds get a plain tip.
                EmotionChatItems.EmotionChatItem recalledTextItem = item as EmotionChatItems.EmotionChatItem;
                if (recalledTextItem == null)
                {
                    TextChatItems.TextChatItem tipItem = new TextChatItems.TextChatItem(this.sysRender, this.chatControl.RenderSize.Width, tip, null);
                    this.AddChatItem(tipItem, new int?(index));
                }
                else
                {
                    ChatItemControls.FileChatItem reEditItem = new ChatItemControls.FileChatItem(this.sysRender, this.chatControl.RenderSize.Width, tip, recalledTextItem.GetRichText(), null);
                    reEditItem.AddOpenCallback(new ESBasic.CbGeneric<string>(OnRecalledMessageReEdit));
                    this.AddChatItem(reEditItem, new int?(index));
                }

                this.RemoveChatItem(item);
                if (recalledTextItem != null && recalledTextItem.GetEmotionInfo() != null)
                {
                    this.RemoveChatItem(recalledTextItem.GetEmotionInfo());
                }
            }
        }

        private void OnRecalledMessageReEdit(string text)
        {
            if (this.RecalledMessageReEdit != null)
            {
                this.RecalledMessageReEdit(text);
            }
        }

        #endregion
        #region 删除消息

        /// <summary>
        /// 删除消息 全类型
        /// </summary>
        /// <param name="messageID"></param>
        public void RemoveChatMessage(string messageID)
        {
            lock (this)
            {
                // Deletes the first item with the message ID, then a time stamp directly before
                // it, then its linked referenced item. Example: for [time, text, quote] with text
                // at 1, text is removed, chatItems[0] is the time stamp and is removed, then the
                // quote goes through GetEmotionInfo.
                IChatItem chatItem = this.chatItems.FirstOrDefault((x) => x.MessageID == messageID);
                if (chatItem != null)
                {
                    int index = this.chatItems.IndexOf(chatItem);
                    this.RemoveChatItem(chatItem);
                    // After the removal, index - 1 still points at the item that came before the
                    // deleted one.
                    if (index - 1 >= 0)
                    {
                        var timeItem = this.chatItems[index - 1] as PlainTextItems.PlainTextChatItem;
                        if (timeItem != null)
                        {
                            RemoveChatItem(timeItem);
                        }
                    }

                    EmotionChatItems.EmotionChatItem textMessage = chatItem as EmotionChatItems.EmotionChatItem;
                    if (textMessage != null && textMessage.GetEmotionInfo() != null)
                    {
                        this.RemoveChatItem(textMessage.GetEmotionInfo());
                    }
                }
            }
        }

        #endregion

        #region audio animation playing

        /// <summary>
        /// Lookup for the animation calls, kept in step with the item list by AddChatItemAudio and
        /// RemoveChatItem.
        /// </summary>
        private Dictionary<string, AudioChatItems.AudioChatItem> audioItems = new Dictionary<string, AudioChatItems.AudioChatItem>();//messageID->AudioChatItem

        /// <summary>
        /// 标识该音频消息为正在播放
        /// </summary>
        /// <param name="messageID"></param>
        public void StartPlayAudioMessageAnimation(string messageID)
        {
            // Unknown IDs are ignored rather than throwing.
            if (!audioItems.ContainsKey(messageID))
            {
                return;
            }
            audioItems[messageID].StartAnimation();
        }

        /// <summary>
        /// 停止音频消息动画，messageID为null时停止所有
        /// </summary>
        public void StopPlayAudioMessageAnimation(string messageID = null)
        {
            // A null ID stops every audio item.
            if (messageID == null)
            {
                foreach (var item in this.audioItems.Values)
                {
                    item.StopAnimation();
                }
                return;
            }
            if (this.audioItems.ContainsKey(messageID))
            {
                this.audioItems[messageID].StopAnimation();
            }
        }

        /// <summary>
        /// 判断动画是否正在进行
        /// </summary>
        /// <param name="messageID"></param>
        /// <returns></returns>
        public bool IsPlayingAudioMessageAnimation(string messageID)
        {
            // IDs without an audio item report false.
            if (!this.audioItems.ContainsKey(messageID))
            {
                return false;
            }
            return this.audioItems[messageID].IsAnimationRunning();
        }
        #endregion
        /// <summary>
        /// Disposes every item and the timer and empties the item and audio collections.
        /// </summary>
        public void Dispose()
        {
            foreach (IChatItem item in this.chatItems)
            {
                item.Dispose();
            }
            this.chatItems.Clear();
            this.audioItems.Clear();
            Timer timer = this.animationTimer;
            if (timer != null)
            {
                timer.Dispose();
            }
        }

        /// <summary>
        /// 获得选中的被copy的文本内容
        /// </summary>
        /// <returns></returns>
        public string GetSelectedText()
        {
            // Only text items hold a selection; with any other pressed item, or none, the result
            // is null.
            EmotionChatItems.EmotionChatItem textItem = this.mouseDownChatItem as EmotionChatItems.EmotionChatItem;
            if (textItem == null)
            {
                return null;
            }
            return textItem.GetSelectedString();
        }

        /// <summary>
        /// 更改ChatItem的文本颜色
        /// </summary>
        /// <param name="speakerID"></param>
        /// <param name="color"></param>
        public void ChangeChatItemTextColor(string speakerID, System.Drawing.Color? color)
        {
            // Applies to every text item from that speaker, visible or not, and a null color is
            // passed through unchanged.
            foreach (IChatItem item in this.chatItems)
            {
                EmotionChatItems.EmotionChatItem textItem = item as EmotionChatItems.EmotionChatItem;
                if (textItem != null && textItem.SpeakerID == speakerID)
                {
                    textItem.SetOverlayColor(color);
                }
            }
        }
    }
}
