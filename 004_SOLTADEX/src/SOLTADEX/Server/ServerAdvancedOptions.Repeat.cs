/*
 * Holds one process-wide set of mutable server settings: the static constructor builds the single
 * instance that Singleton returns, so every caller reads and writes the same values. The three
 * discard counts turn negative input into 0, the other settings store any value unchecked, and all
 * start at their type defaults.
 */
using System.Runtime.CompilerServices;
using System.Diagnostics;

namespace SOLTADEX.Server
{
    public class ServerAdvancedOptions
    {
        static ServerAdvancedOptions()
        {
            // Runs once, before the type is first used, so Singleton never returns null.
            singleton = new ServerAdvancedOptions();
        }
        private static ServerAdvancedOptions singleton;
        public static ServerAdvancedOptions Singleton { [MethodImpl(MethodImplOptions.NoInlining)] get { return singleton; } }

        private int unCompletedCount4DiscardVideoFrame;
        /// <summary>
        /// Setting -5 stores 0, and any value of 0 or more is kept as given; the audio and desktop
        /// counts below work the same way.
        /// </summary>
        public int UnCompletedCount4DiscardVideoFrame { [MethodImpl(MethodImplOptions.NoInlining)] get { return unCompletedCount4DiscardVideoFrame; } [MethodImpl(MethodImplOptions.NoInlining)] set { if (value < 0) { value = 0; } unCompletedCount4DiscardVideoFrame = value; } }

        private int unCompletedCount4DiscardAudioFrame;
        public int UnCompletedCount4DiscardAudioFrame { [MethodImpl(MethodImplOptions.NoInlining)] get { return unCompletedCount4DiscardAudioFrame; } [MethodImpl(MethodImplOptions.NoInlining)] set { if (value < 0) { value = 0; } unCompletedCount4DiscardAudioFrame = value; } }

        private int unCompletedCount4DiscardDesktopFrame;
        public int UnCompletedCount4DiscardDesktopFrame { [MethodImpl(MethodImplOptions.NoInlining)] get { return unCompletedCount4DiscardDesktopFrame; } [MethodImpl(MethodImplOptions.NoInlining)] set { if (value < 0) { value = 0; } unCompletedCount4DiscardDesktopFrame = value; } }

        /// <summary>
        /// A public field with no checks on assignment; it starts false.
        /// </summary>
        public bool DiscardFrameRecoverEnabled;

        private int socketSendBuffSize;
        /// <summary>
        /// Zero or negative values are stored as given, unlike the discard counts; the receive size
        /// works the same way.
        /// </summary>
        public int SocketSendBuffSize { [MethodImpl(MethodImplOptions.NoInlining)] get { return socketSendBuffSize; } [MethodImpl(MethodImplOptions.NoInlining)] set { socketSendBuffSize = value; } }

        private int socketReceiveBuffSize;
        public int SocketReceiveBuffSize { [MethodImpl(MethodImplOptions.NoInlining)] get { return socketReceiveBuffSize; } [MethodImpl(MethodImplOptions.NoInlining)] set { socketReceiveBuffSize = value; } }

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private int heartbeatTimeoutInSecs;
        /// <summary>
        /// The field has no initializer, so the timeout reads 0 until set; any value is accepted.
        /// </summary>
        public int HeartbeatTimeoutInSecs { [MethodImpl(MethodImplOptions.NoInlining)] get => heartbeatTimeoutInSecs; [MethodImpl(MethodImplOptions.NoInlining)] set => heartbeatTimeoutInSecs = value; }
    }
}
