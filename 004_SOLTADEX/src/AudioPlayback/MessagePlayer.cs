using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using System.Diagnostics;

using ESBasic;
using SOLTADEX;
using SOLTADEX.Passive;
using SOLTADEX.Passive.ShortMessages;

using Audio.Capture;

namespace AudioPlayback
{
    internal partial class MessagePlayer : IDisposable, SOLTADEX.Passive.ShortMessages.IAudioMessagePlayer
    {
        private AudioMessage m_CurrentMessage;
        private string m_PlayTag;
        private AudioSessionManager m_CaptureSessionManager;

        /// <summary>
        /// Messages play through the engine's mixer as a channel of their own, under a tag no user
        /// ID takes; the mixer reports the channel running dry as its EntryAdded.
        /// </summary>
        public MessagePlayer(AudioSessionManager captureSessionManager)
        {
            this.m_CaptureSessionManager = captureSessionManager;
            this.m_PlayTag = Guid.NewGuid().ToString();
            this.m_CaptureSessionManager.Session().GetAudioMixer().EntryAdded += this.OnPlayFinished;
        }

        /// <summary>
        /// The audio player is shared, so finish notices for other tags are ignored. The message's
        /// own notice is raised before the player event.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void OnPlayFinished(String playTag)
        {
            if (playTag != this.m_PlayTag)
            {
                return;
            }

            this.m_CurrentMessage.RaisePlayFinished();

            if (this.m_PlayFinished != null)
            {
                this.m_PlayFinished(this.m_CurrentMessage);
            }
        }

        #region IAudioMessagePlayer Members

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void Play(AudioMessage msg)
        {
            // Anything still playing is stopped and reported as interrupted while m_CurrentMessage
            // still refers to it, so handlers receive the old message, not the new one.
            if (this.IsPlaying)
            {
                this.m_CaptureSessionManager.Session().GetAudioMixer().Flush(m_PlayTag);
                this.m_CurrentMessage.RaisePlayInterrupted();

                if (this.m_PlayInterrupted != null)
                {
                    this.m_PlayInterrupted(this.m_CurrentMessage);
                }
            }

            this.m_CurrentMessage = msg;

            // Started notices go out before the audio is handed to the player.
            msg.RaisePlayStarted();

            if (this.m_PlayStarted != null)
            {
                this.m_PlayStarted(msg);
            }

            // The channel holds the whole message; a new channel holds two frames.
            m_CaptureSessionManager.Session().GetAudioMixer().GetOrCreateChannel(m_PlayTag).InitializeQueue(m_CurrentMessage.AudioList.Count);
            m_CaptureSessionManager.Session().GetAudioMixer().WriteFrames(m_PlayTag, m_CurrentMessage.AudioList);
        }

        /// <summary>
        /// The interrupted notice is not raised here; only Play raises it.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void Stop()
        {
            this.m_CaptureSessionManager.Session().GetAudioMixer().Flush(m_PlayTag);
        }

        /// <summary>
        /// The tag is released and the finish handler detached, so no further finish notices reach
        /// this player.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void Dispose()
        {
            this.m_CaptureSessionManager.Session().GetAudioMixer().RemoveChannel(m_PlayTag);
            this.m_CaptureSessionManager.Session().GetAudioMixer().EntryAdded -= OnPlayFinished;
        }

        /// <summary>
        /// The audio player is queried for this tag on every read; no state is cached here.
        /// </summary>
        public bool IsPlaying => !this.m_CaptureSessionManager.Session().GetAudioMixer().IsIdle(m_PlayTag);

        [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
        private CbGeneric<SOLTADEX.Passive.ShortMessages.AudioMessage> m_PlayStarted;
        [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
        private CbGeneric<SOLTADEX.Passive.ShortMessages.AudioMessage> m_PlayFinished;
        [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
        private CbGeneric<SOLTADEX.Passive.ShortMessages.AudioMessage> m_PlayInterrupted;

        public event CbGeneric<SOLTADEX.Passive.ShortMessages.AudioMessage> PlayStarted
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            add
            {
                // The handler is added lock-free. The delegate is re-read from CompareExchange's
                // result and the combine retried until no other thread has replaced it in between.
                CbGeneric<SOLTADEX.Passive.ShortMessages.AudioMessage> cbGeneric =
                    this.m_PlayStarted;

                while (true)
                {
                    {
                        CbGeneric<SOLTADEX.Passive.ShortMessages.AudioMessage> cbGeneric2 = cbGeneric;

                        CbGeneric<SOLTADEX.Passive.ShortMessages.AudioMessage> value2 = (CbGeneric<SOLTADEX.Passive.ShortMessages.AudioMessage>)System.Delegate.Combine(cbGeneric2, value);

                        cbGeneric =
                            System.Threading.Interlocked.CompareExchange<CbGeneric<SOLTADEX.Passive.ShortMessages.AudioMessage>>(ref this.m_PlayStarted, value2, cbGeneric2);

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
                // Removal uses the same retry loop, so concurrent subscribe and unsubscribe calls
                // cannot overwrite each other.
                CbGeneric<SOLTADEX.Passive.ShortMessages.AudioMessage> cbGeneric =
                    this.m_PlayStarted;

                while (true)
                {
                    {
                        CbGeneric<SOLTADEX.Passive.ShortMessages.AudioMessage> cbGeneric2 = cbGeneric;

                        CbGeneric<SOLTADEX.Passive.ShortMessages.AudioMessage> value2 = (CbGeneric<SOLTADEX.Passive.ShortMessages.AudioMessage>)System.Delegate.Remove(cbGeneric2, value);

                        cbGeneric =
                            System.Threading.Interlocked.CompareExchange<CbGeneric<SOLTADEX.Passive.ShortMessages.AudioMessage>>(ref this.m_PlayStarted, value2, cbGeneric2);

                        if ((object)cbGeneric == (object)cbGeneric2)
                        {
                            break;
                        }
                    }
                }
            }
        }

        public event CbGeneric<SOLTADEX.Passive.ShortMessages.AudioMessage> PlayFinished
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            add
            {
                // The same lock-free combine-and-retry as PlayStarted.
                CbGeneric<SOLTADEX.Passive.ShortMessages.AudioMessage> cbGeneric =
                    this.m_PlayFinished;

                while (true)
                {
                    {
                        CbGeneric<SOLTADEX.Passive.ShortMessages.AudioMessage> cbGeneric2 = cbGeneric;

                        CbGeneric<SOLTADEX.Passive.ShortMessages.AudioMessage> value2 = (CbGeneric<SOLTADEX.Passive.ShortMessages.AudioMessage>)System.Delegate.Combine(cbGeneric2, value);

                        cbGeneric =
                            System.Threading.Interlocked.CompareExchange<CbGeneric<SOLTADEX.Passive.ShortMessages.AudioMessage>>(ref this.m_PlayFinished, value2, cbGeneric2);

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
                // The same lock-free remove-and-retry as PlayStarted.
                CbGeneric<SOLTADEX.Passive.ShortMessages.AudioMessage> cbGeneric =
                    this.m_PlayFinished;

                while (true)
                {
                    {
                        CbGeneric<SOLTADEX.Passive.ShortMessages.AudioMessage> cbGeneric2 = cbGeneric;

                        CbGeneric<SOLTADEX.Passive.ShortMessages.AudioMessage> value2 = (CbGeneric<SOLTADEX.Passive.ShortMessages.AudioMessage>)System.Delegate.Remove(cbGeneric2, value);

                        cbGeneric =
                            System.Threading.Interlocked.CompareExchange<CbGeneric<SOLTADEX.Passive.ShortMessages.AudioMessage>>(ref this.m_PlayFinished, value2, cbGeneric2);

                        if ((object)cbGeneric == (object)cbGeneric2)
                        {
                            break;
                        }
                    }
                }
            }
        }

        public event CbGeneric<SOLTADEX.Passive.ShortMessages.AudioMessage> PlayInterrupted
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            add
            {
                // The same lock-free combine-and-retry as PlayStarted.
                CbGeneric<SOLTADEX.Passive.ShortMessages.AudioMessage> cbGeneric =
                    this.m_PlayInterrupted;

                while (true)
                {
                    {
                        CbGeneric<SOLTADEX.Passive.ShortMessages.AudioMessage> cbGeneric2 = cbGeneric;

                        CbGeneric<SOLTADEX.Passive.ShortMessages.AudioMessage> value2 = (CbGeneric<SOLTADEX.Passive.ShortMessages.AudioMessage>)System.Delegate.Combine(cbGeneric2, value);

                        cbGeneric =
                            System.Threading.Interlocked.CompareExchange<CbGeneric<SOLTADEX.Passive.ShortMessages.AudioMessage>>(ref this.m_PlayInterrupted, value2, cbGeneric2);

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
                // The same lock-free remove-and-retry as PlayStarted.
                CbGeneric<SOLTADEX.Passive.ShortMessages.AudioMessage> cbGeneric =
                    this.m_PlayInterrupted;

                while (true)
                {
                    {
                        CbGeneric<SOLTADEX.Passive.ShortMessages.AudioMessage> cbGeneric2 = cbGeneric;

                        CbGeneric<SOLTADEX.Passive.ShortMessages.AudioMessage> value2 = (CbGeneric<SOLTADEX.Passive.ShortMessages.AudioMessage>)System.Delegate.Remove(cbGeneric2, value);

                        cbGeneric =
                            System.Threading.Interlocked.CompareExchange<CbGeneric<SOLTADEX.Passive.ShortMessages.AudioMessage>>(ref this.m_PlayInterrupted, value2, cbGeneric2);

                        if ((object)cbGeneric == (object)cbGeneric2)
                        {
                            break;
                        }
                    }
                }
            }
        }
        #endregion
    }
}
