using System.Collections.Generic;
using ESBasic;

namespace SOLTADEX.Server
{
    /// <summary>
    /// Lets the server narrow which guests receive data from an owner.
    /// </summary>
    public interface IGuestFilter
    {
        /// <summary>
        /// Returns the subset of guests who should get a broadcast.
        /// </summary>
        List<string> Filter4Broadcast(MultimediaDeviceType type, string ownerID, List<string> guestList);

        /// <summary>
        /// Decides for a single guest whether it is allowed.
        /// </summary>
        bool Filter(MultimediaDeviceType type, string ownerID, string guestID);
    }
}
