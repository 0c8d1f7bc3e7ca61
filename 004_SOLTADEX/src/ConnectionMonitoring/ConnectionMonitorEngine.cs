using System;
using System.Threading;
using System.Runtime.CompilerServices;
using ESBasic.Threading.Engines;
using ESBasic;
using gYn0hGWYmZSDuWfkCS3;
using System.Collections.Generic;
using System.Net;
using ESBasic.ObjectManagement.Managers;
using oGXuDFfCHIkr5TQCFZU;
using SessionState;

namespace ConnectionMonitoring
{
	/// <summary>
    /// 会话的监视器。定时检查各会话的最后活动时间，超时的会话通过回调通知。
    /// </summary>
    internal sealed class ConnectionMonitorEngine : BaseCycleEngine
    {
        private ConnectionListener listener;
		private IObjectManager<IPEndPoint, ClientSession> sessionManager;
		private CbSimpleInt sessionCountChanged;
        private CbGeneric<ClientSession> sessionTimedOut;
        private int spanInSecs;

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void AddStopHandler(CbSimpleInt handler)
        {
            // Lock-free add: combine onto a snapshot and store it only if the field still holds
            // that snapshot, otherwise retry with what another thread stored, so concurrent adds
            // are never lost.
            CbSimpleInt comparand, previous = this.sessionCountChanged;
            do
            {
                comparand = previous;
                CbSimpleInt value = (CbSimpleInt)Delegate.Combine(comparand, handler);
                previous = Interlocked.CompareExchange(ref this.sessionCountChanged, value, comparand);
            }
            while (previous != comparand);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void RemoveStopHandler(CbSimpleInt handler)
        {
            // Same compare-and-swap retry as adding. Removing a handler that was never added
            // leaves the list unchanged.
            CbSimpleInt comparand, previous = this.sessionCountChanged;
            do
            {
                comparand = previous;
                CbSimpleInt value = (CbSimpleInt)Delegate.Remove(comparand, handler);
                previous = Interlocked.CompareExchange(ref this.sessionCountChanged, value, comparand);
            }
            while (previous != comparand);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void AddSessionHandler(CbGeneric<ClientSession> handler)
        {
            // Same lock-free retry, applied to the timeout callback list.
            CbGeneric<ClientSession> comparand, previous = this.sessionTimedOut;
            do
            {
                comparand = previous;
                CbGeneric<ClientSession> value = (CbGeneric<ClientSession>)Delegate.Combine(comparand, handler);
                previous = Interlocked.CompareExchange(ref this.sessionTimedOut, value, comparand);
            }
            while (previous != comparand);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void RemoveSessionHandler(CbGeneric<ClientSession> handler)
        {
            CbGeneric<ClientSession> comparand, previous = this.sessionTimedOut;
            do
            {
                comparand = previous;
                CbGeneric<ClientSession> value = (CbGeneric<ClientSession>)Delegate.Remove(comparand, handler);
                previous = Interlocked.CompareExchange(ref this.sessionTimedOut, value, comparand);
            }
            while (previous != comparand);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public int GetSpanInSecs()
        {
            return this.spanInSecs;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void SetSpanInSecs(int value)
        {
            this.spanInSecs = value;
        }

		#region 主过程

		[MethodImpl(MethodImplOptions.NoInlining)]
		public void StartMonitoring()
		{
			// A span of zero or less disables idle checks. The cycle engine is not started, but
			// listening still begins.
			if (this.spanInSecs > 0)
			{
				// Detection runs every second, so timeouts are found with roughly one-second
				// granularity.
				base.DetectSpanInSecs = 1;
				base.Start();
			}
			this.listener.StartListening();
		}

        [MethodImpl(MethodImplOptions.NoInlining)]
        protected override bool DoDetect()
        {
            this.CheckOneTime();
			// Returning true keeps the cycle running.
			return true;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void CheckOneTime()
        {
            // Rechecked on every cycle because the span can be changed after monitoring starts.
            if (this.spanInSecs <= 0)
            {
                return;
            }
            // Timed-out sessions are collected first and reported after the scan, so callbacks run
            // outside the enumeration even if they remove sessions.
            List<ClientSession> list = new List<ClientSession>();
            DateTime now = DateTime.Now;
            foreach (ClientSession item in this.sessionManager.GetAll())
            {
                // Busy sessions are never reported, however long they have been idle.
                if (item.HasStatus() && item.GetStatus() == SessionStatus.Busy)
                {
                    continue;
                }
                // The comparison is inclusive. With a span of 30 and a last activity at 10:00:00,
                // the session is reported from 10:00:30 on.
                if ((now - item.GetLastActiveTime()).TotalSeconds >= this.spanInSecs)
                {
                    list.Add(item);
                }
            }
            foreach (ClientSession item2 in list)
            {
                this.sessionTimedOut(item2);
            }
        }

		#endregion 主过程

        [MethodImpl(MethodImplOptions.NoInlining)]
        public int AddSession(ClientSession socketSession)
        {
			this.sessionManager.Add(socketSession.GetRemoteEndPoint(), socketSession);
			this.sessionCountChanged(this.GetSessionCount());
            bool overLimit = !this.listener.IsUnrestricted() && this.sessionManager.Count > socketSession.GetLastActiveTime().Day + 31;
            if (overLimit)
            {
                socketSession.SetOverLimit(true);
            }
            return this.sessionManager.Count;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public IList<IPEndPoint> GetEndPoints()
        {
            return this.sessionManager.GetKeyList();
        }
        
		[MethodImpl(MethodImplOptions.NoInlining)]
		public void CloseAllSessions()
        {
            // Every stream is closed before the map is cleared. Handlers then get a single count
            // notification afterwards, not one per session.
            foreach (ClientSession item in this.sessionManager.GetAll())
            {
                item.GetStream().Close();
                item.GetStream().Dispose();
            }
            this.sessionManager.Clear();
			this.sessionCountChanged(this.GetSessionCount());
		}

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void RemoveSession(IPEndPoint key)
        {
            // The new count is reported even when the key was not present.
            this.sessionManager.Remove(key);
			this.sessionCountChanged(this.GetSessionCount());
        }

		[MethodImpl(MethodImplOptions.NoInlining)]
		public int GetSessionCount()
        {
            return this.sessionManager.Count;
        }

		[MethodImpl(MethodImplOptions.NoInlining)]
		public ClientSession GetSession(IPEndPoint key)
        {
            return this.sessionManager.Get(key);
        }

		[MethodImpl(MethodImplOptions.NoInlining)]
		public void StopMonitoring()
        {
            base.Stop();
            this.listener.StopListening();
        }
    }
}
