namespace ResponseQueues
{

    using System;
    using Callbacks;
    using SOLTADEX.Communication.Basic;

    /// <summary>
    /// Pairs responses with requests by message type and message ID; dispose it to stop the queue.
    /// </summary>
    internal interface IResponseQueue : IDisposable
    {

        void PushResponse(Message response);

        void RegisterCallback(int messageType, int messageID, ResponseCallback callback, object state);

        /// <summary>
        /// Uses the same type and ID key as RegisterCallback.
        /// </summary>
        Message PickupResponse(int messageType, int messageID);


        int ResponseTTL { get; }


        int TimeoutSec { get; }
    }
}
