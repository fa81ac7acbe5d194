/*
 * Serves a fixed in-memory float array as an NAudio sample source. It hands out consecutive slices
 * until the array is used up and then returns 0, which ends the WAV writing. The array reference
 * is kept as given, and the position only moves forward, so one instance can be read through once.
 */
using System;
using NAudio.Wave;

namespace SyroTra
{
    public class BufferSampleProvider : ISampleProvider
    {
        private readonly float[] samples;
        private int position;

        public BufferSampleProvider(float[] samples, WaveFormat waveFormat)
        {
            this.samples = samples ?? throw new ArgumentNullException(nameof(samples));
            WaveFormat = waveFormat ?? throw new ArgumentNullException(nameof(waveFormat));
        }

        public WaveFormat WaveFormat { get; }

        public int Read(float[] buffer, int offset, int count)
        {
            ArgumentNullException.ThrowIfNull(buffer, nameof(buffer));
            // offset must lie inside buffer even when count is 0, so a zero-length buffer always
            // throws here.
            if (offset < 0 || offset >= buffer.Length)
                throw new ArgumentOutOfRangeException(nameof(offset));
            if (count < 0 || offset + count > buffer.Length)
                throw new ArgumentOutOfRangeException(nameof(count));

            // Example: with 10 samples left and count 4096, 10 are copied; every later call
            // returns 0.
            int samplesToCopy = Math.Min(samples.Length - position, count);

            if (samplesToCopy > 0)
            {
                Array.Copy(samples, position, buffer, offset, samplesToCopy);
                position += samplesToCopy;
            }

            return samplesToCopy;
        }
    }
}
