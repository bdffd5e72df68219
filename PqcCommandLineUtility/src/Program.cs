/*
 * Turns the command-line words into instrument commands, carrying them out left to right. Main
 * passes the words to runOptions, which matches each word to a row of the option table, takes the
 * next word as the value when the row names one, and hands both to runOption. runOption checks the
 * value before anything is sent, and --load-file feeds a file's words back through runOptions.
 * Every command that needs the instrument goes through withInstrument, which shares one
 * PQC3048Control across all later options in the run. The first option that fails ends the run
 * with exit code 1.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.IO.Ports;
using System.Linq;

using PQC3048DotNetInterface;
using PtdCommonDotNet;

namespace PqcCommandLineUtility
{
    /// <summary>
    /// Carries out the command-line options in the order given. The instrument is found once,
    /// before the first option that needs it.
    /// </summary>
    class Program
    {
        /// <summary>
        /// Each option, the value it takes ("" for none) and its help text, in the order help lists
        /// them.
        /// </summary>
        private static readonly string[][] _options = new string[][]
        {
            new string[] { "--identify", "", HelpStrings.IdentifyHelpString },
            new string[] { "--list", "", HelpStrings.ListHelpString },
            new string[] { "--clock-frequency", "HZ", HelpStrings.ClockFreqHelpString },
            new string[] { "--vdd-level", "V", HelpStrings.VddLevelHelpString },
            new string[] { "--pdm-decimation", "32|64", HelpStrings.PdmDecimationRateHelpString },
            new string[] { "--save-file", "FILE", HelpStrings.SaveFileHelpString },
            new string[] { "--load-file", "FILE", HelpStrings.LoadFileHelpString },
            new string[] { "--restore", "", HelpStrings.RestoreHelpString },
            new string[] { "--save-defaults", "", HelpStrings.SaveDefaultsHelpString },
            new string[] { "--reset-dsp", "", HelpStrings.ResetDspHelpString },
            new string[] { "--capture-pdm-to-text", "FILE", HelpStrings.CapturePdmToTextHelpString },
            new string[] { "--capture-pdm-to-wav", "FILE", HelpStrings.CapturePdmToWavHelpString },
            new string[] { "--help", "", "Show this help" },
        };

        /// <summary>
        /// Printed by both withInstrument and identify, and the tests look for this text in the
        /// output.
        /// </summary>
        private const string NOT_FOUND_MESSAGE = "No PQC-3048 found.";

        /// <summary>
        /// Shared by the value checks in isLegal and by readSettings, so its rows decide which
        /// lines --list and --save-file produce.
        /// </summary>
        private static PQC3048InstrumentCommandCollection _commandCollection = new PQC3048InstrumentCommandCollection();
        /// <summary>
        /// Null until the first option that needs the instrument, then reused by every later option
        /// in the run, including options read by --load-file.
        /// </summary>
        private static PQC3048Control _instrument;

        static int Main(string[] args)
        {
            // An empty command line prints help and exits with 0, the same result as --help;
            // HelpListsEveryOption checks both.
            if (args.Length == 0)
            {
                printHelp();
                return 0;
            }

            // Only these three exception types become a printed message and exit code 1; any other
            // exception leaves Main unhandled.
            try
            {
                return runOptions(args) ? 0 : 1;
            }
            catch (Exception ex) when (ex is IOException || ex is UnauthorizedAccessException || ex is TimeoutException)
            {
                Console.WriteLine(ex.Message);
                return 1;
            }
        }

        /// <summary>
        /// Stops at the first option that fails, so nothing after it is sent.
        /// </summary>
        private static bool runOptions(string[] words)
        {
            for (int i = 0; i < words.Length; i++)
            {
                // Names must match exactly, including case, and a word used as a value is never
                // looked up here because the index skips past it.
                string[] option = _options.FirstOrDefault(o => o[0] == words[i]);

                if (option == null)
                {
                    Console.WriteLine("Unknown option " + words[i] + "; --help lists the options.");
                    return false;
                }

                string value = null;

                // Rows whose value column is "" take no value, so the next word is read as an
                // option.
                if (option[1] != "")
                {
                    // For example, "--clock-frequency" as the last word prints the missing-value
                    // message with the help text and fails, and nothing is sent.
                    if (i + 1 == words.Length)
                    {
                        Console.WriteLine("Missing value for " + option[0] + ": " + option[2]);
                        return false;
                    }
                    // Pre-incrementing consumes the value, so the loop resumes after it: for
                    // ["--vdd-level", "2.5", "--list"], i goes 0, then 1 here, then 2 for --list.
                    // A following option name would be taken as the value and then refused by the
                    // parse.
                    value = words[++i];
                }

                // Returning at the first failure means no later option reaches the instrument.
                if (!runOption(option, value))
                {
                    return false;
                }
            }

            return true;
        }

        private static bool runOption(string[] option, string value)
        {
            // Every name reaching this switch came from the option table, so only --help falls
            // through to default.
            switch (option[0])
            {
                case "--identify":
                    return identify();

                case "--list":
                    return withInstrument(instrument => Console.WriteLine(String.Join(Environment.NewLine, readSettings(instrument))));

                case "--clock-frequency":
                    // InvariantCulture makes the parse independent of the user's culture. isLegal
                    // then applies the inclusive range that RuleTests shows, 500000 to 4000000, so
                    // "100" and "abc" are both refused before the instrument is contacted.
                    if (!int.TryParse(value, NumberStyles.Integer, CultureInfo.InvariantCulture, out int clockFrequency) || !isLegal(PQC3048Setting.CLOCK_FREQUENCY, clockFrequency))
                    {
                        return refuse(option, value);
                    }
                    return withInstrument(instrument => instrument.SetClockFrequency(clockFrequency));

                case "--vdd-level":
                    // Parsed as float rather than double because isLegalValue also checks the
                    // type: 3.3f passes, but 3.3 as a double does not. The invariant culture reads
                    // "2.5" with a decimal point even when the process runs under a decimal-comma
                    // locale.
                    if (!float.TryParse(value, NumberStyles.Float, CultureInfo.InvariantCulture, out float vddLevel) || !isLegal(PQC3048Setting.VDD_LEVEL, vddLevel))
                    {
                        return refuse(option, value);
                    }
                    return withInstrument(instrument => instrument.SetVddLevel(vddLevel));

                case "--pdm-decimation":
                    // Only the exact strings pass, so "032" or " 64" is refused.
                    if (value != "32" && value != "64")
                    {
                        return refuse(option, value);
                    }
                    PdmDecimationRateEnum decimationRate = (value == "32") ? PdmDecimationRateEnum.PdmDecimationRate32 : PdmDecimationRateEnum.PdmDecimationRate64;
                    return withInstrument(instrument => instrument.SetPdmDecimationRate(decimationRate));

                case "--save-file":
                    // Each line holds an option name and its value, which is the form --load-file
                    // splits back into options.
                    return withInstrument(instrument => File.WriteAllLines(value, readSettings(instrument)));

                case "--load-file":
                    // A null separator array splits on whitespace, and RemoveEmptyEntries drops
                    // the blanks left by line breaks. The file's words then run as if they had
                    // been typed here, and a failure inside the file fails this option too.
                    return runOptions(File.ReadAllText(value).Split((char[])null, StringSplitOptions.RemoveEmptyEntries));

                case "--restore":
                    return withInstrument(instrument => instrument.RestoreFactoryDefaults());

                case "--save-defaults":
                    return withInstrument(instrument => instrument.SaveCurrentSettingsAsPowerOnDefaults());

                case "--reset-dsp":
                    return withInstrument(instrument => instrument.ResetDsp());

                case "--capture-pdm-to-text":
                case "--capture-pdm-to-wav":
                    // Both options capture one uncompressed channel; the option name only chooses
                    // the output format.
                    return withInstrument(instrument => writeCapture(instrument.CapturePdmData(PdmCaptureType.OneChannelNoCompression), value, option[0] == "--capture-pdm-to-wav"));

                default:            // --help
                    printHelp();
                    return true;
            }
        }

        private static void printHelp()
        {
            Console.WriteLine("Usage: PqcCommandLineUtility [options], carried out in the order given");

            foreach (string[] option in _options)
            {
                // {0,-32} left-aligns the name and its placeholder in a 32-character column, so
                // "--clock-frequency HZ" is padded before its help text.
                Console.WriteLine("  {0,-32}{1}", (option[0] + " " + option[1]), option[2]);
            }
        }

        private static bool refuse(string[] option, string value)
        {
            // The value is quoted so that an empty value still shows up in the message.
            Console.WriteLine("Invalid value '" + value + "' for " + option[0] + ": " + option[2]);
            return false;
        }

        private static bool isLegal(PQC3048Setting whichSetting, object testValue)
        {
            // The setting must be valid in the collection before its range is checked, and both
            // checks must pass.
            return _commandCollection.isSettingValid(whichSetting) && _commandCollection.isLegalValue(whichSetting, testValue);
        }

        /// <summary>
        /// Runs the command on the instrument, scanning for it on first use; false when no
        /// PQC-3048 is found.
        /// </summary>
        private static bool withInstrument(Action<PQC3048Control> command)
        {
            if (_instrument == null)
            {
                _instrument = new PQC3048Control();
            }

            // Checked on every call: a null result prints the not-found message and returns false
            // without running the command.
            if (_instrument.getInstrumentInfo() == null)
            {
                Console.WriteLine(NOT_FOUND_MESSAGE);
                return false;
            }

            // Exceptions thrown by the command are not caught here and reach Main.
            command(_instrument);
            return true;
        }

        private static bool identify()
        {
            // Counts the ports that answered; the count plus one is the connection number given to
            // the next port.
            int connectionNumber = 0;

            foreach (SerialPort commPort in new PtdInstrumentDetector().scanForPtdDeviceSerialPorts())
            {
                // A null entry is a port the detector could not open.
                if (commPort == null)
                {
                    continue;
                }

                try
                {
                    // The connection number therefore starts at 1, which is what the identify test
                    // expects next to the link name.
                    PtdInstrumentInfo info = new PQC3048Control(commPort, connectionNumber + 1).getInstrumentInfo();
                    connectionNumber++;
                    Console.WriteLine("{0}: {1} {2}, firmware {3}, serial number {4}, date {5}", info.InstrumentConnectionNumber,
                        info.PortName, info.ModelString, info.FirmwareVersion, info.SerialNumber, info.MfgDate);
                }
                catch (Exception)
                {
                    // No answer, or not a PQC-3048.
                }
                finally
                {
                    // Runs whether or not the port answered, so no scanned port stays open after
                    // identify.
                    commPort.Close();
                }
            }

            if (connectionNumber == 0)
            {
                Console.WriteLine(NOT_FOUND_MESSAGE);
            }

            // True only if at least one port gave its instrument info.
            return (connectionNumber > 0);
        }

        /// <summary>
        /// One line per row of the command table: its option name, a space and the queried value,
        /// so a saved file loads back as options.
        /// </summary>
        private static List<string> readSettings(PQC3048Control instrument)
        {
            // Sends one query per table row, in table order; the list test sees clock frequency,
            // VDD level and decimation lines in that order.
            return _commandCollection.GetPqc3048InstrumentCommandList()
                .Select(commandInfo => commandInfo.LongName + " " + instrument.QueryInstrument(commandInfo.MessageEnumGet)).ToList();
        }

        /// <summary>
        /// Writes one entry per PDM sample, most significant bit of each byte first: as text, 0 or
        /// 1 with the channels separated by a space; as WAV, 16-bit samples of +/-32767 with the
        /// channels interleaved.
        /// </summary>
        private static void writeCapture(PdmDataCollection pdmData, string fileName, bool asWav)
        {
            // Only channel 0's length sets the sample count, which relies on the PdmDataCollection
            // constructor giving every channel the same length.
            PdmDataChannel[] channels = pdmData.PdmDataChannelArray;
            // For example, 4096 bytes give 32768 samples, the count the capture tests check.
            int numSamples = channels[0].PdmDataArray.Length * 8;
            // sample >> 3 picks the byte and 7 - (sample & 7) picks the bit. For sample 10, that
            // is byte 1 shifted right by 5, the third-highest bit.
            Func<PdmDataChannel, int, int> pdmBit = (channel, sample) => (channel.PdmDataArray[sample >> 3] >> (7 - (sample & 7))) & 1;

            if (asWav)
            {
                using (BinaryWriter wavWriter = new BinaryWriter(File.Create(fileName)))
                {
                    // The header takes 16 bits per sample, the per-channel sample count, the
                    // channel count and the capture's sample rate.
                    WavFile.WriteHeader(wavWriter, 16, numSamples, channels.Length, (int)pdmData.SampleRate, null);

                    for (int sample = 0; sample < numSamples; sample++)
                    {
                        // Writes each channel in turn for every sample, so the WAV frames are
                        // interleaved.
                        foreach (PdmDataChannel channel in channels)
                        {
                            // A 1 bit becomes +32767 and a 0 bit becomes -32767, so both levels
                            // have the same magnitude.
                            wavWriter.Write((short)(pdmBit(channel, sample) == 1 ? 32767 : -32767));
                        }
                    }
                }
            }
            else
            {
                using (StreamWriter textWriter = new StreamWriter(fileName))
                {
                    for (int sample = 0; sample < numSamples; sample++)
                    {
                        // A one-channel capture gives lines of just "0" or "1".
                        textWriter.WriteLine(String.Join(" ", channels.Select(channel => pdmBit(channel, sample))));
                    }
                }
            }
        }
    }
}
