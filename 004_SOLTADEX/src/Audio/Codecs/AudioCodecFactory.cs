using SOLTADEX.Passive.Core;
using System.Runtime.CompilerServices;

namespace Audio.Codecs
{
    /// <summary>
    /// Picks the codec pair from the configured AudioCodecType, where Speex gets the byte encoder
    /// and decoder and any other type gets the empty implementations.
    /// </summary>
    static class AudioCodecFactory
    {
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static FkFL1TDMMFeOgMQdahb.AudioEncoder CreateEncoder(int sampleRate, int channels)
        {
            FkFL1TDMMFeOgMQdahb.AudioEncoder encoder;
            while (true)
            {
                // The option is read on every call, so a change in configuration affects codecs
                // created afterwards.
                bool useSpeex = SOLTADEX.Passive.AdvancedOptions.lfeQK1tHEQ().AudioCodecType == SOLTADEX.AudioCodecType.Speex;
                if (!useSpeex)
                {
                    encoder = new SOLTADEX.Passive.Audio.EmptyAudioEncoder();
                }
                else
                {
                    encoder = new Encoding.ByteEncoder(sampleRate, channels);
                }
                break;
            }
            return encoder;
        }
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static euwI5BDYragPmQj10iv.AudioCodec CreateDecoder(int sampleRate)
        {
            euwI5BDYragPmQj10iv.AudioCodec decoder;
            while (true)
            {
                bool useSpeex = SOLTADEX.Passive.AdvancedOptions.lfeQK1tHEQ().AudioCodecType == SOLTADEX.AudioCodecType.Speex;
                if (useSpeex)
                {
                    decoder = new Decoding.ByteDecoder(sampleRate);
                }
                else
                {
                    decoder = new SOLTADEX.Passive.Audio.EmptyAudioDecoder();
                }
                break;
            }
            return decoder;
        }
    }
}
