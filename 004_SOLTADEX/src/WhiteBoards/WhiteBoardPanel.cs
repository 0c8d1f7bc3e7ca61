/*
 * Creates a CoursewarePresenter per client connection, attaches an ImageConvertPanel that shares
 * this panel's messenger, endpoint and owner ID, and relays the presenter's events to the client
 * as commands 142, 157 and 158. The calls must come in order: constructor, then SetDependencies,
 * then Initialize4CoursewarePanel, then SetWork4CoursewarePanel and the other presenter calls. The
 * factory and logger are handed to the presenter only inside Initialize4CoursewarePanel.
 * ClearWork, DisplayErrorMessage, RefreshWhiteboard and SetWork4CoursewarePanel all dereference
 * the presenter, so they throw until it exists.
 */
using System;
using System.Collections.Generic;
using ESBasic.Loggers;
using SOLTADEX.Paint;
using SOLTADEX.Passive;
using SOLTADEX.Passive.WhiteBoard;
using SOLTADEX.Service4Web;
namespace WhiteBoards
{
    /// <summary>
    /// Bridges the courseware presenter to one browser client; state, file and page callbacks
    /// from the presenter are turned into messages for clientEndPoint.
    /// </summary>
    internal class WhiteBoardPanel : SOLTADEX.Passive.WhiteBoard.IWhiteBoardPanel
    {
        private CoursewareSync.CoursewarePresenter coursewareWhiteBoard;
        private System.Net.IPEndPoint clientEndPoint;
        private Messaging.MessageSender messenger;
        private string ownerId;
        private string userId;
        /// <summary>
        /// These two fields stay null until SetDependencies is called. Their values are copied into
        /// the presenter when Initialize4CoursewarePanel runs, so calling SetDependencies later
        /// does not reach a presenter that already exists.
        /// </summary>
        private SOLTADEX.Passive.WhiteBoard.IImageConverterFactory imageConverterFactory;
        private ESBasic.Loggers.IAgileLogger logger;
        /// <summary>
        /// This class only stores and returns the flag and does not act on it.
        /// </summary>
        private bool lazyLoadCoursewareImage;
        private bool isDisposed;
        private SOLTADEX.Paint.WorkSpaceDevice workSpaceDevice;
        /// <summary>
        /// Backing delegate for the DrawFirst event, updated without a lock by the accessors below.
        /// </summary>
        private ESBasic.CbGeneric<SOLTADEX.Passive.ISysRender> drawFirst;
        public WhiteBoardPanel(Messaging.MessageSender messenger, System.Net.IPEndPoint clientEndPoint, string ownerId, string userId)
        {
            this.messenger = messenger;
            this.clientEndPoint = clientEndPoint;
            this.ownerId = ownerId;
            this.userId = userId;
        }
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public void SetDependencies(SOLTADEX.Passive.WhiteBoard.IImageConverterFactory imageConverterFactory, ESBasic.Loggers.IAgileLogger logger)
        {
            this.imageConverterFactory = imageConverterFactory;
            this.logger = logger;
        }
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public CoursewareSync.CoursewarePresenter GetCoursewareWhiteBoard()
        {
            return this.coursewareWhiteBoard;
        }
        public bool LazyLoadCoursewareImage
        {
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
            get
            {
                return this.lazyLoadCoursewareImage;
            }
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
            set
            {
                this.lazyLoadCoursewareImage = value;
            }
        }
        public bool IsDisposed
        {
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
            get
            {
                return this.isDisposed;
            }
        }
        /// <summary>
        /// Reads through coursewareWhiteBoard, so it throws until Initialize4CoursewarePanel has
        /// created the presenter.
        /// </summary>
        public bool CoursewareUsed
        {
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
            get
            {
                return this.coursewareWhiteBoard.HasCoursewareTag();
            }
        }
        public SOLTADEX.Paint.WorkSpaceDevice WorkSpaceDevice
        {
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
            get
            {
                return this.workSpaceDevice;
            }
        }
        public event ESBasic.CbGeneric<SOLTADEX.Passive.ISysRender> DrawFirst
        {
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
            add
            {
                // Lock-free subscribe: read the current list, build a combined list, and swap it
                // in only if no other thread has changed the field meanwhile. If another thread
                // added a handler between the read and the swap, CompareExchange returns that
                // newer list, the loop retries on it, and neither handler is lost.
                ESBasic.CbGeneric<SOLTADEX.Passive.ISysRender> cbGeneric = this.drawFirst;
                ESBasic.CbGeneric<SOLTADEX.Passive.ISysRender> cbGeneric2;
                do
                {
                    cbGeneric2 = cbGeneric;
                    ESBasic.CbGeneric<SOLTADEX.Passive.ISysRender> value2 = (ESBasic.CbGeneric<SOLTADEX.Passive.ISysRender>)Delegate.Combine(cbGeneric2, value);
                    cbGeneric = System.Threading.Interlocked.CompareExchange<ESBasic.CbGeneric<SOLTADEX.Passive.ISysRender>>(ref this.drawFirst, value2, cbGeneric2);
                }
                while (cbGeneric != cbGeneric2);
            }
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
            remove
            {
                ESBasic.CbGeneric<SOLTADEX.Passive.ISysRender> cbGeneric = this.drawFirst;
                ESBasic.CbGeneric<SOLTADEX.Passive.ISysRender> cbGeneric2;
                do
                {
                    cbGeneric2 = cbGeneric;
                    // Delegate.Remove drops the last matching entry, and it leaves the list
                    // unchanged if the handler is absent. The same compare-and-retry loop protects
                    // against concurrent changes.
                    ESBasic.CbGeneric<SOLTADEX.Passive.ISysRender> value2 = (ESBasic.CbGeneric<SOLTADEX.Passive.ISysRender>)Delegate.Remove(cbGeneric2, value);
                    cbGeneric = System.Threading.Interlocked.CompareExchange<ESBasic.CbGeneric<SOLTADEX.Passive.ISysRender>>(ref this.drawFirst, value2, cbGeneric2);
                }
                while (cbGeneric != cbGeneric2);
            }
        }
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public void ChangeWhiteBoardState(SOLTADEX.Paint.Page page, bool clearWork)
        {
        }
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public void ClearWork()
        {
            // Releasing is done entirely by the presenter; this panel keeps no drawing state of
            // its own to clear.
            this.coursewareWhiteBoard.ReleaseWhiteBoard();
        }
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public void DisplayErrorMessage(string msg)
        {
            // The error text is handed to the presenter, which decides how it is shown.
            this.coursewareWhiteBoard.ShowMessage(msg);
        }
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public void Initialize4CoursewarePanel()
        {
            // Must run before any method that uses coursewareWhiteBoard; calling it again replaces
            // the presenter and its panel with new ones.
            this.coursewareWhiteBoard = new CoursewareSync.CoursewarePresenter();
            // Because the panel is built from this panel's messenger, endpoint and owner ID, its
            // progress and transfer messages go to the same client as the events relayed below.
            ImageConversion.ImageConvertPanel imageConvertPanel = new ImageConversion.ImageConvertPanel(this.messenger, this.clientEndPoint, this.ownerId);
            this.coursewareWhiteBoard.Configure(imageConvertPanel, this.imageConverterFactory, this.logger);
            // Callbacks are registered after Configure, so events raised during Configure itself
            // are not forwarded.
            this.coursewareWhiteBoard.SubscribeProcessStateChanged(new ESBasic.CbGeneric<string, string, SOLTADEX.Passive.WhiteBoard.CoursewareProcessState>(this.OnCoursewareStateChanged));
            this.coursewareWhiteBoard.SubscribeCoursewareLoaded(new ESBasic.CbGeneric<string, string>(this.OnCoursewareFileChanged));
            this.coursewareWhiteBoard.SubscribePageChanged(new ESBasic.CbGeneric<string>(this.OnMessage));
        }
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public void RefreshWhiteboard()
        {
            // After Initialize4CoursewarePanel has subscribed OnMessage, this raise ends up as
            // command 142 to the client.
            this.coursewareWhiteBoard.RaisePageChanged();
        }
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public void SetCursorState(SOLTADEX.Passive.SoltadexCursor cursor)
        {
        }
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public void SetWork4CoursewarePanel(string filename, Work work)
        {
            // The user ID fixed at construction is passed along with the file and work, so every
            // courseware set on this panel belongs to that one user.
            this.coursewareWhiteBoard.Initialize(this.userId, work, filename);
        }
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private void OnMessage(string s)
        {
            // A page change goes out as command 142 (the page needs reloading), carrying the tag the
            // presenter passes, with no contract wrapper.
            this.messenger.SendToClient(this.clientEndPoint, 142, s);
        }
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private void OnCoursewareFileChanged(string s, string s2)
        {
            // The owner ID here comes from the presenter callback, not from this panel's ownerId; it
            // is sent as command 158.
            BaseCoursewareContract baseCoursewareContract = new BaseCoursewareContract();
            baseCoursewareContract.OwnerID = s;
            baseCoursewareContract.FileNameOrUrl = s2;
            this.messenger.SendContract(this.clientEndPoint, 158, baseCoursewareContract);
        }
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private void OnCoursewareStateChanged(string s, string s2, SOLTADEX.Passive.WhiteBoard.CoursewareProcessState state)
        {
            // State changes are sent as command 157, carrying whatever owner ID the presenter passes
            // in.
            CoursewareStateChangedContract coursewareStateChangedContract = new CoursewareStateChangedContract();
            coursewareStateChangedContract.OwnerID = s;
            coursewareStateChangedContract.CoursewareFileName = s2;
            coursewareStateChangedContract.State = state;
            this.messenger.SendContract(this.clientEndPoint, 157, coursewareStateChangedContract);
        }
    }
}
