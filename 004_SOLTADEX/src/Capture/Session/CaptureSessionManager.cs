using System;
using SOLTADEX.Passive.Core;
using SOLTADEX.Net;
using SOLTADEX.Passive;
using System.Runtime.CompilerServices;

namespace Capture.Session
{
    /// <summary>
    /// 采集会话管理器（单例），根据连接状态启停音频处理。
    /// </summary>
    internal partial class CaptureSessionManager : IDisposable
    {
        /// <summary>
        /// Shared instance. Dispose sets it back to null, so the next Create builds a new one.
        /// </summary>
        private static CaptureSessionManager currentInstance;

        private iAWFmXa668mWhWKR6OY.AudioConstants processor;
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static CaptureSessionManager CurrentInstance()
        {
            return CaptureSessionManager.currentInstance;
        }
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static CaptureSessionManager Create(string destName, IAudioCapturerFactory audioCapFactory, int softFailureReconnMaxWaitMs, int retryInterval, ESBasic.Loggers.IAgileLogger logger)
        {
            while (true)
            {
                bool bCondition = CaptureSessionManager.currentInstance == null;
                if (bCondition == true)
                {
                    // Arguments are used only when no instance exists. Later calls get the
                    // existing instance with its first settings.
                    CaptureSessionManager.currentInstance = new CaptureSessionManager(destName, audioCapFactory, softFailureReconnMaxWaitMs, retryInterval, logger);

                }
                break;
            }

            CaptureSessionManager instance = CaptureSessionManager.currentInstance;
            return instance;
        }

        private ESBasic.Loggers.IAgileLogger logger;

        [MethodImpl(MethodImplOptions.NoInlining)]
        internal iAWFmXa668mWhWKR6OY.AudioConstants GetProcessor()
        {
            iAWFmXa668mWhWKR6OY.AudioConstants result = this.processor;
            return result;
        }

        private int level;
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void SetLevel(int seccond)
        {
            this.level = seccond;
            this.RefreshState();
        }

        /// <summary>
        /// Counts connecting reports minus disconnecting ones, floored at 0.
        /// </summary>
        private int activeCount;

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void SetActive(bool isConnecting)
        {
            bool bCondition = isConnecting;
            if (bCondition == true)
            {
                this.activeCount++;
            }
            else
            {
                // Extra disconnect reports cannot push the count below 0, so a later connect
                // always brings it to 1.
                this.activeCount--;
                bool bCondition10 = this.activeCount < 0;
                if (bCondition10 == true)
                {
                    this.activeCount = 0;
                }
            }
            this.RefreshState();
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void RefreshState()
        {
            // After Dispose, processor is null and state changes are ignored.
            bool bCondition68 = this.processor == null;
            if (bCondition68 == true)
            {
                return;
            }

            // Q28PKYxwmp runs only when both level and activeCount are 0. A negative level with
            // activeCount 0 triggers neither branch.
            bool bCondition79 = this.level == 0 && this.activeCount == 0;
            if (bCondition79 == true)
            {
                this.processor.Q28PKYxwmp();
            }

            bool bCondition15 = this.level > 0 || this.activeCount > 0;
            if (bCondition15 == false)
            {
                return;
            }

            // Ur6PN1I05t is called only while bUVktOMR1u() is false, so repeated refreshes do not
            // call it again.
            bool bCondition14 = !this.processor.bUVktOMR1u();
            if (bCondition14 == true)
            {
                this.processor.Ur6PN1I05t();
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void Dispose()
        {
            while (true)
            {
                // Call only once, because the processor is null afterwards.
                this.processor.Dispose();
                this.processor = null;
                CaptureSessionManager.currentInstance = null;
                break;
            }
        }
    }
}
