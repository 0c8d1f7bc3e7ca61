using System.Collections.Generic;

namespace AudioMixing.Pcm8
{
    /// <summary>
    /// Operate audio data directly. Linear Enhancer
    /// The input data is always 8-bit pcm format.
    /// </summary>
    class ByteAudioMixer : IAudioMixer
    {
        /// <summary>
        /// Scales and mixes unsigned 8-bit PCM buffers, one byte per sample. Gain is applied only
        /// when it is set above 1.
        /// </summary>
        private float step = 1;
        private double ratio = 1.0;
        private double[] autoRatioSeries = new double[] { 5, 4, 3.5, 3, 2.5, 2};
        private double prefectRatio = 0;

        #region IAudioMixer Members

        public float Gain
        {
            get
            {
                return this.step;
            }
            set
            {
                this.step = value;
            }
        }

        /// <summary>
        /// Sums to 0..255 are clamped. The output length follows the first buffer, and each other
        /// buffer must be at least that long or indexing throws. Null or empty input returns null.
        /// </summary>
        public byte[] Mix(IList<byte[]> buffers)
        {
            if (buffers == null || buffers.Count == 0)
            {
                return null;
            }
            else if (buffers.Count == 1)
            {
                // A single buffer is not mixed. If Gain is not above 1, the caller gets the same
                // array back.
                return this.step > 1 ? this.ApplyAutoGain(buffers[0]) : buffers[0];
            }
            else
            {
                double temp = 0;
                byte mixValue = 0;
                byte[] tempBytes = new byte[buffers[0].Length];

                for (int m = 0; m < tempBytes.Length; m++)
                {
                    // Summing as a double keeps the total exact. For example, 200 + 100 = 300,
                    // which clamps to 255.
                    temp = 0;
                    for (int n = 0; n < buffers.Count; n++)
                    {
                        temp += buffers[n][m];
                    }
                    temp *= this.ratio;

                    if (temp >= 255)
                    {
                        for (int k = this.autoRatioSeries.Length - 1; k >= 0; k--)
                        {
                            if (temp / this.autoRatioSeries[k] < 255)
                            {
                                this.ratio = this.ratio / this.autoRatioSeries[k];
                                break;
                            }
                        }
                        mixValue = byte.MaxValue;
                    }
                    else if (temp <= 0)
                    {
                        for (int k = this.autoRatioSeries.Length - 1; k >= 0; k--)
                        {
                            if (temp * this.autoRatioSeries[k] > 0)
                            {
                                this.ratio = this.autoRatioSeries[k];
                                break;
                            }
                        }
                        mixValue = byte.MinValue;
                    }
                    else
                    {
                        mixValue = (byte)temp;
                    }

                    //最优化增益
                    if (this.ratio < 1)
                    {
                        this.ratio = (float)(this.ratio + (1.0 - this.ratio) / 32);
                    }

                    tempBytes[m] = mixValue;
                }
                return this.step > 1 ? this.ApplyAutoGain(tempBytes) : tempBytes;
            }
        }

        /// <summary>
        /// Scales each byte by prefectRatio and clamps it to 0..255. Samples that land on 0 also
        /// count as clamped.
        /// </summary>
        public byte[] ApplyAutoGain(byte[] buffer)
        {
            byte[] data = new byte[buffer.Length];
            int overflowCount = 0;
            for (int i = 0; i < buffer.Length; i++)
            {
                //获取原始sample
                double v = buffer[i];
                v *= this.prefectRatio;
                byte temp = 0;
                if (v >= 255)
                {
                    temp = 255;
                    overflowCount++;
                }
                else if (v <= 0)
                {
                    temp = 0;
                    overflowCount++;
                }
                else
                {
                    temp = (byte)v;
                }

                //数据填充
                data[i] = temp;
            }

            // The ratio first falls by 0.01 per call while it is above Gain. After that it rises
            // while at most 2.5% of samples clip. It falls only when more than 5% clip and it is
            // at least 1.01. Between those limits it holds.
            if (this.prefectRatio > this.step)
            {
                this.prefectRatio -= 0.01;
            }
            else if (overflowCount * 2 <= 0.05 * buffer.Length)
            {
                if (this.prefectRatio < this.step)
                {
                    this.prefectRatio += 0.01;
                }
            }
            else if (overflowCount * 2 > 0.1 * buffer.Length && this.prefectRatio >= 1.01)
            {
                this.prefectRatio -= 0.01;
            }
            return data;
        }

        #endregion

    }
}
