/*
 * Wraps a list of audio frames, each a byte array, handed in at construction and exposed through a
 * read-write property; the constructor first calls ContractRuntime.Bootstrapper.Prepare.
 */
using System.Collections.Generic;
using System.Runtime.CompilerServices;

namespace SOLTADEX.Passive.Audio
{
    public class AudioFrameBufferContract
    {

        //声音帧列表集合
        private List<byte[]> _frameList = new List<byte[]>();

        [MethodImpl(MethodImplOptions.NoInlining)]
        public AudioFrameBufferContract(List<byte[]> frames)
        {
            ContractRuntime.Bootstrapper.Prepare();
            _frameList = new List<byte[]>();
            // The caller's list is kept by reference, so later changes on either side are shared,
            // and a null argument is stored as null.
            _frameList = frames;
        }

        public List<byte[]> FrameList
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return _frameList; }
            [MethodImpl(MethodImplOptions.NoInlining)]
            set { _frameList = value; }
        }

        /// <summary>
        /// Returns a constant true, with no state checked.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static bool IsEnabled()
        {
            return true;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static bool IsDisabled()
        {
            return false;
        }
    }
}
