/*
 * Reads a WAV file from the assembly's embedded resources and turns it into a Unity AudioClip.
 * LoadEmbedded walks the RIFF chunks to collect the format fields and the raw sample bytes. It
 * then checks that they describe 16-bit PCM with one or two channels, converts each sample to a
 * float and fills a new clip with them. ReadFourCC reads the four-byte ASCII tags for the header
 * and each chunk. A missing resource or bad or unsupported data throws an exception rather than
 * returning null.
 */
using System;
using System.IO;
using System.Text;
using UnityEngine;

namespace TerrariaCards.Audio
{
    // Loads uncompressed 16-bit PCM WAV files embedded in the mod assembly.
    public static class WavLoader
    {
        /// <summary>
        /// resourceName must be the full manifest resource name; if it is not found, the exception
        /// message lists every embedded name to help pick the right one.
        /// </summary>
        public static AudioClip LoadEmbedded(string resourceName)
        {
            System.Reflection.Assembly assembly = typeof(WavLoader).Assembly;
            using (Stream stream = assembly.GetManifestResourceStream(resourceName))
            {
                if (stream == null)
                    throw new FileNotFoundException(
                        "Embedded WAV not found: " + resourceName +
                        "\nAvailable resources:\n" + string.Join("\n", assembly.GetManifestResourceNames()));

                using (BinaryReader reader = new BinaryReader(stream, Encoding.ASCII))
                {
                    string riffId = ReadFourCC(reader);
                    reader.ReadUInt32(); // RIFF size; chunks are also bounds checked below.
                    string format = ReadFourCC(reader);

                    if (riffId != "RIFF" || format != "WAVE")
                        throw new InvalidDataException("File is not a RIFF WAV.");

                    ushort audioFormat = 0;
                    ushort channelCount = 0;
                    int sampleRate = 0;
                    ushort bitsPerSample = 0;
                    byte[] pcmData = null;
                    bool hasFormat = false;

                    // A chunk header needs 8 bytes (tag plus size), so a shorter trailing fragment
                    // ends the loop unread; a repeated chunk overwrites what an earlier one of the
                    // same tag set.
                    while (reader.BaseStream.Position + 8 <= reader.BaseStream.Length)
                    {
                        string chunkId = ReadFourCC(reader);
                        uint chunkSize = reader.ReadUInt32();
                        // The end is worked out before the body is read, so the position can be
                        // reset at the bottom of the loop however much of the body was consumed.
                        long chunkEnd = reader.BaseStream.Position + chunkSize;
                        if (chunkEnd > reader.BaseStream.Length)
                            throw new InvalidDataException("Invalid WAV chunk size.");

                        if (chunkId == "fmt ")
                        {
                            // Only the first 16 bytes are read; longer format chunks have their
                            // extra bytes skipped when the position is reset below.
                            if (chunkSize < 16)
                                throw new InvalidDataException("Invalid WAV format chunk.");

                            audioFormat = reader.ReadUInt16();
                            channelCount = reader.ReadUInt16();
                            sampleRate = reader.ReadInt32();
                            reader.ReadUInt32(); // Byte rate.
                            reader.ReadUInt16(); // Block alignment.
                            bitsPerSample = reader.ReadUInt16();
                            hasFormat = true;
                        }
                        else if (chunkId == "data")
                        {
                            // BinaryReader.ReadBytes takes an int, so sizes above int.MaxValue
                            // cannot be read in one call.
                            if (chunkSize > int.MaxValue)
                                throw new InvalidDataException("WAV audio data is too large.");
                            pcmData = reader.ReadBytes((int)chunkSize);
                        }

                        // RIFF pads odd-sized chunks to an even length: a 7-byte body starting at
                        // 100 ends at 107 and the next chunk starts at 108; Math.Min covers a
                        // final pad byte that is absent.
                        long nextChunk = chunkEnd + (chunkSize % 2);
                        reader.BaseStream.Position = Math.Min(nextChunk, reader.BaseStream.Length);
                    }

                    if (!hasFormat || pcmData == null)
                        throw new InvalidDataException("WAV is missing format or audio data.");
                    // Format tag 1 is uncompressed PCM in the WAV standard.
                    if (audioFormat != 1 || bitsPerSample != 16)
                        throw new NotSupportedException("Use uncompressed 16-bit PCM WAV audio.");
                    if (channelCount < 1 || channelCount > 2 || sampleRate <= 0)
                        throw new InvalidDataException("Unsupported WAV channel count or sample rate.");

                    // Each 16-bit sample is 2 bytes, so a stereo frame is 4: 44,100 data bytes in
                    // stereo give 11,025 frames.
                    int bytesPerFrame = channelCount * 2;
                    if (pcmData.Length % bytesPerFrame != 0)
                        throw new InvalidDataException("Incomplete WAV sample data.");

                    int frameCount = pcmData.Length / bytesPerFrame;
                    if (frameCount == 0)
                        throw new InvalidDataException("WAV contains no audio samples.");

                    // Samples stay interleaved by channel as stored in the file, which is the
                    // layout AudioClip.SetData takes.
                    float[] samples = new float[frameCount * channelCount];
                    using (MemoryStream pcmStream = new MemoryStream(pcmData))
                    using (BinaryReader pcmReader = new BinaryReader(pcmStream))
                    {
                        for (int i = 0; i < samples.Length; i++)
                        {
                            short value = pcmReader.ReadInt16();
                            // Dividing by 32768 maps -32768 to exactly -1 and 32767 to about
                            // 0.99997.
                            samples[i] = value / 32768f;
                        }
                    }

                    // The clip name drops only the last extension, so
                    // "TerrariaCards.Assets.Hit.wav" becomes "TerrariaCards.Assets.Hit"; the final
                    // false creates a non-streamed clip that holds all samples.
                    AudioClip clip = AudioClip.Create(
                        Path.GetFileNameWithoutExtension(resourceName),
                        frameCount,
                        channelCount,
                        sampleRate,
                        false);

                    // SetData reports failure through its return value, which is turned into an
                    // exception here.
                    if (clip == null || !clip.SetData(samples, 0))
                        throw new InvalidOperationException("Unity could not load WAV samples.");

                    return clip;
                }
            }
        }

        /// <summary>
        /// Near the end of the stream ReadBytes can return fewer than 4 bytes, giving a short
        /// string that fails every tag comparison.
        /// </summary>
        private static string ReadFourCC(BinaryReader reader)
        {
            return Encoding.ASCII.GetString(reader.ReadBytes(4));
        }
    }
}
