using System.Collections.Generic;
using System.Net;
using ESBasic;

namespace Connections
{
    /// <summary>
    /// The connections of a TcpServerBase by remote end point; the count-changed handlers hear every
    /// add and remove once listening has started.
    /// </summary>
    internal class ConnectionManager
    {
        private readonly Dictionary<IPEndPoint, TcpServerHost.ClientConnection> sessions = new Dictionary<IPEndPoint, TcpServerHost.ClientConnection>();
        private CbGeneric<int> countChanged;
        private volatile bool listening;

        public void AddCountChangedHandler(CbGeneric<int> handler)
        {
            this.countChanged += handler;
        }

        public void StartListening()
        {
            this.listening = true;
        }

        public int GetSessionCount()
        {
            lock (this.sessions)
            {
                return this.sessions.Count;
            }
        }

        public void AddSession(TcpServerHost.ClientConnection connection)
        {
            int count;
            lock (this.sessions)
            {
                this.sessions[connection.GetRemoteEndPoint()] = connection;
                count = this.sessions.Count;
            }
            this.RaiseCountChanged(count);
        }

        public void RemoveSession(IPEndPoint endPoint)
        {
            int count;
            lock (this.sessions)
            {
                if (!this.sessions.Remove(endPoint))
                {
                    return;
                }
                count = this.sessions.Count;
            }
            this.RaiseCountChanged(count);
        }

        public TcpServerHost.ClientConnection GetSession(IPEndPoint endPoint)
        {
            lock (this.sessions)
            {
                TcpServerHost.ClientConnection connection;
                return this.sessions.TryGetValue(endPoint, out connection) ? connection : null;
            }
        }

        public bool ContainsSession(IPEndPoint endPoint)
        {
            lock (this.sessions)
            {
                return this.sessions.ContainsKey(endPoint);
            }
        }

        public List<IPEndPoint> GetEndPoints()
        {
            lock (this.sessions)
            {
                return new List<IPEndPoint>(this.sessions.Keys);
            }
        }

        /// <summary>
        /// Closes every connection's stream and forgets them all.
        /// </summary>
        public void CloseAll()
        {
            List<TcpServerHost.ClientConnection> all;
            lock (this.sessions)
            {
                all = new List<TcpServerHost.ClientConnection>(this.sessions.Values);
                this.sessions.Clear();
            }
            foreach (TcpServerHost.ClientConnection connection in all)
            {
                connection.SetClosed(true);
                connection.GetStream().Close();
            }
            if (all.Count > 0)
            {
                this.RaiseCountChanged(0);
            }
        }

        private void RaiseCountChanged(int count)
        {
            CbGeneric<int> handler = this.countChanged;
            if (this.listening && handler != null)
            {
                handler(count);
            }
        }
    }
}
