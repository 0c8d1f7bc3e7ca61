namespace RemoteSessions
{

    using ESBasic;

    using System.Collections.Generic;

    using InformationHandling;

    /// <summary>
    /// A remote session that is both a ChatHost and a messaging connection.
    /// </summary>
    internal interface IRemoteSession : ChatHost, IMessagingConnection
    {

        [System.Runtime.CompilerServices.SpecialName]
        void AddSessionListener(CbGeneric value);

        [System.Runtime.CompilerServices.SpecialName]
        void RemoveSessionListener(CbGeneric value);

        [System.Runtime.CompilerServices.SpecialName]
        void AddTimeoutListener(CbGeneric value);

        [System.Runtime.CompilerServices.SpecialName]
        void RemoveTimeoutListener(CbGeneric value);

        /// <summary>
        /// The handler set here receives the session's information traffic.
        /// </summary>
        [System.Runtime.CompilerServices.SpecialName]
        void SetInformationHandler(IInformationHandler value);

        [System.Runtime.CompilerServices.SpecialName]
        bool IsSessionActive();

        void JoinSession(string sessionID);

        List<string> GetSessionMembers();

        /// <summary>
        /// Sends to one member; informationType tells the receiver how to read info.
        /// </summary>
        void SendSessionData(string memberID, int informationType, byte[] info);

        /// <summary>
        /// Returns a token for the given user.
        /// </summary>
        string GetSessionToken(string userID);
    }
}
