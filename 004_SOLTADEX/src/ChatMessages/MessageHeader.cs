namespace SOLTADEX.Communication.Basic
{

    using SOLTADEX.Communication.Basic;

    using System;

    /// <summary>
    /// Chat message header fields; being ICloneable, it can be copied before changing routing
    /// fields.
    /// </summary>
    internal interface MessageHeader : ICloneable
    {

        string UserID { get; set; }

        string DestUserID { get; set; }

        [System.Runtime.CompilerServices.SpecialName]
        ClientType GetClientType();

        [System.Runtime.CompilerServices.SpecialName]
        void SetClientType(ClientType clientType);

        /// <summary>
        /// Type and ID together form the key that response queues match on.
        /// </summary>
        int MessageType { get; set; }

        int MessageID { get; set; }
    }
}
