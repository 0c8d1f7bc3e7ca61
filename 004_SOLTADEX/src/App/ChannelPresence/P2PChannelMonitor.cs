/*
 * Tracks, per destination user with an open P2P channel, a boolean availability flag and uses it
 * to choose between P2P and server relay when sending. Initialize stores the collaborators,
 * subscribes to the channel open and close events and seeds a flag for each channel returned by
 * D08BNCE8mtf. From then on the open, close and all-closed handlers keep the key set in step with
 * the channels. When a detect span is set, a cycle engine re-evaluates the flags through
 * EngineAction, and the two send methods read them to pick the delivery mode.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ESBasic;
using ESBasic.ObjectManagement.Managers;
using ESBasic.Threading.Engines;
using Messaging;
using SOLTADEX.Communication.Basic;
using xswS22iondK22gmGA4l;
using mHMKGVPI6q96wgYvkRI;
using H83UUZKHwypv9USuJpD;
using dTXUlJiG9nDGrFDGGjr;

namespace App.ChannelPresence
{
    class P2PChannelMonitor : ESBasic.Threading.Engines.IEngineActor
    {
        /// <summary>
        /// Maps a destination user ID to whether its P2P channel is currently judged usable; keys
        /// exist only for channels seen open.
        /// </summary>
        ObjectManager<string, bool> mAccessResultManager = new ObjectManager<string, bool>();
        IDataSender mDataSender;
        IConnectionManager mP2PManager; 
        ClientBase mBandwidthManager;  
        AgileCycleEngine mEventCycleEngine;
        /// <summary>
        /// Must be set through SetDetectSpanInSecs before Initialize, which reads it once to decide
        /// whether to start periodic checks.
        /// </summary>
        int mDetectSpanInSecs;

        public int GetDetectSpanInSecs()
        {
            return mDetectSpanInSecs;
        }

        public void SetDetectSpanInSecs(int detectSpanInSecs)
        {
            mDetectSpanInSecs = detectSpanInSecs;
        }

        public void Initialize(IDataSender dataSender, IConnectionManager p2pManager, ClientBase bandwidthManager) 
        {           
            this.mDataSender = dataSender;
            this.mP2PManager = p2pManager;
            this.mBandwidthManager = bandwidthManager;
            
            mP2PManager.P2PChannelOpened += new CbGeneric<MessageSender>(p2pManager_P2PChannelOpened);
            mP2PManager.P2PChannelClosed += new CbGeneric<MessageSender>(p2pManager_P2PChannelClosed);
            mP2PManager.AllP2PChannelClosed += new CbGeneric(p2pManager_AllP2PChannelClosed);
            var existedChannels = mP2PManager.D08BNCE8mtf();
            foreach (var item in existedChannels.Values)
            {
                bool accessResult = JudgeAvailable(item.DestUserID);
                mAccessResultManager.Add(item.DestUserID, accessResult);
            }
            // With a span of zero or less no cycle engine is created, so flags change only on
            // channel events or through ToggleChannelState.
            bool needTestAccess = this.mDetectSpanInSecs > 0;
            if(needTestAccess)
            {
                this.mEventCycleEngine = new AgileCycleEngine(this);
                mEventCycleEngine.DetectSpanInSecs = this.mDetectSpanInSecs;
                mEventCycleEngine.Start();
            }
           
        }

        public bool EngineAction()
        {
            foreach (String key in mAccessResultManager.GetKeyList())
            {                
                bool ra = JudgeAvailable(key);
                // A close event can remove the key while JudgeAvailable runs; this check keeps
                // such a key from being put back.
                if (mAccessResultManager.Contains(key))
                {
                    mAccessResultManager.Add(key, ra);
                }
            }
            return true;
        }

        private void p2pManager_AllP2PChannelClosed()
        {
            mAccessResultManager.Clear();
        }

        private void p2pManager_P2PChannelClosed(MessageSender channel)
        {
           mAccessResultManager.Remove(channel.DestUserID);
        }

        private void p2pManager_P2PChannelOpened(MessageSender channel)
        {
            bool ra = JudgeAvailable(channel.DestUserID);
            mAccessResultManager.Add(channel.DestUserID, ra);
        }

        /// <summary>
        /// Compares the value from qDJBShLiqhL against the one from UcLBS5pDRXe for the user: 80
        /// against 100 gives true and 120 gives false. Any exception yields false, which routes
        /// that user through server relay.
        /// </summary>
        private bool JudgeAvailable(string key)
        {
            try
            {
                int uploadLimit = this.mBandwidthManager.UcLBS5pDRXe(key);
                int uploadSpeed = mBandwidthManager.qDJBShLiqhL(key);

                bool ra = uploadSpeed <= uploadLimit;
                return ra;
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// Users without a tracked channel are ignored; a manual flip lasts only until the next
        /// EngineAction pass or a channel reopen recomputes it.
        /// </summary>
        public void ToggleChannelState(string userId)
        {
            if (!mAccessResultManager.Contains(userId))
            {
                return;
            }

            bool oldAvailability = mAccessResultManager.Get(userId);
            mAccessResultManager.Add(userId, !oldAvailability);
        }

        public bool GetChannelState(string userId) 
        {
          return mAccessResultManager.Get(userId);
        }

        public bool HasChannelState(string userId) 
        {
          return mAccessResultManager.Contains(userId);
        }

        public void SendMessageWhenIdle(string destUserID, int informationType, byte[] message, bool tryOtherChannelWhenBusy, ActionTypeOnChannelIsBusy queueOrCancelWhenBusy) 
        {
          // A true flag sends over the P2P channel and a false one through server relay; the other
          // arguments pass straight to the sender.
          DeliveryMode sendMode = this.mAccessResultManager.Get(destUserID) ? DeliveryMode.P2PChannel : DeliveryMode.ServerRelay;
          this.mDataSender.Send(destUserID, informationType, message, tryOtherChannelWhenBusy, queueOrCancelWhenBusy, sendMode);
        }

        public void SendDataWhenIdle(string destUserID, int informationType, byte[] blob, int fragmentSize) 
        {
          DeliveryMode sendMode = this.mAccessResultManager.Get(destUserID) ? DeliveryMode.P2PChannel : DeliveryMode.ServerRelay;
          this.mDataSender.SendBlob(destUserID, informationType, blob, fragmentSize, sendMode);
        }
    }
}
