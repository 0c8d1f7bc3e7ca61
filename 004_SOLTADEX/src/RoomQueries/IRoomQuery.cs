namespace RoomQueries
{

    using System.Collections.Generic;

    /// <summary>
    /// Looks up the members of a room by its string ID.
    /// </summary>
    internal interface IRoomQuery
    {

        List<string> GetRoomMembers(string roomID);
    }
}
