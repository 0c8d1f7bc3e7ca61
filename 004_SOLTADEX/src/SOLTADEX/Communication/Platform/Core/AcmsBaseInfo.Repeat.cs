/*
 * Holds two integer settings, a message header length and a maximum message length, as plain
 * get/set properties with no validation, so any int, including zero or a negative value, is stored
 * as given.
 */
using System;
using System.Runtime.CompilerServices;

namespace SOLTADEX.Communication.Platform.Core
{
    [Serializable]
    public class AcmsBaseInfo
    {
        private int _MessageHeaderLen;
        private int _MaxLengthOfMessage;
        public int MessageHeaderLen
        {
            // NoInlining keeps each accessor a real method call instead of letting the JIT inline
            // it.
            [MethodImpl(MethodImplOptions.NoInlining)]
            get
            {
                return _MessageHeaderLen;
            }
            [MethodImpl(MethodImplOptions.NoInlining)]
            set
            {
                _MessageHeaderLen = value;
            }
        }
        public int MaxLengthOfMessage
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get
            {
                return _MaxLengthOfMessage;
            }
            [MethodImpl(MethodImplOptions.NoInlining)]
            set
            {
                _MaxLengthOfMessage = value;
            }
        }
    }
}
