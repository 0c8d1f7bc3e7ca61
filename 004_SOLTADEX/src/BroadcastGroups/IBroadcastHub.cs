namespace BroadcastGroups
{

    using ESBasic;

    using System.Collections.Generic;

    /// <summary>
    /// Hub for broadcast groups: connection and peer callbacks, room notices, errors and group
    /// management.
    /// </summary>
    internal interface IBroadcastHub
    {

        [System.Runtime.CompilerServices.SpecialName]
        void AddConnectedListener(CbGeneric<string> value);

        [System.Runtime.CompilerServices.SpecialName]
        void RemoveConnectedListener(CbGeneric<string> value);

        [System.Runtime.CompilerServices.SpecialName]
        void AddDisconnectedListener(CbGeneric<string> value);

        [System.Runtime.CompilerServices.SpecialName]
        void RemoveDisconnectedListener(CbGeneric<string> value);

        /// <summary>
        /// The peer join and leave callbacks carry two strings each.
        /// </summary>
        [System.Runtime.CompilerServices.SpecialName]
        void AddPeerJoinedListener(CbGeneric<string, string> value);

        [System.Runtime.CompilerServices.SpecialName]
        void RemovePeerJoinedListener(CbGeneric<string, string> value);

        [System.Runtime.CompilerServices.SpecialName]
        void AddPeerLeftListener(CbGeneric<string, string> value);

        [System.Runtime.CompilerServices.SpecialName]
        void RemovePeerLeftListener(CbGeneric<string, string> value);

        /// <summary>
        /// Room callbacks carry a string, a list of member IDs and a second string.
        /// </summary>
        [System.Runtime.CompilerServices.SpecialName]
        void AddRoomMessageListener(CbGeneric<string, List<string>, string> value);

        [System.Runtime.CompilerServices.SpecialName]
        void RemoveRoomMessageListener(CbGeneric<string, List<string>, string> value);

        [System.Runtime.CompilerServices.SpecialName]
        void AddRoomUpdateListener(CbGeneric<string, List<string>, string> value);

        [System.Runtime.CompilerServices.SpecialName]
        void RemoveRoomUpdateListener(CbGeneric<string, List<string>, string> value);

        /// <summary>
        /// Error callbacks carry three strings.
        /// </summary>
        [System.Runtime.CompilerServices.SpecialName]
        void AddErrorListener(CbGeneric<string, string, string> value);

        [System.Runtime.CompilerServices.SpecialName]
        void RemoveErrorListener(CbGeneric<string, string, string> value);


        /// <summary>
        /// Delivers two string IDs, an int broadcast type, the content bytes and a tag string.
        /// </summary>
        event CbGeneric<string, string, int, byte[], string> BroadcastReceived;

        /// <summary>
        /// broadcastType and tag are delivered through BroadcastReceived alongside the content.
        /// </summary>
        void Broadcast(string groupID, int broadcastType, byte[] content, string tag);

        void JoinBroadcastGroup(string groupID, List<string> members);

        void LeaveBroadcastGroup(string groupID, List<string> members);

        List<string> GetGroupMembers(string groupID);

        List<string> GetJoinedGroups(string userID);

        List<string> GetAllGroups();

        void SetGroupMuted(string groupID, bool muted);

        /// <summary>
        /// Unlike Join and Leave, this sets the whole member list at once.
        /// </summary>
        void SetGroupMembers(string groupID, List<string> members);

        void RenameGroup(string groupID, string newName);
    }
}
