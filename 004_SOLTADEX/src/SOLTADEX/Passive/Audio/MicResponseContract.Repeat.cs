using SOLTADEX.Net;
using ESBasic;
using ESBasic.ObjectManagement;
using SOLTADEX.Passive;
using System.Runtime.CompilerServices;

namespace SOLTADEX.Passive.Audio
{
    public class MicResponseContract
    {
        /// <summary>
        /// Defaults to false until set. The property has no other logic.
        /// </summary>
        private bool outputAudio;
        //是否输出音频数据
        public bool OutputAudio
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get
            {
                return this.outputAudio;
            }
            [MethodImpl(MethodImplOptions.NoInlining)]
            set
            {
                this.outputAudio = value;
            }
        }
    }


}
