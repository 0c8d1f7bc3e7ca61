/*
 * Records short audio messages from the microphone and sends or plays them back. Initialize checks
 * microphone authorization, creates the AudioPlayer and starts the session manager. StartCapture
 * opens a new frame buffer, OnAudioFrameCaptured appends incoming frames to it, and StopCapture
 * turns the buffered frames into a numbered AudioMessage. The capturing flag and the frame list
 * are shared by the frame callback and the caller, and framesLock guards them. Send hands a
 * message to the multimedia session for one target user.
 */
using Audio.Capture;
using AudioPlayback;
using ConnectionCore;
using ESBasic;
using Localization;
using SOLTADEX;
using SOLTADEX.Passive;
using SOLTADEX.Passive.ShortMessages;
using Permissions;
using System;
using System.Collections.Generic;
using System.Threading;

namespace AudioCapture
{
    internal class AudioMessageCapturer : IAudioMessageController, IDisposable
    {
        /// <summary>
        /// Last issued message id, raised atomically in StopCapture, so the first message gets id
        /// 1.
        /// </summary>
        private int lastMessageId;

        private AudioSessionManager sessionManager;

        private MultimediaSession multimediaSession;

        private AudioPlayer audioPlayer;

        private DateTime initializedTime;

        private int maxFrameCount;

        private bool initialized;

        /// <summary>
        /// StartCapture and StopCapture read this without the lock, so it is volatile; the frame
        /// callback reads it under framesLock.
        /// </summary>
        private volatile bool capturing;

        private List<byte[]> frames;

        private readonly object framesLock = new object();

        public event CbGeneric<AudioMessage> AudioMessageReceived;

        public bool Initialized => this.initialized;

        public bool IsCapturing => this.capturing;

        public IAudioMessagePlayer AudioMessagePlayer => this.audioPlayer;

        private void OnAudioFrameCaptured(byte[] frame)
        {
            lock (this.framesLock)
            {
                if (!this.capturing)
                {
                    return;
                }
                // The check runs before the add, so up to maxFrameCount + 1 frames are kept; with
                // maxFrameCount 3, a fourth frame is still stored and later ones are dropped.
                if (this.frames.Count > this.maxFrameCount)
                {
                    return;
                }
                this.frames.Add(frame);
            }
        }

        private void RaiseAudioMessageReceived(AudioMessage message)
        {
            if (this.AudioMessageReceived != null)
            {
                this.AudioMessageReceived(message);
            }
        }

        public void Initialize()
        {
            if (this.initialized)
            {
                return;
            }
            if (!this.multimediaSession.GetAuthorization().Authorized(MultimediaDeviceType.Microphone))
            {
                throw new Exception(ResourceCipher.ReadEmbeddedString(13788));
            }
            this.audioPlayer = new AudioPlayer(this.sessionManager);
            try
            {
                // If starting fails, the session is set back to not running and the error is
                // rethrown; initialized stays false, so Initialize can be called again.
                this.sessionManager.SetRunning(true);
            }
            catch
            {
                this.sessionManager.SetRunning(false);
                throw;
            }
            this.initializedTime = DateTime.Now;
            this.initialized = true;
        }

        public void StartCapture()
        {
            if (this.capturing)
            {
                return;
            }
            if (!this.initialized)
            {
                throw new Exception(ResourceCipher.ReadEmbeddedString(13856));
            }
            // When the access policy reports idle or stopped, capture is refused once twice
            // ShortIntervalMinutes have passed since Initialize; with ShortIntervalMinutes 5, a
            // start 10 or more minutes after initialization throws.
            if (AccessPolicy.IsInitialized && AccessPolicy.IsIdleOrStopped())
            {
                TimeSpan timeSpan = DateTime.Now - this.initializedTime;
                if (timeSpan.TotalMinutes >= AccessPolicy.ShortIntervalMinutes * 2)
                {
                    throw new Exception(ResourceCipher.ReadEmbeddedString(14002));
                }
            }
            // Each capture gets a new list, so the list handed out by an earlier StopCapture is
            // never appended to again.
            this.frames = new List<byte[]>();
            this.capturing = true;
        }

        public AudioMessage StopCapture()
        {
            if (!this.capturing)
            {
                return null;
            }
            List<byte[]> list;
            // Clearing the flag and taking the list under the same lock means no frame can be
            // added after the list is taken.
            lock (this.framesLock)
            {
                this.capturing = false;
                list = this.frames;
            }
            // With no frames captured, null is returned and no message id is used.
            if (list.Count == 0)
            {
                return null;
            }
            int messageId = Interlocked.Increment(ref this.lastMessageId);
            // The length argument is ten per frame, so 50 frames give 500.
            AudioMessage audioMessage = new AudioMessage(messageId, MultimediaManagerFactory.GetSingleton().CurrentUserID, list.Count * 10, list);
            this.frames = null;
            return audioMessage;
        }

        public void Dispose()
        {
            // Returns at once if the capturer was never initialized or is already disposed.
            if (!this.initialized)
            {
                return;
            }
            this.sessionManager.SetRunning(false);
            this.audioPlayer.Dispose();
            this.audioPlayer = null;
            this.initialized = false;
        }

        public void Send(AudioMessage message, string destUserID)
        {
            this.multimediaSession.HandleAudioMessage(destUserID, message);
        }
    }
}
