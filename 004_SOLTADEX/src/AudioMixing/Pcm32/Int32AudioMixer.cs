using ESBasic;
using System;
using System.Collections.Generic;
using System.Text;

namespace AudioMixing.Pcm32
{
    /// <summary>
    /// Operate audio data directly. Linear Enhancer
    /// The input data is always pcm format.
    /// </summary>
    class Int32AudioMixer : IAudioMixer 
    {
        /// <summary>
        /// Scales and mixes raw 32-bit PCM sample buffers. Gain is applied only when it is set
        /// above 1.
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
        /// Samples are read in host byte order. The output length follows the first buffer. Every
        /// other buffer must be at least that long, and the length must be a multiple of 4, or
        /// BitConverter throws. Null or empty input returns null.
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
                int mixValue = 0;

                byte[] data;
                double temp;
                byte[] tempBytes = new byte[buffers[0].Length];

                for (int m = 0; m < tempBytes.Length; m += 4)
                {

                    // Samples are summed as a double so the total of several ints cannot wrap
                    // before clamping. For example, 2,000,000,000 + 2,000,000,000 = 4e9, which
                    // clamps to int.MaxValue.
                    temp = 0;
                    for (int n = 0; n < buffers.Count; n++)
                    {
                        temp += BitConverter.ToInt32(buffers[n], m);
                    }
                    temp *= this.ratio;

                    if (temp >= int.MaxValue)
                    {
                        for (int k = this.autoRatioSeries.Length - 1; k >= 0; k--)
                        {
                            if (temp / this.autoRatioSeries[k] < int.MaxValue)
                            {
                                this.ratio = this.ratio / this.autoRatioSeries[k];
                                break;
                            }
                        }
                        mixValue = int.MaxValue;
                    }
                    else if (temp <= int.MinValue)
                    {
                        for (int k = this.autoRatioSeries.Length - 1; k >= 0; k--)
                        {
                            if (temp / this.autoRatioSeries[k] > int.MinValue)
                            {
                                this.ratio = this.ratio / this.autoRatioSeries[k];
                                break;
                            }
                        }
                        mixValue = int.MinValue;
                    }
                    else
                    {
                        mixValue = (int)temp;
                    }

                    //最优化增益
                    if (this.ratio < 1)
                    {
                        this.ratio = (float)(this.ratio + (1.0 - this.ratio) / 32);
                    }

                    data = BitConverter.GetBytes(mixValue);
                    tempBytes[m] = data[0];
                    tempBytes[m + 1] = data[1];
                    tempBytes[m + 2] = data[2];
                    tempBytes[m + 3] = data[3];
                }
                return this.step > 1 ? this.ApplyAutoGain(tempBytes) : tempBytes;
            }
        }

        /// <summary>
        /// Scales every sample by prefectRatio, clamps it to the int range and counts the clamped
        /// samples. It then moves prefectRatio by 0.01 per call. prefectRatio starts at 0, so
        /// output rises from silence; reaching a Gain of 2 takes 200 calls.
        /// </summary>
        public byte[] ApplyAutoGain(byte[] buffer)
        {
            byte[] data = new byte[buffer.Length];
            int overflowCount = 0;
            for (int i = 0; i < buffer.Length; )
            {
                //获取原始sample
                double v = BitConverter.ToInt32(buffer, i);
                v *= this.prefectRatio;
                int temp = 0;
                if (v >= int.MaxValue)
                {
                    temp = int.MaxValue;
                    overflowCount++;
                }
                else if (v <= int.MinValue)
                {
                    temp = int.MinValue;
                    overflowCount++;
                }
                else
                {
                    temp = (int)v;
                }

                //数据填充
                byte[] tempArr = BitConverter.GetBytes(temp);
                data[i] = tempArr[0];
                data[i + 1] = tempArr[1];
                data[i + 2] = tempArr[2];
                data[i + 3] = tempArr[3];

                i += 4;
            }

            // The counts are compared against bytes, and there are four bytes per sample. The
            // ratio rises toward Gain while at most 10% of samples clip. It falls only when more
            // than 20% clip and it is at least 1.01. Between those limits it holds.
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
