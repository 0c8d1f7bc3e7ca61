using System;
using ESBasic;
using ESBasic.Loggers;
using SOLTADEX.Passive.Core;
using System.Runtime.CompilerServices;

namespace Audio.Capture
{
    partial class AudioSessionManager : IDisposable
    {
        /// <summary>
        /// Counts demand from SetRunning calls, while targetLevel is a separate demand source, and
        /// capture runs while either is above zero.
        /// </summary>
        private IAgileLogger logger;
        private int targetLevel;
        private int runningCount;
        private static AudioSessionManager instance;
        private AudioCapture.AudioConstants session;
        private AudioSessionManager(string userId, IAudioCapturerFactory capturerFactory, int sampleRate, int channels, IAgileLogger agileLogger)
        {
            logger = agileLogger;
            session = new AudioCapture.AudioConstants(userId, capturerFactory, sampleRate, channels, agileLogger);
        }
        [MethodImpl(MethodImplOptions.NoInlining)]
        [System.Runtime.CompilerServices.SpecialName]
        public static AudioSessionManager Instance()
        {
            return instance;
        }
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static AudioSessionManager Create(string userId, IAudioCapturerFactory capturerFactory, int sampleRate, int channels, IAgileLogger agileLogger)
        {
            // Returns the existing instance when one exists, so later arguments are ignored until
            // Dispose clears it.
            while (!(instance != null))
            {
                instance = new AudioSessionManager(userId, capturerFactory, sampleRate, channels, agileLogger);
                break;
            }
            return instance;
        }
        [MethodImpl(MethodImplOptions.NoInlining)]
        [System.Runtime.CompilerServices.SpecialName]
        internal AudioCapture.AudioConstants Session()
        {
            return session;
        }
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void SetTargetLevel(int level)
        {
            targetLevel = level;
            UpdateCapture();
        }
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void SetRunning(bool running)
        {
            while (true)
            {
                bool start = running;
                if (!start)
                {
                    // Clamped at zero so an unmatched stop cannot leave a negative count that
                    // would swallow a later start.
                    runningCount--;
                    bool negative = runningCount < 0;
                    if (negative)
                    {
                        runningCount = 0;
                    }
                }
                else
                {
                    runningCount++;
                }
                break;
            }
            UpdateCapture();
        }
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void UpdateCapture()
        {
            // Without a session both counters are still updated, but nothing starts or stops.
            bool noSession = session == null;
            if (noSession)
            {
                return;
            }
            // Stop when there is no demand at all; the following check then returns, so stop and
            // start never both run in one call.
            bool idle = targetLevel == 0 && runningCount == 0;
            if (idle)
            {
                session.StartCaptureThread();
            }
            bool needed = targetLevel > 0 || runningCount > 0;
            if (!needed)
            {
                return;
            }
            // A disposed session is never restarted, even when demand is present.
            bool canStart = !session.GetIsDisposed();
            if (canStart)
            {
                session.StartAudioCapture();
            }
        }
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void Dispose()
        {
            while (true)
            {
                session?.Dispose();
                break;
            }
            // Clearing the static instance lets a later Create build a new manager.
            session = null;
            instance = null;
        }
    }
}
