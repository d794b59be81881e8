/*
 * Loads the embedded Last Prism ambience WAV and checks the clip's name, channel count, rate and
 * sample count against the file length. It also checks that an unknown resource name fails with a
 * message listing the available names.
 */
using System.IO;
using TerrariaCards.Audio;
using UnityEngine;
using Xunit;

namespace TerrariaCards.Tests
{
    public class WavLoaderTests
    {
        private const string Ambience = "TerrariaCards.Sounds.LastPrism_Ambience.wav";

        [Fact]
        public void LoadsTheShippedAmbienceIntoAClip()
        {
            long fileLength;
            using (Stream stream = typeof(WavLoader).Assembly.GetManifestResourceStream(Ambience))
                fileLength = stream.Length;

            AudioClip clip = WavLoader.LoadEmbedded(Ambience);

            // The clip is named after the resource, without the ".wav" extension.
            Assert.Equal("TerrariaCards.Sounds.LastPrism_Ambience", clip.name);
            Assert.Equal(1, clip.channels);
            Assert.Equal(44100, clip.frequency);
            // A plain 44-byte header, then two bytes a mono frame.
            Assert.Equal((fileLength - 44) / 2, clip.samples);
        }

        [Fact]
        public void AnUnknownNameListsTheEmbeddedNames()
        {
            // The message names both the missing resource and the ones that exist.
            FileNotFoundException error = Assert.Throws<FileNotFoundException>(() => WavLoader.LoadEmbedded("TerrariaCards.Sounds.Missing.wav"));

            Assert.Contains("TerrariaCards.Sounds.Missing.wav", error.Message);
            Assert.Contains(Ambience, error.Message);
        }
    }
}
