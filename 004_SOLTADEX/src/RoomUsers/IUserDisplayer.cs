namespace RoomUsers
{
    /// <summary>
    /// Message traffic is reported per user with an int size.
    /// </summary>
    internal interface IUserDisplayer
    {
        void ClearAll();
        void AddUser(string userID, SOLTADEX.Communication.Basic.ClientType clientType, string tag);
        void OnMessageSent(string userID, int size);
        void OnMessageReceived(string userID, int size);
        void RemoveUser(string userID, string tag);

    }
}
