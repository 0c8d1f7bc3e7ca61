/*
 * Plays the frame lists of AudioMessage objects through the session's playback device under one
 * player id. It keeps the message now playing so that message can be marked and reported when
 * playback starts, when a new Play call cuts it off, or when it finishes. The device's finish
 * notifications carry a player id, and this player only acts on its own.
 */
using Audio.Capture;
using ESBasic;
using SOLTADEX.Passive.ShortMessages;
using System;

namespace AudioPlayback
{
    internal class AudioPlayer : IDisposable, IAudioMessagePlayer
    {
        private string playerId;

        private AudioMessage currentMessage;

        private AudioSessionManager sessionManager;

        public event CbGeneric<AudioMessage> PlayStarted;

        public event CbGeneric<AudioMessage> PlayFinished;

        public event CbGeneric<AudioMessage> PlayInterrupted;

        public bool IsPlaying => !this.sessionManager.Session().GetPlaybackDevice().IsStopped(this.playerId);

        /// <summary>
        /// The finish callback can fire for other players, so any id other than playerId is
        /// ignored.
        /// </summary>
        private void OnPlayFinished(string finishedPlayerId)
        {
            if (finishedPlayerId != this.playerId)
            {
                return;
            }
            this.currentMessage.MarkPlayFinished();
            if (this.PlayFinished != null)
            {
                this.PlayFinished(this.currentMessage);
            }
        }

        public void Play(AudioMessage message)
        {
            // A message still playing is stopped and reported as interrupted before the new one
            // starts, so listeners get PlayInterrupted and then PlayStarted.
            bool playing = !this.sessionManager.Session().GetPlaybackDevice().IsStopped(this.playerId);
            if (playing)
            {
                this.sessionManager.Session().GetPlaybackDevice().Stop(this.playerId);
                this.currentMessage.MarkPlayInterrupted();
                if (this.PlayInterrupted != null)
                {
                    this.PlayInterrupted(this.currentMessage);
                }
            }
            this.currentMessage = message;
            message.MarkPlayStarted();
            if (this.PlayStarted != null)
            {
                this.PlayStarted(message);
            }
            this.sessionManager.Session().GetPlaybackDevice().Play(this.playerId, this.currentMessage.AudioList);
        }

        public void Stop()
        {
            this.sessionManager.Session().GetPlaybackDevice().Stop(this.playerId);
        }

        public void Dispose()
        {
            this.sessionManager.Session().GetPlaybackDevice().ReleasePlayer(this.playerId);
            // Detaching the finish handler stops later device callbacks from reaching this
            // instance after its player is released.
            this.sessionManager.Session().GetPlaybackDevice().DetachPlayFinished(new CbGeneric<string>(this.OnPlayFinished));
        }
    }
}
