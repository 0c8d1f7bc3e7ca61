/*
 * Implements IConnectionManager as pairs of add and remove methods over four delegate fields, one
 * for each kind of event. Handlers are added by delegate combination and taken out by removal. The
 * operation methods return at once without touching those fields, so calls can come in any order.
 */
using System.Net;
using ESBasic;
using SOLTADEX.Communication.Basic;
using IdListMessages;
using YLSoEOnhZ5DVvHhsRUV;

namespace Networking
{
    internal class ConnectionServer2 : IConnectionManager
    {
        private CbGeneric<IPEndPoint, string> errorHandler;
        private CbGeneric<IPEndPoint, IdListPacket> clientConnectedHandler;
        private CbGeneric<IPEndPoint> clientDisconnectedHandler;
        private CbGeneric<IPEndPoint, string, ushort> messageHandler;

        public void AddErrorHandler(CbGeneric<IPEndPoint, string> handler)
        {
            // Combining onto a null field gives the handler itself. Adding the same handler twice
            // registers it twice.
            this.errorHandler += handler;
        }

        public void RemoveErrorHandler(CbGeneric<IPEndPoint, string> handler)
        {
            // Removal takes out only the last matching registration. Removing a handler that was
            // never added leaves the field unchanged, and removing the only one sets the field
            // back to null.
            this.errorHandler -= handler;
        }

        public void AddClientConnectedHandler(CbGeneric<IPEndPoint, IdListPacket> handler)
        {
            this.clientConnectedHandler += handler;
        }

        public void RemoveClientConnectedHandler(CbGeneric<IPEndPoint, IdListPacket> handler)
        {
            this.clientConnectedHandler -= handler;
        }

        public void OnClientConnected(IPEndPoint endPoint, IdListPacket packet)
        {
        }

        public void ForwardToPeer(string id, AgileIPE address, string data)
        {
        }

        public void AddClientDisconnectedHandler(CbGeneric<IPEndPoint> handler)
        {
            this.clientDisconnectedHandler += handler;
        }

        public void RemoveClientDisconnectedHandler(CbGeneric<IPEndPoint> handler)
        {
            this.clientDisconnectedHandler -= handler;
        }

        public void Exit(string reason)
        {
        }

        public void AddMessageHandler(CbGeneric<IPEndPoint, string, ushort> handler)
        {
            this.messageHandler += handler;
        }

        public void RemoveMessageHandler(CbGeneric<IPEndPoint, string, ushort> handler)
        {
            this.messageHandler -= handler;
        }

        public void NotifyPortChanged(string id, ushort port)
        {
        }
    }
}
