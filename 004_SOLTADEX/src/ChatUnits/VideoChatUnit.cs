/*
 * Holds one group member's media links: always a microphone connector, and a camera connector only
 * when the unit's chat type is Video. Close disconnects whichever connectors exist. MarkClosed
 * calls Close and then clears the Valid flag, so Valid reads true from construction until
 * MarkClosed runs. Tag is storage for callers and is never read inside the class.
 */
using SOLTADEX.Passive.Audio;
using SOLTADEX.Passive.MultiChat;
using SOLTADEX.Passive.Video;
using System.Runtime.CompilerServices;
using SOLTADEX.Contracts;


namespace ChatUnits
{
    partial class VideoChatUnit : IChatUnit
    {
        #region

        ChatType chatType;
        object tag;
        string memberID;
        /// <summary>
        /// Set true in the constructor and set false only by MarkClosed; calling Close on its own
        /// leaves it true.
        /// </summary>
        bool valid;
        MicrophoneConnector microphoneConnector;
        /// <summary>
        /// Stays null unless the chat type is Video, so callers of DynamicCameraConnector must
        /// allow for null.
        /// </summary>
        DynamicCameraConnector dynamicCameraConnector;
        #endregion

        /// <summary>
        /// A member's unit: a microphone connector, and a camera connector in a video group. The
        /// connectors are made idle; the viewer connects them to the member.
        /// </summary>
        internal VideoChatUnit(string memberID, ChatType chatType)
        {
            this.memberID = memberID;
            this.chatType = chatType;
            this.valid = true;
            this.microphoneConnector = new MicrophoneConnector();
            if (chatType == ChatType.Video)
            {
                this.dynamicCameraConnector = new DynamicCameraConnector();
            }
        }


        [MethodImpl(MethodImplOptions.NoInlining)]
        internal void MarkClosed()
        {
            // Disconnects first and only then clears the flag, so once Valid is false both
            // connectors have already been told to disconnect.
            this.Close();
            this.valid = false;
        }


        public object Tag
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get
            {
                return this.tag;
            }
            [MethodImpl(MethodImplOptions.NoInlining)]
            set
            {
                this.tag = value;
            }
        }


        public string MemberID
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get
            {
                return this.memberID;
            }
        }


        public bool Valid
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get
            {
                return this.valid;
            }
        }


        public MicrophoneConnector MicrophoneConnector
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get
            {
                return this.microphoneConnector;
            }
        }


        public DynamicCameraConnector DynamicCameraConnector
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get
            {
                return this.dynamicCameraConnector;
            }
        }


        [MethodImpl(MethodImplOptions.NoInlining)]
        public void Close()
        {
            this.microphoneConnector.Disconnect();
            // Tests the same chat type as the constructor, so the camera connector is touched only
            // where it was created; for an Audio unit it is null.
            if (this.chatType == ChatType.Video)
            {
                this.dynamicCameraConnector.Disconnect();
            }
        }
    }
}
