using System;
using ESBasic;

namespace SOLTADEX.Passive
{
    /// <summary>
    /// Connection from the local user to one remote owner's device.
    /// </summary>
    public interface IMultimediaConnector : IDisposable
    {
        string OwnerID { get; }

        bool Connected { get; }

        bool IsDisposed { get; }

        bool AutoReconnect { get; set; }

        MultimediaDeviceType MultimediaDeviceType { get; }

        void SetMultimediaManager(IMultimediaManager mgr);

        /// <summary>
        /// Starts the connection; the outcome arrives later through ConnectEnded.
        /// </summary>
        void BeginConnect(string destUserID);

        void Disconnect();

        int GetChannelQuality();

        /// <summary>
        /// Raised with the owner ID and the connection result.
        /// </summary>
        event CbGeneric<string, ConnectResult> ConnectEnded;

        event CbGeneric<string, ConnectorDisconnectedType> Disconnected;

        event CbGeneric<string> AutoReconnectStart;

        event CbGeneric<string> AutoReconnectSucceed;

        /// <summary>
        /// Raised once automatic reconnection gives up, together with the reason.
        /// </summary>
        event CbGeneric<string, ConnectResult> AutoReconnectFailed;
    }
}
