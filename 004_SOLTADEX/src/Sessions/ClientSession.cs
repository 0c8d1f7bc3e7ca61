/*
 * Holds the state of one remote client connection: its stream, endpoint, login state, user ID,
 * client type and activity flag. The constructor builds a PortWatcher for the remote port, and
 * messages it delivers reach the caller's callback paired with this session. A total pending count
 * and per-user counts are changed under one lock and compared with the configured maximum to
 * report a backlog. Subclasses can override DecodeFrame and SplitFrames, whose base versions leave
 * data unchanged and return it as a single frame. Authenticate records the user ID and moves the
 * login state to Online, which VerifyUser then checks against.
 */
using ESBasic;
using ESBasic.ObjectManagement.Managers;
using SOLTADEX.Communication.Basic;
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Runtime.CompilerServices;
using System.Threading;
using Networking;
namespace Sessions
{
    internal abstract class ClientSession : AsyncOperation
    {
        /// <summary>
        /// Raised atomically by MessageReceived and only tested against zero by GetHasMessages.
        /// </summary>
        private long receivedCount;

        /// <summary>
        /// Backlog threshold; a negative value turns the backlog check off entirely.
        /// </summary>
        private int maxPendingCount;

        private CbGeneric<AsyncOperation, Message> messageCallback;

        /// <summary>
        /// Per-user pending counts, changed only inside the locker-guarded increment and decrement
        /// methods.
        /// </summary>
        private ObjectManager<string, int> userCounts;

        private PortWatcher portWatcher;

        private DateTime lastActive;

        private bool isActive;

        private Stream stream;

        private ConnectionStatus.MessageKind loginState;

        private IPEndPoint remoteEndPoint;

        private string userID;

        private int pendingCount;

        private ClientType clientType;

        /// <summary>
        /// Serializes the read-modify-write steps on pendingCount and userCounts so concurrent
        /// increments and decrements don't lose updates.
        /// </summary>
        private object locker;

        [MethodImpl(MethodImplOptions.NoInlining)]
        public ClientSession(Stream networkStream, IPEndPoint endPoint, CbGeneric<AsyncOperation, Message> callback, int maxPending)
        {
            receivedCount = 0L;
            userCounts = new ObjectManager<string, int>();
            lastActive = DateTime.Now;
            isActive = false;
            stream = null;
            // Sessions start as Authenticationing and switch to Online only through Authenticate.
            loginState = ConnectionStatus.MessageKind.Authenticationing;
            pendingCount = 0;
            clientType = ClientType.DotNET;
            locker = new object();
            stream = networkStream;
            remoteEndPoint = endPoint;
            messageCallback = callback;
            maxPendingCount = maxPending;
            // endPoint must be non-null here because its Port is read; routing through OnMessage
            // attaches this session to every delivered message.
            portWatcher = new PortWatcher(new CbGeneric<Message>(OnMessage), endPoint.Port);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void OnMessage(Message message)
        {
            messageCallback.Invoke(this, message);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        [SpecialName]
        public PortWatcher GetPortWatcher()
        {
            return portWatcher;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        [SpecialName]
        public bool GetHasMessages()
        {
            return receivedCount > 0;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void MessageReceived()
        {
            Interlocked.Increment(ref receivedCount);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        [SpecialName]
        public DateTime GetLastActive()
        {
            return lastActive;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        [SpecialName]
        public bool GetIsActive()
        {
            return isActive;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        [SpecialName]
        public void SetIsActive(bool value)
        {
            isActive = value;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        [SpecialName]
        public Stream GetStream()
        {
            return stream;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        [SpecialName]
        public void SetStream(Stream value)
        {
            stream = value;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        [SpecialName]
        public ConnectionStatus.MessageKind GetLoginState()
        {
            return loginState;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        [SpecialName]
        public void SetLoginState(ConnectionStatus.MessageKind value)
        {
            loginState = value;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        [SpecialName]
        public IPEndPoint GetRemoteEndPoint()
        {
            return remoteEndPoint;
        }

        public string UserID
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get
            {
                return userID;
            }
        }

        /// <summary>
        /// Base version leaves the buffer untouched; an override may replace it through the ref
        /// parameter.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public virtual void DecodeFrame(ref byte[] data)
        {
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public virtual List<byte[]> SplitFrames(byte[] data)
        {
            // Without an override, the whole buffer counts as exactly one frame.
            List<byte[]> list = new List<byte[]>();
            list.Add(data);
            return list;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void Authenticate(string id)
        {
            userID = id;
            loginState = ConnectionStatus.MessageKind.Online;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public bool VerifyUser(string id)
        {
            // Before Authenticate sets an ID, any id is accepted; afterwards only an exact ordinal
            // string match passes.
            if (userID == null)
            {
                return true;
            }
            return userID == id;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        [SpecialName]
        public int GetPendingCount()
        {
            return pendingCount;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        [SpecialName]
        public ClientType GetClientType()
        {
            return clientType;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        [SpecialName]
        public void SetClientType(ClientType value)
        {
            clientType = value;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void IncrementUserCount(string user)
        {
            lock (locker)
            {
                // The total is raised on every call, including a null user; only non-null users
                // also get a per-user entry.
                pendingCount++;
                if (user != null)
                {
                    // The Get, increment and Add sequence stays atomic with respect to
                    // DecrementUserCount because both run under locker.
                    int count = userCounts.Get(user);
                    count++;
                    userCounts.Add(user, count);
                }
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void DecrementUserCount(string user)
        {
            lock (locker)
            {
                pendingCount--;
                // Clamping keeps an unmatched decrement from driving the total below zero.
                if (pendingCount < 0)
                {
                    pendingCount = 0;
                }
                if (user != null)
                {
                    int count = userCounts.Get(user);
                    count--;
                    // Per-user counts are clamped the same way, so a user never holds a negative
                    // count.
                    if (count < 0)
                    {
                        count = 0;
                    }
                    userCounts.Add(user, count);
                }
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public int GetUserCount(string user)
        {
            // A null user yields the overall total rather than a per-user entry; this read is not
            // taken under locker.
            if (user == null)
            {
                return pendingCount;
            }
            return userCounts.Get(user);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        [SpecialName]
        public bool GetIsBacklogExceeded()
        {
            // A negative maximum means no limit, so the backlog is never reported as exceeded.
            if (maxPendingCount < 0)
            {
                return false;
            }
            // The comparison is strict: with a maximum of 5, a pending count of 5 returns false
            // and 6 returns true.
            return pendingCount > maxPendingCount;
        }
    }
}
