/*
 * Runs AudioCompressor.Compress, the job behind the Compress button, on WAV files that each test
 * writes into its own temp folder, and reads the results back with NAudio.
 */
using System;
using System.IO;
using System.Linq;
using NAudio.Wave;
using Xunit;

namespace SyroTra.Tests
{
    /// <summary>
    /// xUnit builds a new instance for each test, so every test writes into its own temp folder,
    /// and Dispose removes that folder with everything in it.
    /// </summary>
    public class AudioCompressorTests : IDisposable
    {
        private const int Rate = 44100;
        private readonly string folder = Directory.CreateTempSubdirectory("syrotra").FullName;

        public void Dispose() => Directory.Delete(folder, true);

        // One second of a quiet 440 Hz tone, then one second of a loud one, in 16-bit stereo.
        private string WriteQuietThenLoud()
        {
            string path = Path.Combine(folder, "song.wav");
            using var writer = new WaveFileWriter(path, new WaveFormat(Rate, 16, 2));
            for (int n = 0; n < 2 * Rate; n++)
            {
                // The amplitude is 0.05 (about -26 dB) for the first Rate frames and 0.8 (about
                // -1.9 dB) after that.
                float s = (n < Rate ? 0.05f : 0.8f) * (float)Math.Sin(2 * Math.PI * 440 * n / Rate);
                writer.WriteSample(s);
                writer.WriteSample(s);
            }
            return path;
        }

        private static float[] ReadSamples(string path)
        {
            using var reader = new AudioFileReader(path);
            // AudioFileReader serves 32-bit floats, so Length in bytes divided by 4 is the count
            // of interleaved samples. Take(read) drops any slots the read left unfilled.
            var samples = new float[reader.Length / 4];
            int read = reader.Read(samples, 0, samples.Length);
            return samples.Take(read).ToArray();
        }

        /// <summary>
        /// The indexes count interleaved samples, not frames. For stereo, Rate..2 * Rate covers
        /// frames 22050 to 44100, which is the second half of the first second.
        /// </summary>
        private static float Peak(float[] samples, int from, int to) =>
            samples.Skip(from).Take(to - from).Max(Math.Abs);

        /// <summary>
        /// For example, 1.0 gives 0 dB and 0.5 gives about -6.02 dB. A linear value of zero gives
        /// negative infinity.
        /// </summary>
        private static float Db(float linear) => 20 * (float)Math.Log10(linear);

        [Fact]
        public void Compress_WritesA16BitWavPeakingAtMinusOneDbPlusGain()
        {
            string input = WriteQuietThenLoud();
            string output = Path.Combine(folder, "song_compressed.wav");
            string quieter = Path.Combine(folder, "quieter.wav");

            // The two calls differ only in gain (0 and -6 dB) and write separate files, so their
            // peaks can be compared.
            AudioCompressor.Compress(input, output, 0f);
            AudioCompressor.Compress(input, quieter, -6f);

            using (var written = new WaveFileReader(output))
            {
                Assert.Equal(WaveFormatEncoding.Pcm, written.WaveFormat.Encoding);
                Assert.Equal(16, written.WaveFormat.BitsPerSample);
                Assert.Equal(Rate, written.WaveFormat.SampleRate);
                Assert.Equal(2, written.WaveFormat.Channels);
                Assert.Equal(2 * Rate, written.SampleCount);
            }

            float[] before = ReadSamples(input);
            float[] after = ReadSamples(output);
            // The precision of 1 compares to one decimal place. The peaks must sit at -1 dB and -7
            // dB, so the gain is applied on top of a -1 dB peak.
            Assert.Equal(-1f, Db(after.Max(Math.Abs)), 1);
            Assert.Equal(-7f, Db(ReadSamples(quieter).Max(Math.Abs)), 1);

            // The second half of each part, once the envelope has settled: loud over quiet.
            float Spread(float[] s) => Peak(s, 3 * Rate, 4 * Rate) / Peak(s, Rate, 2 * Rate);
            // In the input the ratio is about 0.8 / 0.05 = 16, so the output must fall under
            // roughly 8.
            Assert.True(Spread(after) < Spread(before) / 2, $"{Spread(after)} vs {Spread(before)}");
        }

        [Fact]
        public void Compress_RejectsEmptyPathsAndFilesWithoutSamples()
        {
            string empty = Path.Combine(folder, "empty.wav");
            // Disposing the writer at once leaves a valid header with no sample data.
            new WaveFileWriter(empty, new WaveFormat(Rate, 16, 1)).Dispose();
            string output = Path.Combine(folder, "out.wav");

            // Paths are checked first, so a blank input or output path fails before the file is
            // read. Valid paths to a file with no samples throw InvalidOperationException.
            Assert.Throws<ArgumentException>(() => AudioCompressor.Compress(" ", output, 0f));
            Assert.Throws<ArgumentException>(() => AudioCompressor.Compress(empty, "", 0f));
            Assert.Throws<InvalidOperationException>(() => AudioCompressor.Compress(empty, output, 0f));
        }

        [Fact]
        public void Compress_LeavesNearSilenceUnscaled()
        {
            // Far under the -1 dB target, so any normalization would make it audible.
            string input = Path.Combine(folder, "hush.wav");
            // A constant 5e-7 is about -126 dB, written as mono IEEE float.
            using (var writer = new WaveFileWriter(input, WaveFormat.CreateIeeeFloatWaveFormat(Rate, 1)))
                writer.WriteSamples(Enumerable.Repeat(5e-7f, Rate).ToArray(), 0, Rate);
            string output = Path.Combine(folder, "hush_compressed.wav");

            AudioCompressor.Compress(input, output, 0f);

            float[] written = ReadSamples(output);
            Assert.Equal(Rate, written.Length);
            // Left unscaled, 5e-7 is far below one 16-bit step (1/32768, about 3e-5), so every
            // sample reads back as exactly 0.
            Assert.All(written, s => Assert.Equal(0f, s));
        }
    }
}
