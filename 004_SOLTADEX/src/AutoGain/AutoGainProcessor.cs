/*
 * Processes 16-bit PCM held as byte arrays, two bytes per sample in BitConverter's platform byte
 * order. ScaleSamples is a stateless volume change. Mix and MixWeighted sum several streams sample
 * by sample under an adaptive mix gain that backs off when the sum would clip and creeps back
 * toward 1 afterwards. ApplyGain then moves the output toward the Gain target in steps of 0.01 per
 * call. The mix gain, the previous channel count and the current gain persist between calls, so
 * one instance serves one continuous output stream.
 */
using System;
using System.Collections.Generic;
using System.Text;


namespace AutoGain
{
    class AutoGainProcessor : IAudioMixer
    {
        public static byte[] ScaleSamples(byte[] audioData, float volumeScale)
        {
            // A scale of exactly 1 returns the caller's array itself rather than a copy.
            if (volumeScale == 1f)
            {
                return audioData;
            }
            else
            {
                byte[] result = new byte[audioData.Length];
                for (int i = 0; i < result.Length; i += 2)
                {
                    double tempValue = BitConverter.ToInt16(audioData, i);
                    tempValue *= volumeScale;
                    short realValue = 0;
                    // Values are clamped to the short range; inside that range the cast truncates
                    // toward zero, so 100 scaled by 0.5 gives 50 and -3 scaled by 0.5 gives -1.
                    if (tempValue >= 32767)
                    {
                        realValue = 32767;
                    }else if (tempValue <= -32768)
                    {
                        realValue = -32768;
                    }
                    else
                    {
                        realValue = (short)tempValue;
                    }
                    
                    byte[] bts = BitConverter.GetBytes(realValue);
                    result[i] = bts[0];
                    result[i + 1] = bts[1];
                }

                return result;
            }

        }

        public float Gain
        {
            get { return this.gain; }
            set { this.gain = value; }
        }

        public byte[] Mix(IList<byte[]> samples)
        {
            if (samples == null || samples.Count == 0)
            {
                return null;
            }
            else if (samples.Count == 1)
            {
                // Recording a count of 1 means the next multi-stream call rescales mixGain by 1/N.
                this.sampleCount = samples.Count;
                if (this.gain > 1)
                {
                    return ApplyGain(samples[0]);
                }
                else
                {
                    return samples[0];
                }

            }
            else
            {
                // Keeps overall loudness steady when channels join or leave: going from 2 to 4
                // streams turns a mixGain of 1 into 0.5.
                if (samples.Count != sampleCount)
                {
                    this.mixGain = ((this.mixGain * this.sampleCount) / samples.Count);
                }

                double sum = 0;
                short value = 0;
                // Output length follows the first stream; every other stream must be at least this
                // long.
                byte[] mixed = new byte[samples[0].Length];
                for (int i = 0; i < mixed.Length; i += 2)
                {
                    sum = 0;
                    for (int j = 0; j < samples.Count; j++)
                    {
                        sum += BitConverter.ToInt16(samples[j], i);
                    }

                    sum *= this.mixGain;

                    //recalculate the gain according to the predicated value.
                    if (sum >= this.upperBound)
                    {
                        // Searches the steps from 1 downward for the mildest one that brings this
                        // sum back under the bound. For example, a sum of 40000 fails 1, 1/1.01
                        // and 1/1.1, then takes 1/1.3 (about 30769). The change applies only to
                        // later samples; this one is clamped below. A sum over four times the
                        // bound matches no step and leaves mixGain unchanged.
                        for (int i2 = this.gainSteps.Length - 1; i2 >= 0; i2--)
                        {
                            if (sum * this.gainSteps[i2] <= this.upperBound)
                            {
                                this.mixGain *= this.gainSteps[i2];
                                break;
                            }
                        }

                        //truncate according to its range.
                        if (sum >32767)
                        {
                            value = 32767;
                        }
                        else
                        {
                            value = (short)sum;
                        }
                        
                    }
                    else if (sum <= this.lowerBound)
                    {
                        // Mirrors the upper case for large negative sums.
                        for (int i3 = this.gainSteps.Length - 1; i3 >= 0; i3--)
                        {
                            if (sum * this.gainSteps[i3] >= this.lowerBound)
                            {
                                this.mixGain *= this.gainSteps[i3];
                                break;
                            }
                        }

                        //truncate according to its range.
                        if (sum < -32768)
                        {
                            value = -32768;
                        }
                        else
                        {
                            value = (short)sum;
                        }
                    }
                    else
                    {
                        value = (short)sum;
                    }

                    //recover gain to 1 after some time.
                    if (this.mixGain < 1)
                    {
                        // Closes one thirty-second of the remaining gap per sample, so 0.5 becomes
                        // about 0.516 after one sample and is close to 1 after a few hundred.
                        this.mixGain = (float)(this.mixGain + (1 - this.mixGain) / 32);
                    }

                    byte[] bytes = BitConverter.GetBytes(value);
                    mixed[i] = bytes[0];
                    mixed[i + 1] = bytes[1];
                }
                sampleCount = samples.Count;

                // With any positive Gain, the mixed block passes through ApplyGain; the
                // single-stream path above does so only for Gain above 1.
                if (gain > 0)
                {
                    return ApplyGain(mixed);
                }
                else
                {
                    return mixed;
                }
            }

        }
        /// <summary>
        /// Uses the same algorithm as Mix, except that each stream's samples are first multiplied
        /// by its entry in gainList, which needs at least as many entries as there are streams. A
        /// single stream ignores gainList.
        /// </summary>
        public byte[] MixWeighted(IList<byte[]> samples, IList<float> gainList)
        {
            if (samples == null || samples.Count == 0)
            {
                return null;
            }
            else if (samples.Count == 1)
            {
                this.sampleCount = samples.Count;
                if (this.gain > 1)
                {
                    return ApplyGain(samples[0]);
                }
                else
                {
                    return samples[0];
                }

            }
            else
            {
                if (samples.Count != sampleCount)
                {
                    this.mixGain = ((this.mixGain * this.sampleCount) / samples.Count);
                }

                double res = 0;
                short value = 0;
                byte[] mixed = new byte[samples[0].Length];
                for (int i = 0; i < mixed.Length; i += 2)
                {
                    
                    res = 0;
                    for (int j = 0; j < samples.Count; j++)
                    {
                        res += BitConverter.ToInt16(samples[j], i)*gainList[j];
                    }

                    res *= this.mixGain;

                    //recalculate the gain according to the predicated value.
                    if (res >= this.upperBound)
                    {
                        for (int i2 = this.gainSteps.Length - 1; i2 >= 0; i2--)
                        {
                            if (res * this.gainSteps[i2] <= this.upperBound)
                            {
                                this.mixGain *= this.gainSteps[i2];
                                break;
                            }
                        }

                        //truncate according to its range.
                        if (res > 32767)
                        {
                            value = 32767;
                        }
                        else
                        {
                            value = (short)res;
                        }

                    }
                    else if (res <= this.lowerBound)
                    {
                        for (int i3 = this.gainSteps.Length - 1; i3 >= 0; i3--)
                        {
                            if (res * this.gainSteps[i3] >= this.lowerBound)
                            {
                                this.mixGain *= this.gainSteps[i3];
                                break;
                            }
                        }

                        //truncate according to its range.
                        if (res < -32768)
                        {
                            value = -32768;
                        }
                        else
                        {
                            value = (short)res;
                        }
                    }
                    else
                    {
                        value = (short)res;
                    }

                    //recover gain to 1 after some time.
                    if (this.mixGain < 1)
                    {
                        this.mixGain = (float)(this.mixGain + (1 - this.mixGain) / 32);
                    }

                    byte[] bytes = BitConverter.GetBytes(value);
                    mixed[i] = bytes[0];
                    mixed[i + 1] = bytes[1];
                }
                sampleCount = samples.Count;

                if (gain > 0)
                {
                    return ApplyGain(mixed);
                }
                else
                {
                    return mixed;
                }
            }

        }
        /// <summary>
        /// Multiplies by currentGain rather than Gain, so a new target is reached gradually over
        /// successive calls; clipped samples are counted to steer the next step.
        /// </summary>
        public byte[] ApplyGain(byte[] audio)
        {
            byte[] reuslt = new byte[audio.Length];
            int clipCount = 0;

            for (int i = 0; i < audio.Length; i += 2)
            {
                double sample = BitConverter.ToInt16(audio, i);
                sample *= this.currentGain;

                short clipped;
                if (sample >= 32767)
                {
                    clipped = 32767;
                    clipCount++;
                }
                else if (sample <= -32768)
                {
                    clipped = -32768;
                    clipCount++;
                }
                else
                {
                    clipped = (short)sample;
                }

                byte[] bytes = BitConverter.GetBytes(clipped);
                reuslt[i] = bytes[0];
                reuslt[i + 1] = bytes[1];
            }

            // Makes one adjustment per call. Above the target, the gain drops 0.01. Otherwise it
            // rises 0.01 toward the target while at most 5% of samples clipped, falls 0.01 (but
            // not below about 1) when more than 10% clipped, and holds in between. For a 320-byte
            // block of 160 samples, 8 clips still allow a rise and 17 force a drop.
            if (this.currentGain > this.gain)
            {
                this.currentGain = this.currentGain - 0.01;
            }
            else if (clipCount * 2 <= 0.05 * audio.Length)
            {
                if (this.currentGain < this.gain)
                {
                    this.currentGain = this.currentGain + 0.01;
                }
            }
            else if (clipCount * 2 > 0.1 * audio.Length) //reduce volume
            {
                if (this.currentGain >= 1.01)
                {
                    this.currentGain = this.currentGain - 0.01;
                }
            }

            return reuslt;
        }


        /// <summary>
        /// Target gain; currentGain is the value actually applied, and it trails the target by 0.01
        /// per ApplyGain call.
        /// </summary>
        private float gain = 1;
        private double currentGain = 1;

        //for audio mix.
        private int sampleCount = 1;
        /// <summary>
        /// Scales the summed samples. It is rescaled by channel count, cut by gainSteps near
        /// clipping and relaxed back toward 1.
        /// </summary>
        private double mixGain = 1;
        private short lowerBound = -32768 * 1;
        private short upperBound = 32767 * 1;
        /// <summary>
        /// Ascending multipliers from 1/4 to 1; the search runs from the end so that the smallest
        /// reduction that suffices is chosen.
        /// </summary>
        private double[] gainSteps = { 1 / 4.0, 1 / 2.5, 1 / 2.0, 1 / 1.6, 1 / 1.5, 1 / 1.4, 1 / 1.3, 1 / 1.1, 1 / 1.01, 1 };
    }
}
