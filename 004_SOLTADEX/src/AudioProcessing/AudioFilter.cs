/*
 * Mixes several byte-array sample buffers into one, under a float volume.
 */
using System.Collections.Generic;

namespace AudioProcessing
{
    interface AudioFilter
    {
        float GetVolume();
        void SetVolume(float volume);
        byte[] MixSamples(IList<byte[]> samples);
    }
}
