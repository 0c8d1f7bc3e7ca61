using System.Runtime.CompilerServices;

namespace SOLTADEX.Passive
{
    /// <summary>
    /// 访问控制器的默认实现。这是允许所有的访问。
    /// </summary>
    public class DefaultAccessController : IAccessController
    {
        /// <summary>
        /// Grants every guest access to every device type.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public bool AllowAccess(string guestID, MultimediaDeviceType type)
        {
            return true;
        }
    }
}
