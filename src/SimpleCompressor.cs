/*
 * Wraps another sample source and applies gain reduction to each sample as it is read. A peak
 * envelope follower tracks the absolute level, using separate attack and release smoothing.
 * Whenever the envelope is above the threshold, the gain is divided by a power of the overshoot;
 * makeup gain is applied in every case. The envelope is one value shared by all interleaved
 * channels and persists across Read calls, so one instance must process a stream from start to end
 * in order.
 */
using System;
using NAudio.Wave;

namespace SyroTra
{
    public class SimpleCompressor : ISampleProvider
    {
        private readonly ISampleProvider source;
        private readonly float thresholdLinear; // threshold in linear amplitude (0..1)
        private readonly float ratio;

        // time constants
        private readonly float attackCoeff;
        private readonly float releaseCoeff;

        // how much to boost after compression
        private readonly float makeUpGain; // linear multiplier

        /// <summary>
        /// Starts at 0, so the first loud samples pull it up at the attack rate rather than jumping
        /// straight to their level.
        /// </summary>
        private float envelope; // current envelope level

        public WaveFormat WaveFormat => source.WaveFormat;

        public SimpleCompressor(
            ISampleProvider source,
            float thresholdDb,     // e.g. -18.0
            float ratio,           // e.g. 3.0
            float attackMs,        // e.g. 5
            float releaseMs,       // e.g. 100
            float makeUpGainDb)    // e.g. 3.0
        {
            this.source = source;
            this.ratio = ratio;

            // convert dB to linear
            thresholdLinear = (float)Math.Pow(10.0, thresholdDb / 20.0);
            makeUpGain = (float)Math.Pow(10.0, makeUpGainDb / 20.0);

            // convert ms to per-sample coefficients
            // The envelope steps once per interleaved sample, so the rate counts every channel.
            float sampleRate = source.WaveFormat.SampleRate * source.WaveFormat.Channels;
            // Each coefficient is exp(-1 / time in samples). At 44100 Hz mono a 5 ms attack spans
            // 220.5 samples, giving about 0.9955, and a 100 ms release gives about 0.99977. A time
            // of 0 makes the exponent negative infinity and the coefficient 0, so the envelope
            // follows the input instantly.
            attackCoeff = (float)Math.Exp(-1.0 / (attackMs * 0.001f * sampleRate));
            releaseCoeff = (float)Math.Exp(-1.0 / (releaseMs * 0.001f * sampleRate));
        }

        public int Read(float[] buffer, int offset, int count)
        {
            // Only the samples actually delivered, which can be fewer than count, are processed.
            int read = source.Read(buffer, offset, count);

            for (int i = 0; i < read; i++)
            {
                int idx = offset + i;

                float input = buffer[idx];
                float absIn = Math.Abs(input);

                // update envelope follower
                if (absIn > envelope)
                {
                    // attack
                    envelope = attackCoeff * envelope + (1.0f - attackCoeff) * absIn;
                }
                else
                {
                    // release
                    envelope = releaseCoeff * envelope + (1.0f - releaseCoeff) * absIn;
                }

                float gain;

                // At or below threshold, only makeup gain applies, so quiet passages are raised by
                // the full makeup amount.
                if (envelope > thresholdLinear)
                {
                    // compute how much to reduce gain
                    // classic: outputLevel = threshold + (inputLevel - threshold) / ratio
                    // here we only compute the gain multiplier relative to threshold:
                    float over = envelope / thresholdLinear;
                    // Example with threshold -18 dB (≈0.126), ratio 3 and makeup 3 dB (≈1.413): an
                    // envelope of 0.5 is 3.97 times over; raised to 2/3 that gives about 2.51, so
                    // the gain is ≈0.56. A -6 dB level that is 12 dB over is thus cut to 4 dB
                    // over, then raised 3 dB, to about -11 dB.
                    float reduction = (float)Math.Pow(over, 1.0f - 1.0f / ratio);
                    gain = makeUpGain / reduction;
                }
                else
                {
                    gain = makeUpGain;
                }

                // The gain comes from the smoothed envelope but is applied to the raw sample, so a
                // sudden transient is reduced only as fast as the envelope rises.
                buffer[idx] = input * gain;
            }

            return read;
        }
    }
}
