/*
 * Holds one chat member's microphone and camera connectors together with a validity flag. Close
 * disconnects the connectors that match the unit's chat type. MarkClosed does the same and also
 * marks the unit invalid.
 */
namespace App.MultiChat.Units
{
    using SOLTADEX.Contracts;
    using SOLTADEX.Passive;
    using SOLTADEX.Passive.Audio;
    using SOLTADEX.Passive.MultiChat;
    using SOLTADEX.Passive.Video;

    internal class ChatUnit : IChatUnit
    {
        private ChatType chatType;

        private object tag;
        public object Tag
        {
            get
            {
                return this.tag;
            }
            set
            {
                this.tag = value;
            }
        }

        private string memberID;
        public string MemberID
        {
            get
            {
                return this.memberID;
            }
        }

        /// <summary>
        /// Starts true and only MarkClosed sets it false; nothing here sets it back.
        /// </summary>
        private bool valid = true;
        public bool Valid
        {
            get
            {
                return this.valid;
            }
        }

        private MicrophoneConnector microphoneConnector;
        private DynamicCameraConnector dynamicCameraConnector;

        public MicrophoneConnector MicrophoneConnector
        {
            get
            {
                return this.microphoneConnector;
            }
        }

        public DynamicCameraConnector DynamicCameraConnector
        {
            get
            {
                return this.dynamicCameraConnector;
            }
        }

        public void Close()
        {
            this.microphoneConnector.Disconnect();
            // An audio unit leaves its camera connector untouched; only video units disconnect it.
            if (this.chatType == ChatType.Video)
            {
                this.dynamicCameraConnector.Disconnect();
            }
        }

        internal void MarkClosed()
        {
            // Disconnects first and then clears the flag, so Valid still reads true while Close
            // runs.
            this.Close();
            this.valid = false;
        }
    }
}
