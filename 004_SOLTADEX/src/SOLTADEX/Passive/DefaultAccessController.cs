namespace SOLTADEX.Passive
{
    /// <summary>
    /// 默认的授权控制器，所有的Guest 都有权限。
    /// </summary>
    public class DefaultAccessController : IAccessController
    {
        /// <summary>
        /// 当GuestID请求推送多媒体方面的数据时，是否允许。
        /// </summary>
        /// <param name="guestID">Guest的唯一标识。</param>
        /// <param name="type">希望进行推送的设备类型。</param>
        /// <returns>总是返回true。</returns>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public bool AllowAccess(string guestID, MultimediaDeviceType type)
        {
            // Grants every request regardless of guestID or type, including null or empty IDs.
            return true;
        }
    }
}
