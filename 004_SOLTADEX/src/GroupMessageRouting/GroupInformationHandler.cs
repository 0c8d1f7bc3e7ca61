using System;
using System.Collections.Generic;
using PropertySerialization;
using ESBasic.ObjectManagement.Managers;
using PaintWorkSync;
using SOLTADEX.Paint;
using Networking;
using Abstractions;
using System.Runtime.CompilerServices;
using InformationHandling;

namespace GroupMessageRouting
{
    class GroupInformationHandler : IRequestHandler, IConnectionHost
    {
        private int m_messageType;
        private SafeDictionary<string, WorkBroadcaster> m_dicWorkers;

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void SubscribeToBroadcasts(IBroadcastChannel handler)
        {
            handler.BroadcastReceived += OnBroadcastReceived;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        void OnBroadcastReceived(string format, string sourceID, int messageType, byte[] content)
        {
            // Broadcasts are keyed by the sender's ID, so a source with no registered group is
            // ignored.
            WorkBroadcaster worker = m_dicWorkers.Get(sourceID);

            if (worker != null)
            {
                worker.HandleMessage(format, messageType, content);
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void AddGroup(String context, WorkBroadcaster worker)
        {
            // A worker must be registered under its group ID before that group's messages can
            // reach it.
            m_dicWorkers.Add(context, worker);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void RemoveGroup(string context)
        {
            m_dicWorkers.Remove(context);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public bool CanHandle(int messageType)
        {
            return m_messageType == messageType;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void HandleInformation(string sourceEndpoint, int messageType, byte[] toDecode)
        {
            // Guards callers that skip CanHandle, so content of another type is never decoded as a
            // ResponseWorkContract.
            if (messageType != m_messageType)
            {
                return;
            }

            // Decoding only reads the group ID; the worker still receives the original undecoded
            // bytes.
            ResponseWorkContract resCmd = Serializer.GetInstance().Deserialize<ResponseWorkContract>(toDecode, 0);

            if (resCmd.GroupID == null)
            {
                int sessionCount = m_dicWorkers.Count;
                if (sessionCount == 1)
                {
                    // With no group ID, the response is delivered only when exactly one worker is
                    // registered; with zero or several it is dropped, since the owner cannot be
                    // told apart.
                    m_dicWorkers.GetAll()[0].HandleMessage(sourceEndpoint, messageType, toDecode);
                }
                return;
            }

            // Responses naming an unregistered group are dropped without error.
            WorkBroadcaster worker = m_dicWorkers.Get(resCmd.GroupID);
            if (worker != null)
            {
                worker.HandleMessage(sourceEndpoint, messageType, toDecode);
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public byte[] HandleQuery(string sourceEndpoint, int messageType, byte[] toDecode)
        {
            // Queries always get a null reply; this handler only consumes one-way information.
            return null;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static bool IsAvailable() => true;

        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static bool IsUnavailable() => false;
    }
}
