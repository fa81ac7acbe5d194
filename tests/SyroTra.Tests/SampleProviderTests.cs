/*
 * SimpleCompressor and BufferSampleProvider, read the way AudioCompressor chains them.
 */
using System;
using System.Linq;
using NAudio.Wave;
using Xunit;

namespace SyroTra.Tests
{
    public class SampleProviderTests
    {
        private static readonly WaveFormat Mono = WaveFormat.CreateIeeeFloatWaveFormat(44100, 1);

        // The settings AudioCompressor uses: -18 dB, 3:1, 5 ms, 100 ms, +3 dB.
        private static float[] Compress(float level, int count, int channels = 1)
        {
            var format = WaveFormat.CreateIeeeFloatWaveFormat(44100, channels);
            // The source is count interleaved samples, all at the same level.
            var source = new BufferSampleProvider(Enumerable.Repeat(level, count).ToArray(), format);
            var compressor = new SimpleCompressor(source, -18f, 3f, 5f, 100f, 3f);
            var buffer = new float[count];
            // A single Read must fill the whole buffer.
            Assert.Equal(count, compressor.Read(buffer, 0, count));
            return buffer;
        }

        [Fact]
        public void SimpleCompressor_AppliesOnlyMakeupGainUnderTheThreshold()
        {
            // 1.4125 is +3 dB as a linear factor. At 0.05 (about -26 dB) the level stays under -18
            // dB, so only the makeup gain applies.
            Assert.All(Compress(0.05f, 4410), s => Assert.Equal(0.05f * 1.4125f, s, 3));
        }

        [Fact]
        public void SimpleCompressor_CutsASteadyLevelAboveTheThreshold()
        {
            float[] output = Compress(0.5f, 44100);
            // The first sample gets only makeup gain, because the envelope has not risen yet.
            Assert.Equal(0.5f * 1.4125f, output[0], 3);
            // Once settled, 0.5 (-6 dB) is 12 dB over the threshold. At 3:1 that leaves 4 dB over,
            // so -14 dB, plus 3 dB makeup gives -11 dB, about 0.28.
            Assert.Equal(0.28f, output[^1], 2);
        }

        [Fact]
        public void SimpleCompressor_KeepsItsAttackTimeWithInterleavedChannels()
        {
            // 10 ms of a step: 441 mono samples or 441 stereo frames reach the same gain.
            float[] mono = Compress(0.5f, 441);
            // 882 interleaved samples make 441 frames. If the attack advanced once per sample
            // instead of once per frame, the last values would differ.
            float[] stereo = Compress(0.5f, 882, channels: 2);
            Assert.Equal(mono[^1], stereo[^1], 3);
        }

        [Fact]
        public void BufferSampleProvider_ServesItsSamplesOnceInSlices()
        {
            var provider = new BufferSampleProvider(new float[] { 1, 2, 3, 4, 5 }, Mono);
            var buffer = new float[4];

            // Offset 1 means buffer[0] stays 0 while the first three samples fill buffer[1..3].
            Assert.Equal(3, provider.Read(buffer, 1, 3));
            Assert.Equal(new float[] { 0, 1, 2, 3 }, buffer);
            // Only two samples remain, so the count returned is smaller than the count asked for.
            Assert.Equal(2, provider.Read(buffer, 0, 4));
            Assert.Equal(new float[] { 4, 5 }, buffer.Take(2));
            // Once the provider is used up, it returns 0.
            Assert.Equal(0, provider.Read(buffer, 0, 4));
        }

        [Fact]
        public void BufferSampleProvider_RejectsAnOffsetOutsideTheBuffer()
        {
            var provider = new BufferSampleProvider(new float[] { 1 }, Mono);
            // An offset equal to the buffer length throws even when count is 0.
            Assert.Throws<ArgumentOutOfRangeException>(() => provider.Read(new float[4], 4, 0));
            Assert.Throws<ArgumentOutOfRangeException>(() => provider.Read(new float[4], -1, 1));
        }
    }
}
