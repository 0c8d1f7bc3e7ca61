using System;

namespace SpectrumAnalysis {
    class DecibelMeter {
        public static int ComputeAverageLevel(byte[] data) {
            int result = 0;
            if (data != null && data.Length > 0) {
                // An odd trailing byte is dropped; 320 bytes give 160 samples.
                double[] _array = new double[data.Length / 2];
                for (int i = 0; i < _array.Length; i++) {
                    _array[i] = BitConverter.ToInt16(data, i * 2);
                }

                bool hasValue = true;
                // Stops at the first nonzero sample; empty or all-zero input returns 0.
                for (int i = 0; i < _array.Length; i++) {
                    if (_array[i] != 0) {

                        hasValue = false;
                        break;
                    }
                }
                if (hasValue == false) {
                    double[] fft = ComputeSpectrum(_array);
                    double result2 = 0;
                    foreach (double d in fft) {
                        result2 += d;
                    }
                    // Average dB over the spectrum bins, truncated toward zero.
                    result = (int)(result2 / fft.Length);
                }
            }
            return result;
        }

        public static double[] ComputeSpectrum(double[] samples) {
            int n = samples.Length;
            // Floor of log2 n; 160 samples give m = 7.
            int m = (int)(Math.Log(n) / Math.Log(2));
            int halfSize = n / 2;
            int shift = m - 1;
            double[] real = new double[n];
            double[] imag = new double[n];
            double[] results = new double[halfSize];
            for (int i = 0; i < n; i++) {
                real[i] = samples[i];
                imag[i] = 0;
            }
            int k = 0;
            // Each stage pairs k with k + halfSize, then halves the span and shift; results end up
            // in bit-reversed order.
            for (int stage = 1; stage <= m; stage++) {
                while (k < n) {
                    for (int j = 1; j <= halfSize; j++) {
                        double reversed = ReverseBits(k >> shift, m);
                        double angle = 2 * Math.PI * reversed / n;
                        double cos = Math.Cos(angle);
                        double sin = Math.Sin(angle);
                        if (k + halfSize < n) {
                            double tempReal = real[k + halfSize] * cos + imag[k + halfSize] * sin;
                            double tempImag = imag[k + halfSize] * cos - real[k + halfSize] * sin;
                            real[k + halfSize] = real[k] - tempReal;
                            imag[k + halfSize] = imag[k] - tempImag;
                            real[k] += tempReal;
                            imag[k] += tempImag;
                        }
                        k++;
                    }
                    k += halfSize;
                }
                k = 0;
                shift--;
                halfSize /= 2;
            }
            int index;
            /* Move each value to its bit-reversed position */
            for (k = 0; k < n; k++) {
                index = ReverseBits(k, m);
                // Swapping only when index > k moves each pair once.
                if (index > k) {
                    double t_real = real[k];
                    double t_imag = imag[k];
                    real[k] = real[index];
                    imag[k] = imag[index];
                    real[index] = t_real;
                    imag[index] = t_imag;
                }
            }
            // Magnitude in dB as 10·log10(|X|); only the first n/2 bins are returned.
            for (int i = 0; i < n / 2; i++) {
                results[i] = 10 * Math.Log10((float)Math.Sqrt(real[i] * real[i] + imag[i] * imag[i]));
            }

            return results;
        }

        /// <summary>
        /// Reverses the low bitCount bits; 6 (110) with 3 bits gives 3 (011).
        /// </summary>
        private static int ReverseBits(int value, int bitCount) {
            int tempInteger = value;
            int temp = 0;
            for (int i = 1; i <= bitCount; i++) {
                int half = tempInteger / 2;
                temp = 2 * temp + tempInteger - 2 * half;
                tempInteger = half;
            }
            return temp;
        }
    }
}
