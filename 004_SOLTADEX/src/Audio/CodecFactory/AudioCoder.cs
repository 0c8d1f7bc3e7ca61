using System;
using SOLTADEX.Passive.Codec;
using ESBasic.Helpers;
using SOLTADEX.Passive.Core;
using SOLTADEX.Passive;
using System.Runtime.CompilerServices;

namespace Audio.CodecFactory
{
    internal static class AudioCodecFactory
    {
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static WekGTGay9PLScvecUSO.AudioEncoderBase CreateEncoder(int encoderBufferSize, int bitRate)
        {
            while (true)
            {
                // Speex is used only when AudioCodecType is Speex. Any other value gives the
                // pass-through encoder and ignores encoderBufferSize and bitRate.
                bool bCondition = SOLTADEX.Passive.AdvancedOptions.V22ME1iMef().AudioCodecType != SOLTADEX.AudioCodecType.Speex;
                if (bCondition == true)
                {
                    WekGTGay9PLScvecUSO.AudioEncoderBase result = new SOLTADEX.Passive.Audio.EmptyAudioEncoder();
                    return result;
                }
                break;
            }
            WekGTGay9PLScvecUSO.AudioEncoderBase result2 = new SKVmTjiac9yRjOMe4Bi.SpeexEncoder(encoderBufferSize, bitRate);
            return result2;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static WFXXUPaBjeq67vbNvNE.AudioDecoder CreateDecoder(int decoderBufferSize)
        {
            while (true)
            {
                // Read separately from CreateEncoder, so changing the option between the two calls
                // yields a mismatched pair.
                bool bCondition = SOLTADEX.Passive.AdvancedOptions.V22ME1iMef().AudioCodecType != SOLTADEX.AudioCodecType.Speex;
                if (bCondition == true)
                {
                    WFXXUPaBjeq67vbNvNE.AudioDecoder result = new SOLTADEX.Passive.Audio.EmptyAudioDecoder();
                    return result;
                }
                break;
            }

            WFXXUPaBjeq67vbNvNE.AudioDecoder decoder = new tqEl08ixbmXANf4HKaR.SpeexDecoder(decoderBufferSize);
            return decoder;
        }
    }
}

namespace SOLTADEX.Passive.Audio
{
    public class EmptyAudioEncoder : WekGTGay9PLScvecUSO.AudioEncoderBase, IDisposable
    {
        /// <summary>
        /// Only a flag. Encode does not check it.
        /// </summary>
        public bool IsDisposed { [MethodImpl(MethodImplOptions.NoInlining)] get; [MethodImpl(MethodImplOptions.NoInlining)] set; }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void Dispose()
        {
            this.IsDisposed = true;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public byte[] Encode(byte[] data)
        {
            // Always returns null, whatever the input.
            return null;
        }
    }

    
    public class EmptyAudioDecoder : WFXXUPaBjeq67vbNvNE.AudioDecoder, IDisposable
    {
        /// <summary>
        /// Only a flag. Decode does not check it.
        /// </summary>
        public bool IsDisposed { [MethodImpl(MethodImplOptions.NoInlining)] get; [MethodImpl(MethodImplOptions.NoInlining)] set; }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public byte[] Decode(byte[] data)
        {
            // Returns the same array unchanged, including null.
            return data;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void Dispose()
        {
            this.IsDisposed = true;
        }
    }

}
