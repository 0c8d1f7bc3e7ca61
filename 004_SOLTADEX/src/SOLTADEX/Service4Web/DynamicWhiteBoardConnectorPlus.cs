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
        /// Sole argument of NeedRefreshPage4Web, telling subscribers whose whiteboard changed; if
        /// it is never set, they receive null.
        /// </summary>
        public string OwnerID { get; set; }

        public DynamicWhiteBoardConnector DynamicWhiteBoardConnector { get; set; }

        /// <summary>
        /// <paramref name="List@string">删除的白板对象列表</param>
        /// </summary>
        public event CbGeneric<string, int, List<string>> ViewChangedPassive;
        public event CbGeneric<string, int, string> ViewRemovedPassive;
        /// <summary>
        /// View-level changes only record the current page view and raise no refresh for web
        /// clients.
        /// </summary>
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
            // Page-level changes all raise the same refresh with OwnerID; the null-conditional
            // call skips it when nobody has subscribed.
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
            this.NeedRefreshPage4Web?.Invoke(this.OwnerID);
        }

    }
}
