/*
 * Runs the whole processing chain for one file. The input is decoded to floats, passed through
 * SimpleCompressor and held entirely in memory while its absolute peak is tracked. It is then
 * scaled once and written as a 16-bit WAV through BufferSampleProvider. Peak normalization and the
 * user gain are folded into one factor, so the user's dB setting moves the level relative to a -1
 * dB peak. Memory use grows with file length because every sample is kept as a float.
 */
using System;
using System.Collections.Generic;
using NAudio.Wave;

namespace SyroTra
{
    public static class AudioCompressor
    {
        public static void Compress(string inputPath, string outputPath, float gainDb)
        {
            if (string.IsNullOrWhiteSpace(inputPath))
                throw new ArgumentException("Input path is empty.", nameof(inputPath));

            if (string.IsNullOrWhiteSpace(outputPath))
                throw new ArgumentException("Output path is empty.", nameof(outputPath));

            // ===== Simple compressor settings =====
            const float thresholdDb = -18.0f; // level where compression starts
            const float ratio = 3.0f; // 3:1 compression
            const float attackMs = 5.0f; // how fast it reacts
            const float releaseMs = 100.0f; // how slow it lets go
            const float makeUpGainDb = 3.0f; // extra volume after compression

            // ===== Fixed output headroom (always targets -1 dB peak) =====
            // NOTE: this is intentionally NOT exposed to the end user.
            const float outputPeakTargetDb = -1.0f;
            // -1 dB becomes 10^(-1/20), about 0.891 as a linear amplitude.
            float outputPeakTargetLinear = (float)Math.Pow(10.0, outputPeakTargetDb / 20.0);
            // ======================================

            using (var reader = new AudioFileReader(inputPath))
            {
                // Step 1: wrap the audio with our simple compressor
                var compressor = new SimpleCompressor(
                    reader.ToSampleProvider(),
                    thresholdDb,
                    ratio,
                    attackMs,
                    releaseMs,
                    makeUpGainDb
                );

                // Step 2: read all compressed samples into memory
                var compressedSamples = new List<float>();
                // One second of interleaved samples per read, always a whole number of frames: at
                // 44100 Hz stereo that is 88200 floats.
                var buffer = new float[reader.WaveFormat.SampleRate * reader.WaveFormat.Channels];
                int samplesRead;

                // First pass: track the peak sample level so we can normalize to the target
                float peakBeforeNormalize = 0.0f;

                // The compressor keeps its envelope in a field across these calls, so chunk
                // boundaries do not reset the gain; Read returns 0 once the source is exhausted.
                while ((samplesRead = compressor.Read(buffer, 0, buffer.Length)) > 0)
                {
                    for (int i = 0; i < samplesRead; i++)
                    {
                        float s = buffer[i];
                        compressedSamples.Add(s);

                        float abs = Math.Abs(s);
                        if (abs > peakBeforeNormalize)
                            peakBeforeNormalize = abs;
                    }
                }

                if (compressedSamples.Count == 0)
                    throw new InvalidOperationException("No audio samples were read from the file.");

                // Second pass: scale everything so the peak lands at -1 dB.
                // If the file is essentially silence, skip scaling to avoid divide-by-zero noise.
                float normalizeScale = 1.0f;
                if (peakBeforeNormalize > 0.000001f)
                {
                    // Example: a compressed peak of 1.2 gives 0.891 / 1.2 ≈ 0.743, which brings
                    // that loudest sample to exactly -1 dB.
                    normalizeScale = outputPeakTargetLinear / peakBeforeNormalize;
                }

                // User-chosen output volume (raw dB added on top of normalization)
                float userGainLinear = (float)Math.Pow(10.0, gainDb / 20f);
                // With gainDb = -6 the linear factor is about 0.501, so the peak lands near 0.891
                // × 0.501 ≈ 0.446; with 0 it stays at 0.891.
                float finalScale = normalizeScale * userGainLinear;

                // The list is scaled in place before ToArray copies it into the array that
                // BufferSampleProvider serves.
                for (int i = 0; i < compressedSamples.Count; i++)
                {
                    compressedSamples[i] = compressedSamples[i] * finalScale;
                }

                // Step 3: wrap the processed samples as an audio source
                var memoryProvider = new BufferSampleProvider(
                    compressedSamples.ToArray(),
                    reader.WaveFormat
                );

                // Step 4: save to a WAV file (16-bit)
                WaveFileWriter.CreateWaveFile16(outputPath, memoryProvider);
            }
        }
    }
}
