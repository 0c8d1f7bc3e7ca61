namespace SOLTADEX.Passive.Audio
{
    /// <summary>
    /// 麦克风事件的响应合约。
    /// </summary>
    public class MicResponseContract
    {
        /// <summary>
        /// Defaults to false, so captured audio is not passed on for encoding until this is set.
        /// </summary>
        private bool outputAudio = false;
        public MicResponseContract()
        {
            
        }

        public MicResponseContract(bool outputAudio)
        {
            this.outputAudio = outputAudio;
        }

        /// <summary>
        /// 是否将音频输出给内核编码。
        /// </summary>
        public bool OutputAudio
        {
            get
            {
                return this.outputAudio;
            }
            set
            {
                this.outputAudio = value;
            }
        }
    }
}
