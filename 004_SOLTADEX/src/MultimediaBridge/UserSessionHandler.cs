namespace MultimediaBridge
{
    /// <summary>
    /// What the web session (RemoteControl.ClientSession) tells the web service
    /// (MultimediaBridge.SoltadexWebService): a page's message for the application, and the user
    /// logging on to or off the server.
    /// </summary>
    internal interface UserSessionHandler
    {
        void RaiseJsMessageReceived(int clientID, string message);

        void RaiseServerLoggedIn(string user);

        void RaiseServerLoggedOut(string user);
    }
}
