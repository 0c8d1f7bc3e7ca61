using System;
using System.Collections.Generic;
using System.Threading;
using System.Diagnostics;

using SOLTADEX;
using SOLTADEX.Passive;
using SOLTADEX.Passive.ShortMessages;

using ESBasic;
using System.Runtime.CompilerServices;

using AudioPlayback;
using Audio.Capture;
using Conferencing.Client;
using Policies;
using Resources;

namespace AudioCapture
{
	/// <summary>
	/// Records microphone audio into a list of blocks between StartCapture and StopCapture, sends
	/// finished messages through the meeting client, and exposes a player for received messages.
	/// </summary>
	internal class ShortMessageController : IAudioMessageController, IDisposable
	{
        /// <summary>
        /// Records the engine's encoded frames one by one, at most maxBlockCount of them a message,
        /// and raises the messages the meeting client receives.
        /// </summary>
        public ShortMessageController(AudioSessionManager captureSessionManager, MeetingClient meetingClient, int maxBlockCount)
        {
            this.m_CaptureSessionManager = captureSessionManager;
            this.m_MeetingClient = meetingClient;
            this.m_MaxBlockCount = maxBlockCount;
            this.m_CaptureSessionManager.Session().AddRawAudioCapturedHandler(this.OnAudioCaptured);
            this.m_MeetingClient.AddAudioMessageHandler(this.OnAudioMessageReceived);
        }

		#region IAudioMessageController Members
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void Initialize()
        {
            // Repeat calls are no-ops, so the player is created and the session activated only
            // once per initialization.
            if (this.Initialized)
            {
                return;
            }

            // Without microphone authorization, nothing is created and the controller stays
            // uninitialized.
            if (!m_MeetingClient.GetAuthorization().Authorized(MultimediaDeviceType.Microphone))
            {
                throw new Exception("Microphone is Denied!");
            }

            m_AudioMessagePlayer = new MessagePlayer(m_CaptureSessionManager);
            try
            {
                // If activation throws, the session is switched back off and the error rethrown,
                // so m_Initialized stays false and m_InitTime is not set.
                m_CaptureSessionManager.SetRunning(true);
            }
            catch
            {
                m_CaptureSessionManager.SetRunning(false);
                throw;
            }
            // The recording time limit in checkStartCondition is counted from this moment.
            m_InitTime = DateTime.Now;
            m_Initialized = true;
        }

        /// <summary>
        /// Returns true or throws; it never returns false, so StartCapture's loop runs at most
        /// once.
        /// </summary>
        private bool checkStartCondition()
        {
            if (!m_Initialized)
            {
                throw new Exception(ResourceStringDecoder.DecodeResourceString(13856));
            }

            // Once the gate is ready and in its default or legacy state, recording is refused
            // after RetryCount * 2 minutes since Initialize. For example, a RetryCount of 5
            // refuses any start from 10 minutes on.
            if (DeviceAccessGate.IsReady
                && DeviceAccessGate.HasDefaultOrLegacyState()
                && (DateTime.Now - m_InitTime).TotalMinutes >= DeviceAccessGate.RetryCount * 2)
            {
                throw new Exception(ResourceStringDecoder.DecodeResourceString(14002));
            }

            return true;
        }

        private List<byte[]> m_AudioRecordList;

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void StartCapture()
        {
            while (true)
            {
                // A second start while recording keeps the current block list rather than
                // discarding it.
                if (this.m_IsCapturing)
                {
                    return;
                }

                if (this.checkStartCondition())
                {
                    break;
                }
            }

            // Each recording gets a fresh list, because the previous one now belongs to the
            // message built from it.
            this.m_AudioRecordList = new List<byte[]>();
            this.m_IsCapturing = true;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public AudioMessage StopCapture()
        {
            System.Collections.Generic.List<byte[]> audioRecordList;
            while (true)
            {
                // Stopping when not recording, or stopping with no captured blocks, yields null.
                // An empty recording clears the flag and then takes this branch on the next pass.
                if (!this.m_IsCapturing)
                {
                    return null;
                }

                lock (this.m_RecordLock)
                {
                    audioRecordList = this.m_AudioRecordList;
                
                    this.m_IsCapturing = false;
                }

                if (audioRecordList.Count != 0)
                {
                    break;
                }
            }
            
            // IDs are unique per controller and start at 1.
            int audioMsgID = Interlocked.Increment(ref m_AudioMessageID);
            AudioMessage msg = new AudioMessage(audioMsgID,
                MultimediaManagerFactory.GetSingleton().CurrentUserID,
                audioRecordList.Count*10, //一个录音块的长度为10毫秒
                audioRecordList);
            // The message now owns the list, so the controller drops its reference.
            this.m_AudioRecordList = null;

            return msg;
        }

        #region EventHandlers
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void OnAudioCaptured(byte[] audio)
        {
            // Blocks that arrive when not recording are discarded, and so is any block that
            // arrives once the count is past m_MaxBlockCount.
            lock (this.m_RecordLock)
            {
                if (!this.m_IsCapturing || 
                    this.m_AudioRecordList.Count > m_MaxBlockCount)
                {
                    return;
                }

                this.m_AudioRecordList.Add(audio);
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void OnAudioMessageReceived(AudioMessage msg)
        {
            if (this.m_AudioMessageReceived != null)
            {
                this.m_AudioMessageReceived(msg);
            }
        }

        #endregion

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void Dispose()
        {
            if (!this.m_Initialized)
            {
                return;
            }

            // Deactivation comes before the player is released.
            m_CaptureSessionManager.SetRunning(false);

            this.m_AudioMessagePlayer.Dispose();
            this.m_AudioMessagePlayer = null;

            this.m_Initialized = false;
        }
        #endregion

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void Send(AudioMessage msg, String userID)
        {
            m_MeetingClient.SendAudioMessage(userID, msg);
        }

        public bool Initialized => m_Initialized;

        public bool IsCapturing => m_IsCapturing;

        private bool m_Initialized = false;
        private volatile bool m_IsCapturing = false;
        private readonly object m_RecordLock = new object();
        private int m_AudioMessageID;
        private int m_MaxBlockCount;
        private AudioSessionManager m_CaptureSessionManager;
        private MeetingClient m_MeetingClient;
        [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
        private CbGeneric<AudioMessage> m_AudioMessageReceived;

        private DateTime m_InitTime;

        public event CbGeneric<AudioMessage> AudioMessageReceived
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            add
            {
                // The handler is added without a lock. If another thread changes the delegate
                // between the read and the exchange, CompareExchange returns the newer value and
                // the combine is retried on it.
                CbGeneric<SOLTADEX.Passive.ShortMessages.AudioMessage> cbGeneric =
                    this.m_AudioMessageReceived;

                while (true)
                {
                    {
                        CbGeneric<SOLTADEX.Passive.ShortMessages.AudioMessage> cbGeneric2 = cbGeneric;

                        CbGeneric<SOLTADEX.Passive.ShortMessages.AudioMessage> value2 = (CbGeneric<SOLTADEX.Passive.ShortMessages.AudioMessage>)System.Delegate.Combine(cbGeneric2, value);

                        cbGeneric =
                            System.Threading.Interlocked.CompareExchange<CbGeneric<SOLTADEX.Passive.ShortMessages.AudioMessage>>(ref this.m_AudioMessageReceived, value2, cbGeneric2);

                        if ((object)cbGeneric == (object)cbGeneric2)
                        {
                            break;
                        }
                    }
                }
            }

            [MethodImpl(MethodImplOptions.NoInlining)]
            remove
            {
                // Removal uses the same retry loop as add, so a concurrent add or remove is never
                // lost.
                CbGeneric<SOLTADEX.Passive.ShortMessages.AudioMessage> cbGeneric =
                    this.m_AudioMessageReceived;

                while (true)
                {
                    {
                        CbGeneric<SOLTADEX.Passive.ShortMessages.AudioMessage> cbGeneric2 = cbGeneric;

                        CbGeneric<SOLTADEX.Passive.ShortMessages.AudioMessage> value2 = (CbGeneric<SOLTADEX.Passive.ShortMessages.AudioMessage>)System.Delegate.Remove(cbGeneric2, value);

                        cbGeneric =
                            System.Threading.Interlocked.CompareExchange<CbGeneric<SOLTADEX.Passive.ShortMessages.AudioMessage>>(ref this.m_AudioMessageReceived, value2, cbGeneric2);

                        if ((object)cbGeneric == (object)cbGeneric2)
                        {
                            break;
                        }
                    }
                }
            }
        }

        private MessagePlayer m_AudioMessagePlayer;
        public IAudioMessagePlayer AudioMessagePlayer
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get
            {
                return m_AudioMessagePlayer;
            }
        }
    }
}
