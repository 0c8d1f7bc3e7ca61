namespace UserRegistry
{

    using System.Collections.Generic;

    /// <summary>
    /// Looks users up by keyword and registers them by ID.
    /// </summary>
    internal interface IUserRegistry
    {

        List<string> FindUsers(string keyword);

        List<string> GetOnlineUsers(string keyword);

        void RegisterUser(string userID);
    }
}
