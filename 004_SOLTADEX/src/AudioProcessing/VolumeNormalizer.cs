/*
 * Mixes and amplifies blocks of 16-bit signed PCM samples, each sample read and written as two
 * bytes in BitConverter's native byte order, and clips every result to the short range. MixFrames
 * and MixWeightedFrames add the sources sample by sample and scale the sum by a mix factor that
 * persists between calls. That factor drops to a step value when a sum crosses a threshold and
 * creeps back toward 1 on each sample. Mixed output can then pass through ApplyGain, whose own
 * gain factor follows the target gain from block to block according to how many samples clipped.
 */
using System;
using System.Collections.Generic;
using System.Text;

namespace AudioProcessing
{
    /// <summary>
    /// 音量处理：混音并调整增益，避免溢出。
    /// </summary>
    internal class VolumeNormalizer : AudioFilter
    {
        /// <summary>
        /// Target gain. In MixFrames it also chooses the path: a single source goes through
        /// ApplyGain only when this exceeds 1.0, mixed output whenever it exceeds 0.
        /// </summary>
        float m_gain;
        /// <summary>
        /// Scale applied to each summed sample. It persists across calls, is replaced by a step
        /// value when a sum crosses a threshold, and is rescaled when the number of sources
        /// changes.
        /// </summary>
        double m_mixFactor;
        /// <summary>
        /// Candidate mix factors, scanned from the last entry to the first; the first one that
        /// brings the current sum back inside the threshold becomes the mix factor.
        /// </summary>
        double[] m_factorSteps;
        /// <summary>
        /// Source count of the previous call, compared with the next call's count to rescale the
        /// mix factor.
        /// </summary>
        int m_lastSourceCount = 2;
        short m_maxThreshold;
        short m_minThreshold;
        /// <summary>
        /// Multiplier ApplyGain actually uses; after each block it moves 0.01 toward m_gain or away
        /// from clipping.
        /// </summary>
        double m_gainFactor;

        public float GetGain()
        {
            return this.m_gain;
        }

        public void SetGain(float value)
        {
            this.m_gain = value;
        }

       
        /// <summary>
        /// Returns null for null or empty input. Each source must be even-length and at least as
        /// long as the first one, which sets the output length.
        /// </summary>
        public byte[] MixFrames(IList<byte[]> sources)
        {
            if (null == sources || sources.Count == 0)
            {
                return null;
            }
            // A lone source is returned as the same array unless gain exceeds 1.0; the recorded
            // count lets the next multi-source call rescale from 1.
            if (sources.Count == 1)
            {
                this.m_lastSourceCount = sources.Count;
                if (this.m_gain > 1.0)
                {
                    return ApplyGain(sources[0]);
                }
                return sources[0];
            }

            if (sources.Count != this.m_lastSourceCount)
            {
                // Keeps the overall level roughly constant: a factor of 0.8 with 2 sources becomes
                // 0.8 * 2 / 4 = 0.4 when 4 sources arrive.
                this.m_mixFactor = this.m_mixFactor * this.m_lastSourceCount / sources.Count;
            }

            double pure = 0;
            short normallizedValue = 0;
            byte[] result = new byte[sources[0].Length];
            for (int i = 0; i < result.Length; i += 2)
            {
                pure = 0;

                for (int h = 0; h < sources.Count; h++)
                {
                    pure += BitConverter.ToInt16(sources[h], i);
                }

                pure *= this.m_mixFactor;

                // The new factor only affects the following samples; this sample is still clipped
                // to 32767 below.
                if (pure >= this.m_maxThreshold)//如果超过阈值
                {
                    for (int j = this.m_factorSteps.Length - 1; j >= 0; j--)
                    {
                        if (pure * this.m_factorSteps[j] <= this.m_maxThreshold)
                        {
                            this.m_mixFactor = this.m_factorSteps[j];
                            break;
                        }
                    }

                    if (pure > 32767.0)
                    {
                        normallizedValue = 32767;
                    }
                    else
                    {
                        normallizedValue = (short)pure;
                    }
                }
                else if (pure <= this.m_minThreshold) //如果小于阈值
                {
                    for (int j = this.m_factorSteps.Length - 1; j >= 0; j--)
                    {
                        if (pure * this.m_factorSteps[j] >= this.m_minThreshold)
                        {
                            this.m_mixFactor = this.m_factorSteps[j];
                            break;
                        }
                    }

                    if (pure < -32768.0)
                    {
                        normallizedValue = -32768;
                    }
                    else
                    {
                        normallizedValue = (short)pure;
                    }
                }
                else//如果大于最小阈值，小于最大阈值
                {
                    normallizedValue = (short)pure;
                }

                // Recovers 1/32 of the remaining distance per sample, e.g. 0.5 becomes 0.515625,
                // so attenuation fades out over a few hundred samples.
                if (this.m_mixFactor < 1.0)
                {
                    this.m_mixFactor = (float)(this.m_mixFactor + (1.0 - this.m_mixFactor) / 32);
                }

                byte[] resultBytes = BitConverter.GetBytes(normallizedValue);
                result[i] = resultBytes[0];
                result[i + 1] = resultBytes[1];
            }
            // Recorded after the loop so the rescaling above compares against the previous call.
            this.m_lastSourceCount = sources.Count;
            if (this.m_gain > 0)
            {
                return ApplyGain(result);
            }
            return result;
        }

        /// <summary>
        /// Same algorithm as MixFrames, except each source's samples are first multiplied by its
        /// weight; partions needs an entry for every source index.
        /// </summary>
        public byte[] MixWeightedFrames(IList<byte[]> sources, IList<float> partions)
        {
            if (null == sources || sources.Count == 0)
            {
                return null;
            }
            if (sources.Count == 1)
            {
                this.m_lastSourceCount = sources.Count;
                if (this.m_gain > 1.0)
                {
                    return ApplyGain(sources[0]);
                }
                return sources[0];
            }

            if (sources.Count != this.m_lastSourceCount)
            {
                this.m_mixFactor = this.m_mixFactor * this.m_lastSourceCount / sources.Count;
            }

            double pure = 0;
            short normallizedValue = 0;
            byte[] result = new byte[sources[0].Length];
            for (int i = 0; i < result.Length; i += 2)
            {
                pure = 0;

                for (int h = 0; h < sources.Count; h++)
                {
                    pure += BitConverter.ToInt16(sources[h], i) * partions[h];
                }

                pure *= this.m_mixFactor;

                if (pure >= this.m_maxThreshold)//如果超过阈值
                {
                    for (int j = this.m_factorSteps.Length - 1; j >= 0; j--)
                    {
                        if (pure * this.m_factorSteps[j] <= this.m_maxThreshold)
                        {
                            this.m_mixFactor = this.m_factorSteps[j];
                            break;
                        }
                    }

                    if (pure > 32767.0)
                    {
                        normallizedValue = 32767;
                    }
                    else
                    {
                        normallizedValue = (short)pure;
                    }
                }
                else if (pure <= this.m_minThreshold) //如果小于阈值
                {
                    for (int j = this.m_factorSteps.Length - 1; j >= 0; j--)
                    {
                        if (pure * this.m_factorSteps[j] >= this.m_minThreshold)
                        {
                            this.m_mixFactor = this.m_factorSteps[j];
                            break;
                        }
                    }

                    if (pure < -32768.0)
                    {
                        normallizedValue = -32768;
                    }
                    else
                    {
                        normallizedValue = (short)pure;
                    }
                }
                else//如果大于最小阈值，小于最大阈值
                {
                    normallizedValue = (short)pure;
                }

                if (this.m_mixFactor < 1.0)
                {
                    this.m_mixFactor = (float)(this.m_mixFactor + (1.0 - this.m_mixFactor) / 32);
                }

                byte[] resultBytes = BitConverter.GetBytes(normallizedValue);
                result[i] = resultBytes[0];
                result[i + 1] = resultBytes[1];
            }
            this.m_lastSourceCount = sources.Count;
                if (this.m_gain > 0)
                {
                return ApplyGain(result);
                }
            return result;
        }
    

        /// <summary>
        /// Scales every sample by m_gainFactor, clipping to the short range and counting clipped
        /// samples, then nudges m_gainFactor for the next block. Returns a new array; source must
        /// have an even length.
        /// </summary>
        public byte[] ApplyGain(byte[] source)
        {
            byte[] destByte = new byte[source.Length];
            int overflowCount = 0;
            double tempFData;
            short nValue;
            byte[] temp;

            for (int bytePos = 0; bytePos < source.Length; bytePos += 2)
            {
                tempFData = BitConverter.ToInt16(source, bytePos);
                tempFData *= this.m_gainFactor;

                if (tempFData >= 32767.0)
                {
                    nValue = 32767;
                    overflowCount++;
                }
                else if (tempFData <= -32768.0)
                {
                    nValue = -32768;
                    overflowCount++;
                }
                else
                {
                    nValue = (short)tempFData;
                }

                temp = BitConverter.GetBytes(nValue);

                destByte[bytePos] = temp[0];
                destByte[bytePos + 1] = temp[1];
            }

            // Order matters: a factor above the target always steps down first. Otherwise
            // overflowCount * 2 is the clipped byte count, so with a 960-byte block up to 24
            // clipped samples raises the factor toward m_gain, more than 48 lowers it, and 25 to
            // 48 leaves it unchanged.
            if (this.m_gainFactor > this.m_gain)//超过设定的增益，逐步回落
            {
                this.m_gainFactor -= 0.01;
            }
            else if (overflowCount * 2 <= 0.05 * source.Length)//溢出很少，逐步靠近设定的增益
            {
                if (this.m_gainFactor < this.m_gain)
                {
                    this.m_gainFactor += 0.01;
                }
            }
            else if (overflowCount * 2 > 0.1 * source.Length)//溢出较多，逐步减小放大倍数
            {
                // Lowering stops once the factor is below 1.01, so clipping alone does not push it
                // under about 1.0.
                if (this.m_gainFactor >= 1.01)
                {
                    this.m_gainFactor -= 0.01;
                }
            }
            return destByte;
        }

        /// <summary>
        /// Stateless scaling by nValue with clipping; a factor of exactly 1 returns the same array
        /// rather than a copy.
        /// </summary>
        public static byte[] ScaleSamples(byte[] source, float nValue)
        {
            if (nValue == 1)
            {
                return source;
            }

            byte[] destByte = new byte[source.Length];
            double tempFData;
            short nTempData;
            byte[] temp;

            for (int i = 0; i < source.Length; i += 2)
            {
                tempFData = BitConverter.ToInt16(source, i);
                tempFData *= nValue;

                if (tempFData >= 32767.0)
                {
                    nTempData = 32767;
                }
                else if (tempFData <= -32768.0)
                {
                    nTempData = -32768;
                }
                else
                {
                    nTempData = (short)tempFData;
                }

                temp = BitConverter.GetBytes(nTempData);

                destByte[i] = temp[0];
                destByte[i + 1] = temp[1];
            }

            return destByte;
        }
    }
}
