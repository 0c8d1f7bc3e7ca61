using System.Collections.Generic;

namespace SOLTADEX.Passive.Audio {
    public class AudioFrameBufferContract {
        private List<byte[]> frameList = new List<byte[]>();

        public AudioFrameBufferContract() { }

        /// <summary>
        /// Keeps the caller's list itself, so changes through either reference are shared.
        /// </summary>
        public AudioFrameBufferContract(List<byte[]> frames) => frameList = frames;

        public List<byte[]> FrameList { get => frameList; set => frameList = value; }
    }
}
