/*
 * Wraps a whiteboard connector for one owner and hooks the current work's view and page events in
 * the constructor, so callers don't register on the connector themselves. View changes and
 * removals only write a debug trace of the current page. Page additions and removals raise
 * NeedRefreshPage4Web, carrying the owner ID and nothing else from the page event. The trace reads
 * the connector's current work each time, but the subscriptions stay bound to the work present at
 * construction.
 */
using ESBasic;
using SOLTADEX.Passive.WhiteBoard;
using System.Collections.Generic;

namespace SOLTADEX.Service4Web
{
    /// <summary>
    /// 增加事件以便省去DynamicWhiteBoardConnector中的注册
    /// </summary>
    public partial class DynamicWhiteBoardConnectorPlus
    {
        /// <summary>
        /// Made once the connector has connected, so its work is there: the work's passive view
        /// changes and its page additions and removals come here.
        /// </summary>
        public DynamicWhiteBoardConnectorPlus(string ownerID, DynamicWhiteBoardConnector connector)
        {
            this.OwnerID = ownerID;
            this.DynamicWhiteBoardConnector = connector;
            // The work is read once here, so the connector must already hold one, and a work it
            // switches to later gets none of these handlers.
            SOLTADEX.Paint.IWork work = connector.CurrentWork;
            work.ViewChangedPassive += this.OnViewChangedPassive;
            work.ViewRemovedPassive += this.OnViewRemovedPassive;
            work.PageAdded += this.DynamicWhiteBoardConnector_NewPagePassive;
            work.PageRemoved += this.DynamicWhiteBoardConnector_PageDeletedPassive;
        }

        /// <summary>
        /// Traces the page a passive view change touched and the views now on the current page.
        /// </summary>
        private void LogCurrPageView(int serialNum)
        {
            SOLTADEX.Paint.IWork work = this.DynamicWhiteBoardConnector.CurrentWork;
            SOLTADEX.Paint.Page page = (work == null) ? null : work.CurrentPage;
            // With no work or no current page the trace shows page -1 holding 0 views instead of
            // throwing, and serialNum is only echoed.
            System.Diagnostics.Debug.WriteLine(string.Format("{0}: page {1} changed; current page {2} holds {3} views", this.OwnerID, serialNum, page == null ? -1 : page.PageID, page == null ? 0 : page.ViewCount));
        }

        public string OwnerID { get; set; }

        public DynamicWhiteBoardConnector DynamicWhiteBoardConnector { get; set; }

        /// <summary>
        /// <paramref name="List@string">删除的白板对象列表</param>
        /// </summary>
        public event CbGeneric<string, int, List<string>> ViewChangedPassive;
        public event CbGeneric<string, int, string> ViewRemovedPassive;
        private void OnViewRemovedPassive(int serialNum, string ViewID)
        {

            this.LogCurrPageView(serialNum);
          
        }

        private void OnViewChangedPassive(int serialNum, List<string> ViewIDs)
        {
            this.LogCurrPageView(serialNum);
        }

        public event CbGeneric<string> NeedRefreshPage4Web;

        /// <summary>
        /// 被动失效了。可能是切换了页面，后者撤销了状态。
        /// </summary>
        private void DynamicWhiteBoardConnector_ViewExpiredPassive(int serialNum, string ViewID)
        {
            this.LogCurrPageView(serialNum);
        }
      
        private void DynamicWhiteBoardConnector_PageCreatedPassive(int serialNum, bool currPageChanged)
        {
            this.NeedRefreshPage4Web?.Invoke(this.OwnerID);
        }

        /// <summary>
        /// 删除了页面。
        /// </summary>
        private void DynamicWhiteBoardConnector_PageDeletedPassive(int serialNum, bool currPageChanged)
        {
            this.NeedRefreshPage4Web?.Invoke(this.OwnerID);
        }

        private void DynamicWhiteBoardConnector_NewPagePassive(SOLTADEX.Paint.Page newPage, bool viaHistory)
        {          
            // The new page and the history flag are dropped, so listeners get only the owner ID
            // and must reload the whole page; with no listener the ?. call does nothing.
            this.NeedRefreshPage4Web?.Invoke(this.OwnerID);
        }

    }
}
