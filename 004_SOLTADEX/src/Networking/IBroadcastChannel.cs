namespace Networking
{

    using ESBasic;

    using SOLTADEX.Communication.Basic;

    using System.Collections.Generic;

    /// <summary>
    /// A broadcast channel that users join, move between and leave, with a switch that enables
    /// broadcasting.
    /// </summary>
    internal interface IBroadcastChannel
    {

        [System.Runtime.CompilerServices.SpecialName]
        void AddPeerJoinedListener(CbGeneric<string, string> value);

        [System.Runtime.CompilerServices.SpecialName]
        void RemovePeerJoinedListener(CbGeneric<string, string> value);

        [System.Runtime.CompilerServices.SpecialName]
        void AddPeerLeftListener(CbGeneric<string, string> value);

        [System.Runtime.CompilerServices.SpecialName]
        void RemovePeerLeftListener(CbGeneric<string, string> value);

        [System.Runtime.CompilerServices.SpecialName]
        void AddChannelOpenedListener(CbGeneric<string> value);

        [System.Runtime.CompilerServices.SpecialName]
        void RemoveChannelOpenedListener(CbGeneric<string> value);

        /// <summary>
        /// Data callbacks carry two string IDs and the payload bytes.
        /// </summary>
        [System.Runtime.CompilerServices.SpecialName]
        void AddDataListener(CbGeneric<string, string, byte[]> value);

        [System.Runtime.CompilerServices.SpecialName]
        void RemoveDataListener(CbGeneric<string, string, byte[]> value);

        [System.Runtime.CompilerServices.SpecialName]
        bool IsBroadcastEnabled();

        /// <summary>
        /// Broadcasting can be turned on or off while the channel stays in use.
        /// </summary>
        [System.Runtime.CompilerServices.SpecialName]
        void SetBroadcastEnabled(bool value);

        void JoinChannel(string userID);

        /// <summary>
        /// Check this before MoveToChannel or JoinChannel to avoid a rejected move.
        /// </summary>
        bool CanJoinChannel(string channelID, string userID);

        void MoveToChannel(string channelID, string userID);

        void LeaveChannel(string userID);

        void DeleteChannel(string channelID);

        List<string> GetChannelMembers(string channelID);

        List<string> GetChannelNames(string channelID);

        /// <summary>
        /// busyAction decides what happens when the channel is busy.
        /// </summary>
        void Broadcast(string targetID, int broadcastType, byte[] content, ActionTypeOnChannelIsBusy busyAction);


        event CbGeneric<string, string, int, byte[]> BroadcastReceived;
    }
}
