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
        public static global::Codecs.AudioEncoder CreateEncoder(int sampleRate, int channels)
        {
            global::Codecs.AudioEncoder encoder;
            while (true)
            {
                // The option is read on every call, so a change in configuration affects codecs
                // created afterwards.
                bool useSpeex = SOLTADEX.Passive.AdvancedOptions.GetInstance().AudioCodecType == SOLTADEX.AudioCodecType.Speex;
                if (!useSpeex)
                {
                    encoder = new SOLTADEX.Passive.Audio.EmptyAudioEncoder();
                }
                else
                {
                    // One 20 ms frame of 16-bit PCM per call, at Speex's own default quality (8).
                    encoder = new Encoding.SpeexEncoder(sampleRate / 50 * 2 * channels, 8);
                }
                break;
            }
            return encoder;
        }
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static Decoding.AudioCodec CreateDecoder(int sampleRate)
        {
            Decoding.AudioCodec decoder;
            while (true)
            {
                bool useSpeex = SOLTADEX.Passive.AdvancedOptions.GetInstance().AudioCodecType == SOLTADEX.AudioCodecType.Speex;
                if (useSpeex)
                {
                    decoder = new Decoding.SpeexDecoder(sampleRate / 50 * 2);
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
