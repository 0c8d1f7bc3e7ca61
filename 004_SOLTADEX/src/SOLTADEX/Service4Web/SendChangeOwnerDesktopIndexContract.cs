/*
 * Carries a presenter's request to switch desktops: who asks and which desktop index to show.
 */
namespace SOLTADEX.Service4Web
{
    public class SendChangeOwnerDesktopIndexContract : IBaseContract
    {
        /// <summary>
        /// 发起者ID
        /// </summary>
        public string OwnerID { get; set; }
        /// <summary>
        /// 桌面的索引号，0为主桌面。
        /// </summary>
        public int DesktopIndex { get; set; }
    }
}
