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
        private bool ctePJ9K8bS;
        //是否输出音频数据
        public bool OutputAudio
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get
            {
                return this.ctePJ9K8bS;
            }
            [MethodImpl(MethodImplOptions.NoInlining)]
            set
            {
                this.ctePJ9K8bS = value;
            }
        }
    }


}
