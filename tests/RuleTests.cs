/*
 * Calls the command collection's value checks and the WAV header reader directly, with no
 * instrument or child process.
 */
using System;
using System.IO;
using System.Text;

using PQC3048DotNetInterface;
using Xunit;

namespace PqcCommandLineUtility.Tests
{
    /// <summary>
    /// The value checks and the WAV header rules the options rest on.
    /// </summary>
    public class RuleTests
    {
        [Fact]
        public void IsLegalValueHasInclusiveBoundsAndWantsTheSettingsType()
        {
            PQC3048InstrumentCommandCollection commandCollection = new PQC3048InstrumentCommandCollection();

            // Both ends of the clock range are legal, and one step past either end is not.
            Assert.True(commandCollection.isLegalValue(PQC3048Setting.CLOCK_FREQUENCY, 500000));
            Assert.True(commandCollection.isLegalValue(PQC3048Setting.CLOCK_FREQUENCY, 4000000));
            Assert.False(commandCollection.isLegalValue(PQC3048Setting.CLOCK_FREQUENCY, 499999));
            Assert.False(commandCollection.isLegalValue(PQC3048Setting.CLOCK_FREQUENCY, 4000001));
            Assert.True(commandCollection.isLegalValue(PQC3048Setting.VDD_LEVEL, 3.3f));
            Assert.False(commandCollection.isLegalValue(PQC3048Setting.VDD_LEVEL, 3.31f));
            // A double 3.3 is refused even though 3.3f passes, which is why the program parses VDD
            // as a float.
            Assert.False(commandCollection.isLegalValue(PQC3048Setting.VDD_LEVEL, 3.3));
        }

        [Fact]
        public void ReadWavHeaderRejectsNonWaveAndTooShortFiles()
        {
            // The bytes are a RIFF header whose form type is not WAVE, so the reader must reject
            // them.
            Exception notWave = Assert.Throws<Exception>(() => readWavHeader(Encoding.ASCII.GetBytes("RIFF\0\0\0\0AVI LIST")));
            Assert.Equal("InvalidWaveformFile", notWave.Message);

            MemoryStream tooShort = new MemoryStream();
            BinaryWriter writer = new BinaryWriter(tooShort);
            // A mono 16-bit header for one sample fewer than the minimum, followed by 2 bytes per
            // sample of data.
            WavFile.WriteHeader(writer, 16, WavFile.minimumLengthInSamples - 1, 1, 48000, null);
            writer.Write(new byte[2 * (WavFile.minimumLengthInSamples - 1)]);

            Exception shortWave = Assert.Throws<Exception>(() => readWavHeader(tooShort.ToArray()));
            Assert.Equal("File is too short", shortWave.Message);
        }

        private static WavHdrInfo readWavHeader(byte[] fileBytes)
        {
            return WavFile.ReadWavHeader(new WavFileParser(new BinaryReader(new MemoryStream(fileBytes))));
        }
    }
}
