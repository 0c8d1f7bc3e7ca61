using SOLTADEX.Communication.Basic.Server.UserManagement;
using esbasic = ESBasic;
using Protocol;
using SOLTADEX.Communication.Basic;
using System.Net;

namespace Notifications
{
    /// <summary>
    /// Each notification uses a paired Add and Remove method instead of an event; logout handlers
    /// receive the same AckBatch type that NotifyPeer sends.
    /// </summary>
    interface ConnectionLock
    {
        void AddLoginHandler(esbasic.CbGeneric<System.Net.IPEndPoint, string> handler);
        void RemoveLoginHandler(esbasic.CbGeneric<System.Net.IPEndPoint, string> handler);
        void AddLogoutHandler(esbasic.CbGeneric<System.Net.IPEndPoint, AckBatch> handler);
        void RemoveLogoutHandler(esbasic.CbGeneric<System.Net.IPEndPoint, AckBatch> handler);
        void AddConnectHandler(esbasic.CbGeneric<System.Net.IPEndPoint> handler);
        void RemoveConnectHandler(esbasic.CbGeneric<System.Net.IPEndPoint> handler);
        /// <summary>
        /// Address handlers get a host string and a ushort port, the same shape as ConnectTo's
        /// parameters.
        /// </summary>
        void AddAddressHandler(esbasic.CbGeneric<System.Net.IPEndPoint, string, ushort> handler);
        void RemoveAddressHandler(esbasic.CbGeneric<System.Net.IPEndPoint, string, ushort> handler);

        void SendToPeer(string id, AgileIPE address, string info);
        void NotifyPeer(IPEndPoint endPoint, AckBatch batch);
        void ConnectTo(string host, ushort port);
        void Exit(string reason);
    }
}
