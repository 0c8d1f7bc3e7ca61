namespace SOLTADEX.Communication.Plus.Application.DynamicGroup
{
    /// <summary>
    /// 群友离线的协议。
    /// </summary>
    public class GroupmateOfflineContract
    {
        /// <summary>
        /// 群友ID。
        /// </summary>
        public string UserID { get; set; }

        /// <summary>
        /// 离线的时候是否退出群组。
        /// </summary>
        public bool QuitGroupWhenOffline { get; set; }
    }
}
