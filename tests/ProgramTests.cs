/*
 * Runs the built program as a child process against a fresh SimulatedInstrument in each using
 * block, then checks the exit code, the printed output, any written files and the simulator's
 * command log. Because each block has its own link, folder and state file, settings from one test
 * cannot leak into another. Effects on the instrument are mostly checked by running --list
 * afterwards and looking for the expected lines.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

using PQC3048DotNetInterface;
using PtdCommonDotNet;
using Xunit;

namespace PqcCommandLineUtility.Tests
{
    /// <summary>
    /// Each option, run through the program as users run it, against the instrument stand-in.
    /// </summary>
    public class ProgramTests
    {
        /// <summary>
        /// The --list lines of a newly started or restored simulator, joined in table order.
        /// </summary>
        private const string FactorySettings = "--clock-frequency 3072000\n--vdd-level 1.8\n--pdm-decimation 64";

        [Fact]
        public void IdentifyPrintsModelAndSerialNumber()
        {
            using (SimulatedInstrument instrument = new SimulatedInstrument())
            {
                var (exitCode, output) = instrument.Run("--identify");

                Assert.Equal(0, exitCode);
                // The link path appears as the port name, and connection numbering starts at 1.
                Assert.Contains("1: " + instrument.Link + " PQC-3048", output);
                Assert.Contains("SIM0001", output);
            }
        }

        [Fact]
        public void SettingsSetShowInList()
        {
            using (SimulatedInstrument instrument = new SimulatedInstrument())
            {
                var (exitCode, output) = instrument.Run("--clock-frequency", "2400000", "--vdd-level", "2.5", "--pdm-decimation", "32", "--list");

                Assert.Equal(0, exitCode);
                // One substring checks the values, the table order and the newline separators at
                // once.
                Assert.Contains("--clock-frequency 2400000\n--vdd-level 2.5\n--pdm-decimation 32", output);
            }
        }

        [Fact]
        public void SavedFileLoadsBackAfterRestore()
        {
            using (SimulatedInstrument instrument = new SimulatedInstrument())
            {
                string settingsFile = Path.Combine(instrument.Folder, "settings.txt");

                // Options run in order, so the file holds the new values before --restore resets
                // the instrument.
                instrument.Run("--clock-frequency", "2400000", "--pdm-decimation", "32", "--save-file", settingsFile, "--restore");
                Assert.Contains(FactorySettings, instrument.Run("--list").Output);

                var (exitCode, output) = instrument.Run("--load-file", settingsFile, "--list");
                Assert.Equal(0, exitCode);
                // VDD was never changed before saving, so the file brings back the factory 1.8.
                Assert.Contains("--clock-frequency 2400000\n--vdd-level 1.8\n--pdm-decimation 32", output);
            }
        }

        [Fact]
        public void SavedDefaultsHoldAfterRestart()
        {
            using (SimulatedInstrument instrument = new SimulatedInstrument())
            {
                Assert.Equal(0, instrument.Run("--vdd-level", "3.3", "--save-defaults").ExitCode);
                // The restarted simulator reuses the same state file, so this checks what the
                // instrument keeps across a power cycle.
                instrument.Restart();

                Assert.Contains("--vdd-level 3.3", instrument.Run("--list").Output);
            }
        }

        [Fact]
        public void ResetDspReachesTheInstrument()
        {
            using (SimulatedInstrument instrument = new SimulatedInstrument())
            {
                Assert.Equal(0, instrument.Run("--reset-dsp").ExitCode);
                // Stopping first makes the log reader finish, so Log is complete before it is
                // searched.
                instrument.Stop();

                Assert.Contains("RESET_DSP", instrument.Log);
            }
        }

        [Fact]
        public void CaptureToTextWritesOneLinePerSample()
        {
            using (SimulatedInstrument instrument = new SimulatedInstrument())
            {
                string textFile = Path.Combine(instrument.Folder, "pdm.txt");

                Assert.Equal(0, instrument.Run("--capture-pdm-to-text", textFile).ExitCode);

                string[] lines = File.ReadAllLines(textFile);
                // 32768 lines means 4096 captured bytes at 8 samples each; with one channel, each
                // line is a single bit.
                Assert.Equal(32768, lines.Length);
                Assert.All(lines, line => Assert.True(line == "0" || line == "1"));
                // Requiring both values rules out a capture that is all zeros or all ones.
                Assert.Contains("0", lines);
                Assert.Contains("1", lines);
            }

            // An instrument that stops answering mid-download fails the run, and the program reports it.
            using (SimulatedInstrument instrument = new SimulatedInstrument())
            {
                // Pauses the simulator in the background once the log shows that download request,
                // waiting at most 30 seconds.
                Task pause = Task.Run(() =>
                {
                    SpinWait.SpinUntil(() => instrument.Log.Contains("GET_CAPTURE_DATA 60"), 30000);
                    instrument.Pause();
                });
                var (exitCode, output) = instrument.Run("--capture-pdm-to-text", Path.Combine(instrument.Folder, "pdm.txt"));
                pause.Wait();

                Assert.Equal(1, exitCode);
                // The program prints the failure message and exits with 1 instead of hanging.
                Assert.Contains("MaxNumRetrys reached", output);
            }
        }

        [Fact]
        public void CaptureToWavWritesAReadableWave()
        {
            using (SimulatedInstrument instrument = new SimulatedInstrument())
            {
                string wavFile = Path.Combine(instrument.Folder, "pdm.wav");

                Assert.Equal(0, instrument.Run("--clock-frequency", "2400000", "--capture-pdm-to-wav", wavFile).ExitCode);

                using (BinaryReader reader = new BinaryReader(File.OpenRead(wavFile)))
                {
                    WavHdrInfo header = WavFile.ReadWavHeader(new WavFileParser(reader));
                    Assert.Equal(1, header.NumChs);
                    Assert.Equal(16, header.BitsPerSample);
                    Assert.Equal(32768, header.DurationInSamples);
                    // The header's rate follows the clock frequency set earlier in the same run.
                    Assert.Equal(2400000, header.SampleRate);
                    // The first sample after the header must be one of the two full-scale levels.
                    Assert.Equal(32767, Math.Abs(reader.ReadInt16()));
                }
            }
        }

        [Fact]
        public void TwoChannelCaptureSplitsTheData()
        {
            using (SimulatedInstrument instrument = new SimulatedInstrument())
            {
                // Set in this test process because the control here is created directly rather
                // than through the program.
                Environment.SetEnvironmentVariable("PTD_SERIAL_PORTS", instrument.Link);

                PdmDataCollection pdmData = new PQC3048Control().CapturePdmData(PdmCaptureType.TwoChannelNoCompression);

                Assert.Equal(2, pdmData.PdmDataChannelArray.Length);
                // The two-channel capture gives each channel 2048 bytes.
                Assert.All(pdmData.PdmDataChannelArray, channel => Assert.Equal(2048, channel.PdmDataArray.Length));
                Assert.Contains(pdmData.PdmDataChannelArray[1].PdmDataArray, b => b != 0);
                Assert.Equal(3072000u, pdmData.SampleRate);
            }
        }

        [Fact]
        public void HelpListsEveryOption()
        {
            using (SimulatedInstrument instrument = new SimulatedInstrument())
            {
                // An empty command line and --help must print the same help.
                foreach (string[] args in new[] { new string[0], new[] { "--help" } })
                {
                    var (exitCode, output) = instrument.Run(args);

                    Assert.Equal(0, exitCode);
                    Assert.Contains("--clock-frequency HZ", output);
                    Assert.Contains(HelpStrings.CapturePdmToWavHelpString, output);
                }
            }
        }

        [Theory]
        [InlineData("--clock-frequency", "100")]
        [InlineData("--clock-frequency", "abc")]
        [InlineData("--clock-frequency")]
        public void BadValueIsRefusedAndNothingIsSent(params string[] args)
        {
            using (SimulatedInstrument instrument = new SimulatedInstrument())
            {
                var (exitCode, output) = instrument.Run(args);

                Assert.Equal(1, exitCode);
                Assert.Contains(HelpStrings.ClockFreqHelpString, output);
                // An unchanged --list after the refused run shows that nothing reached the
                // instrument, including the "100" below the 500000 minimum.
                Assert.Contains(FactorySettings, instrument.Run("--list").Output);
            }
        }

        [Fact]
        public void UnknownOptionAndMissingInstrumentFail()
        {
            using (SimulatedInstrument instrument = new SimulatedInstrument())
            {
                // Option names must match exactly, so "--frequency" is unknown.
                Assert.Equal(1, instrument.Run("--frequency", "2400000").ExitCode);

                instrument.Stop();
                // After Stop nothing answers on the link, so withInstrument reports that no
                // instrument was found.
                var (exitCode, output) = instrument.Run("--list");

                Assert.Equal(1, exitCode);
                Assert.Contains("No PQC-3048 found", output);
            }
        }
    }
}
