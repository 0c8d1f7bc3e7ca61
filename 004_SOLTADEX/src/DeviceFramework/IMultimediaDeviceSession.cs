namespace DeviceFramework
{

    using SOLTADEX.Contracts;

    using System;

    using System.Collections.Generic;

    using SOLTADEX;

    /// <summary>
    /// A device session that is disposable, so whoever creates it must dispose it after Close.
    /// </summary>
    internal interface IMultimediaDeviceSession : IDisposable
    {

        MultimediaDeviceType MultimediaDeviceType
        {
            get;
        }

        [System.Runtime.CompilerServices.SpecialName]
        bool IsOpened();

        [System.Runtime.CompilerServices.SpecialName]
        bool IsStreaming();


        /// <summary>
        /// Guests are keyed by string ID; HasGuest lets callers check before adding or removing.
        /// </summary>
        void AddGuest(string guestID);

        void RemoveGuest(string guestID);

        bool HasGuest(string guestID);

        List<string> GetGuests();

        void HandleData(string sourceID, int informationType, byte[] info);

        /// <summary>
        /// Unlike HandleData, this returns a byte array reply to the sender.
        /// </summary>
        byte[] ReceiveData(string sourceID, int informationType, byte[] info);

        void Open();

        void Close();

        ConnectResponseContract RequestConnection(string requesterID);
    }
}
