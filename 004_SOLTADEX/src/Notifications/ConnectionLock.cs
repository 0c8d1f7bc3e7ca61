/*
 * Peer notification contract: callers add and remove handlers for login (endpoint, string), logout
 * (endpoint, AckBatch), connect (endpoint only) and address (endpoint, string, ushort) events, and
 * act by sending info to a peer, notifying an endpoint with a batch, connecting to a host and
 * port, or exiting with a reason.
 */
using SOLTADEX.Communication.Basic.Server.UserManagement;
using Protocol;
using SOLTADEX.Communication.Basic;
using System.Net;

namespace Notifications
{
    interface ConnectionLock
    {
        void AddLoginHandler(ESBasic.CbGeneric<System.Net.IPEndPoint, string> handler);
        void RemoveLoginHandler(ESBasic.CbGeneric<System.Net.IPEndPoint, string> handler);
        void AddLogoutHandler(ESBasic.CbGeneric<System.Net.IPEndPoint, AckBatch> handler);
        void RemoveLogoutHandler(ESBasic.CbGeneric<System.Net.IPEndPoint, AckBatch> handler);
        void AddConnectHandler(ESBasic.CbGeneric<System.Net.IPEndPoint> handler);
        void RemoveConnectHandler(ESBasic.CbGeneric<System.Net.IPEndPoint> handler);
        /// <summary>
        /// The address handler's ushort matches the port type that ConnectTo takes.
        /// </summary>
        void AddAddressHandler(ESBasic.CbGeneric<System.Net.IPEndPoint, string, ushort> handler);
        void RemoveAddressHandler(ESBasic.CbGeneric<System.Net.IPEndPoint, string, ushort> handler);

        void SendToPeer(string id, AgileIPE address, string info);
        void NotifyPeer(IPEndPoint endPoint, AckBatch batch);
        void ConnectTo(string host, ushort port);
        void Exit(string reason);
    }
}
