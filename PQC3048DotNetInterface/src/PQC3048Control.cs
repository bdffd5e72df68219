/*
 * Controls a PQC-3048 over a single serial port shared by every method and closed only at
 * finalization. Outgoing commands are ASCII frames: '#', a symbol character ('0' plus a
 * MessageNumberEnum value), a payload length, the payload, then ':'. The constructors find or
 * check the port and load instrument info. The set and execution methods write a frame and, except
 * ResetDsp, return without reading. QueryInstrument reads a text reply up to ':'. CapturePdmData
 * switches to binary messages decoded by SerialPortParser.
 */
using System;
using System.IO.Ports;
using System.Collections.Generic;
using System.Text;
using PtdCommonDotNet;

namespace PQC3048DotNetInterface
{
    public class PQC3048Control : IPQC3048DotNetInterface
    {
        // Private data fields
        private const int NUM_BYTES_FOR_FLOAT_VALUE = 7;
        private const string FLOAT_FORMAT_STRING = "%07.0f";
        private const int MICROCHIP_USB_VID = 0x4D8;          // 1240 base 10

        /// <summary>
        /// Null after the parameterless constructor if no PQC-3048 was found; every later command
        /// would then fail on it.
        /// </summary>
        private SerialPort _instrumentSerialPort;
        private PtdInstrumentInfo _instrumentInfo;

        /// <summary>
        /// Maps a setting to the message that reads it. QueryInstrument depends on it, and
        /// INSTRUMENT_MODE has no read entry.
        /// </summary>
        private Dictionary<PQC3048Setting, MessageNumberEnum> _getSettingMap;
        private Dictionary<PQC3048Setting, MessageNumberEnum> _setSettingMap;

        /// <summary>
        /// Uses a port the caller has already chosen and stores the caller's connection number.
        /// Throws SystemException unless the reported model string is exactly "PQC-3048" (the
        /// comparison is case-sensitive).
        /// </summary>
        public PQC3048Control(SerialPort instrumentSerialPort, int connectionNumber)
        {
            _getSettingMap = buildGetSettingMap();
            _setSettingMap = buildSetSettingMap();

            _instrumentSerialPort = instrumentSerialPort;
            _instrumentInfo = PtdInstrumentInfo.readInstrumentInfo(_instrumentSerialPort);
            _instrumentInfo.InstrumentConnectionNumber = connectionNumber;

            if (String.Compare(_instrumentInfo.ModelString, "PQC-3048") != 0)
            {
                throw new System.SystemException("Detected instrument is not a PQC-3048.");
            }
        }

        /// <summary>
        /// Adopts the first scanned port whose model string reads "PQC-3048". If none matches, no
        /// exception is raised here and the port and info stay null. This constructor sets no
        /// connection number.
        /// </summary>
        public PQC3048Control()
        {
            _getSettingMap = buildGetSettingMap();
            _setSettingMap = buildSetSettingMap();

            PtdInstrumentDetector instrumentDetector = new PtdInstrumentDetector();
            SerialPort[] possibleCommPorts = instrumentDetector.scanForPtdDeviceSerialPorts();

            foreach (SerialPort commPort in possibleCommPorts)
            {
                if (commPort != null)
                {
                    string instrumentModelNumber = PtdInstrumentInfo.getModelString(commPort);

                    if (!String.IsNullOrEmpty(instrumentModelNumber))
                    {
                        // Keeps only the text after the first '=', e.g. "name = PQC-3048" becomes
                        // "PQC-3048" after Trim. With no '=', IndexOf returns -1, so the whole
                        // string is kept.
                        instrumentModelNumber = instrumentModelNumber.Substring(instrumentModelNumber.IndexOf('=') + 1);
                        instrumentModelNumber = instrumentModelNumber.Trim();
                    }

                    // A null or empty model string never compares equal, so that port is skipped.
                    if (String.Compare(instrumentModelNumber, "PQC-3048") == 0)
                    {
                        _instrumentSerialPort = commPort;
                        _instrumentInfo = PtdInstrumentInfo.readInstrumentInfo(_instrumentSerialPort);
                        break;
                    }
                }
            }
        }

        /// <summary>
        /// The port is closed only when the garbage collector finalizes this object.
        /// </summary>
        ~PQC3048Control()
        {
            if (_instrumentSerialPort != null)
            {
                _instrumentSerialPort.Close();
            }
        }

        private Dictionary<PQC3048Setting, MessageNumberEnum> buildGetSettingMap()
        {
            return new Dictionary<PQC3048Setting, MessageNumberEnum>
            {
                { PQC3048Setting.CLOCK_FREQUENCY,   MessageNumberEnum.MSG_GET_CLOCK_FREQUENCY },
                { PQC3048Setting.VDD_LEVEL,         MessageNumberEnum.MSG_GET_VDD_LEVEL },
                { PQC3048Setting.PDM_DECIMATION_RATE,   MessageNumberEnum.MSG_GET_PDM_DECIMATION_RATE },
            };
        }

        private Dictionary<PQC3048Setting, MessageNumberEnum> buildSetSettingMap()
        {
            return new Dictionary<PQC3048Setting, MessageNumberEnum>
            {
                { PQC3048Setting.CLOCK_FREQUENCY,   MessageNumberEnum.MSG_SET_CLOCK_FREQUENCY },
                { PQC3048Setting.VDD_LEVEL,         MessageNumberEnum.MSG_SET_VDD_LEVEL },
                { PQC3048Setting.INSTRUMENT_MODE,   MessageNumberEnum.MSG_SET_INSTRUMENT_MODE },
                { PQC3048Setting.PDM_DECIMATION_RATE,   MessageNumberEnum.MSG_SET_PDM_DECIMATION_RATE },
            };
        }

        /*************************************
         *    IPQC3048 Interface Functions     *
         * ************************************/
        public PtdInstrumentInfo getInstrumentInfo()
        {
            return this._instrumentInfo;
        }

        /// <summary>
        /// ';' is '0' + 0x0B (MSG_SET_CLOCK_FREQUENCY) and '7' is the payload length. Example:
        /// 48000 becomes "0048000", giving the frame "#;70048000:". The value must lie between 0
        /// and 9999999. A negative or larger number produces more characters than the '7'
        /// announces.
        /// </summary>
        public void SetClockFrequency(int newClockFrequency)
        {
            // The clock frequncy string must always be 7 bytes, so left pad with zeroes
            string newClockFrequencyString = newClockFrequency.ToString("D7");
            char startOfMessageSym = ';';

            StringBuilder command = new StringBuilder();

            command.Append('#');
            command.Append(startOfMessageSym);
            command.Append('7');
            command.Append(newClockFrequencyString);
            command.Append(':');

            sendCommandToInstrument(command.ToString());
        }

        /// <summary>
        /// 'G' is '0' + 0x17 (MSG_SET_VDD_LEVEL) and '3' is the length of "X.X". Example: 1.8f
        /// gives "#G31.8:", and 1.86f rounds to "1.9". Only values from 0 up to 9.9 fit in three
        /// characters; 10.0 becomes "10.0".
        /// </summary>
        public void SetVddLevel(float newVddLevel)
        {
            // Vdd level is sent with 1 place after the radix point (i.e. 'X.X'), a '.' whatever the culture
            string newVddLevelString = newVddLevel.ToString("F1", System.Globalization.CultureInfo.InvariantCulture);
            char startOfMessageSym = 'G';

            StringBuilder command = new StringBuilder();

            command.Append('#');
            command.Append(startOfMessageSym);
            command.Append('3');
            command.Append(newVddLevelString);
            command.Append(':');

            sendCommandToInstrument(command.ToString());
        }

        /// <summary>
        /// '[' is '0' + 0x2B (MSG_SET_PDM_DECIMATION_RATE). The single payload character is '1' for
        /// rate 32 or '2' for rate 64, so rate 64 sends "#[12:".
        /// </summary>
        public void SetPdmDecimationRate(PdmDecimationRateEnum newDecimationRate)
        {
            char startOfMessageSym = '[';
            StringBuilder command = new StringBuilder();

            command.Append('#');
            command.Append(startOfMessageSym);
            command.Append('1');

            switch (newDecimationRate)
            {
                case PdmDecimationRateEnum.PdmDecimationRate32:
                    command.Append('1');
                    break;

                case PdmDecimationRateEnum.PdmDecimationRate64:
                    command.Append('2');
                    break;

                // Invalid or any other value adds no payload character, so "#[1:" is sent.
                default:
                    break;
            }
            command.Append(':');

            sendCommandToInstrument(command.ToString());
        }

        /// <summary>
        /// 'Q' is '0' + 0x21 (MSG_RESTORE_FACTORY_DEFAULTS). Having no payload, the frame is
        /// "#Q0:", and no reply is read.
        /// </summary>
        public void RestoreFactoryDefaults()
        {
            char startOfMessageSym = 'Q';
            StringBuilder command = new StringBuilder();

            command.Append('#');
            command.Append(startOfMessageSym);
            command.Append('0');
            command.Append(':');

            sendCommandToInstrument(command.ToString());
        }

        /// <summary>
        /// 'V' is '0' + 0x26 (MSG_SAVE_DEFAULTS), so the frame is "#V0:".
        /// </summary>
        public void SaveCurrentSettingsAsPowerOnDefaults()
        {
            char startOfMessageSym = 'V';

            StringBuilder command = new StringBuilder();

            command.Append('#');
            command.Append(startOfMessageSym);
            command.Append('0');
            command.Append(':');

            sendCommandToInstrument(command.ToString());
        }

        /// <summary>
        /// 'Z' is '0' + 0x2A (MSG_RESET_DSP). Unlike the other execution commands, this one then
        /// polls up to 5 seconds for the instrument's "TransactionDone" text. It returns the same
        /// way whether or not that text arrives.
        /// </summary>
        public void ResetDsp()
        {
            char startOfMessageSym = 'Z';
            StringBuilder command = new StringBuilder();

            command.Append('#');
            command.Append(startOfMessageSym);
            command.Append('0');
            command.Append(':');

            sendCommandToInstrument(command.ToString());
            _waitForInstrumentToReportTransactionDone(5);
        }

        /// <summary>
        /// The symbol comes from the read map; for example CLOCK_FREQUENCY maps to 0x0C, and '0' +
        /// 12 is '&lt;', giving "#&lt;0:". A setting missing from the map throws
        /// KeyNotFoundException before anything is written.
        /// </summary>
        public string QueryInstrument(PQC3048Setting queryEnum)
        {
            MessageNumberEnum messageNumEnum = getQueryMessageNumberEnumForSetting(queryEnum);

            char startOfMessageSym = (char)('0' + (byte)messageNumEnum);
            StringBuilder command = new StringBuilder();

            command.Append('#');
            command.Append(startOfMessageSym);
            command.Append('0');
            command.Append(':');

            _instrumentSerialPort.Write(command.ToString());

            // Read the response up to the end of message symbol
            try
            {

                // ReadTo returns the text before the next ':' and consumes the ':' as well. Any
                // read failure, such as a timeout, is turned into the "NoResponseError" string
                // instead of an exception.
                return _instrumentSerialPort.ReadTo(":");
            }
            catch (Exception)
            {
                return "NoResponseError";
            }
        }

        /// <summary>
        /// Switches the instrument into capture mode and waits for the capture-done message. It
        /// then downloads the captured bytes in requests of up to 60, switches back to
        /// PDM-to-S/PDIF mode, and splits the bytes into channels according to captureType.
        /// Progress is written to the console.
        /// </summary>
        public PdmDataCollection CapturePdmData(PdmCaptureType captureType)
        {
            // 'R' is '0' + 0x22 (MSG_SET_INSTRUMENT_MODE). Its payload is the raw byte 2, not the
            // digit '2'.
            char startOfMessageSym = 'R';
            StringBuilder command = new StringBuilder();

            command.Append('#');
            command.Append(startOfMessageSym);
            command.Append('1');              // Payload length is always 1
            command.Append((char)InstrumentModeEnum.CapturePdmData);
            command.Append(':');

            sendCommandToInstrument(command.ToString());

            // After the capture command the PQC-3048 captures the data and reports a CaptureDone
            // message holding the number of bytes captured followed by the sample rate.
            // The captured data is then requested in packets of at most 60 bytes each.

            SerialPortParser parser = new SerialPortParser(this._instrumentSerialPort);
            Pqc3048Message newMessage = new Pqc3048Message();

            // Wait for capture to complete
            bool captureIsDone = false;

            // Only TimeoutException is retried, and without limit, so this waits as long as the
            // capture takes. Messages with other numbers are read and dropped. Any other exception
            // propagates to the caller.
            while (!captureIsDone)
            {
                try
                {
                    newMessage = parser.ReceiveMessage();

                    if (MessageNumberEnum.MSG_EVENT_CAPTURE_DONE == newMessage.MessageNumber)
                    {
                        captureIsDone = true;
                    }
                }
                catch (TimeoutException)
                {
                    Console.WriteLine("Waiting for capture to complete.");
                }
            }

            // The payload holds two little-endian 32-bit values: bytes 0–3 are the captured byte
            // count and bytes 4–7 are the sample rate. Example: 00 10 00 00 gives 0x1000, i.e.
            // 4096 bytes. A payload shorter than 8 bytes throws IndexOutOfRangeException.
            UInt32 numSampleToDownload = newMessage.PayloadBytes[0];
            numSampleToDownload += ((UInt32)newMessage.PayloadBytes[1]) << 8;
            numSampleToDownload += ((UInt32)newMessage.PayloadBytes[2]) << 16;
            numSampleToDownload += ((UInt32)newMessage.PayloadBytes[3]) << 24;

            UInt32 sampleRate = newMessage.PayloadBytes[4];
            sampleRate += ((UInt32)newMessage.PayloadBytes[5]) << 8;
            sampleRate += ((UInt32)newMessage.PayloadBytes[6]) << 16;
            sampleRate += ((UInt32)newMessage.PayloadBytes[7]) << 24;

            // Each byte is reported as 8 samples, so 4096 bytes prints 32768.
            Console.WriteLine("Samples captured = " + (numSampleToDownload * 8));
            Console.WriteLine("Sample rate      = " + sampleRate + " Hz");

            // Sized by the byte count. A count of 0 skips the download loop and leaves the channel
            // data empty.
            byte[] msgArray = new byte[numSampleToDownload];

            UInt32 totalNumBytesDownloaded = 0;
            UInt32 numBytesToDownload = numSampleToDownload;

            byte numByesInDownloadPacket;
            const byte maxNumBytesInDownloadPacket = 60;

            // status stuff
            float lastProgressPercent = 0;
            float currentProgressPercent = 0;

            while (totalNumBytesDownloaded < numSampleToDownload)
            {
                // Create the download message packet
                if (numBytesToDownload >= maxNumBytesInDownloadPacket)
                {
                    numByesInDownloadPacket = maxNumBytesInDownloadPacket;
                }
                else
                {
                    // Below 60 the remainder fits in a byte, so the mask loses nothing. For 4096
                    // bytes the loop makes 68 requests of 60 bytes (4080), then one request of 16.
                    numByesInDownloadPacket = (byte)(numBytesToDownload & 0x000000ff);
                }

                // The packet length goes out as a raw byte, so it must stay at 255 or less.
                byte[] cmdPacket = new byte[] { (byte)'#', (byte)'T', (byte)'1', numByesInDownloadPacket, (byte)':' };

                // 'T' in the packet is '0' + 0x24 (MSG_GET_CAPTURE_DATA), followed by the length
                // digit '1' and the raw byte count wanted.
                sendCommandToInstrument(cmdPacket);

                Pqc3048Message message = new Pqc3048Message();

                // Try no more than the specified number of retries to wait for a valid message
                int numRetrysForValidMessageLeft = 5;
                bool receivedValidMessage = false;

                // A failed read does not resend the request; the loop only reads again. Any
                // exception type counts as a failure here, not just timeouts.
                while (!receivedValidMessage)
                {
                    try
                    {
                        message = parser.ReceiveMessage();
                        receivedValidMessage = true;
                    }
                    catch (Exception)
                    {
                        numRetrysForValidMessageLeft--;

                        if (numRetrysForValidMessageLeft == 0)
                        {
                            Console.WriteLine("MaxNumRetrys reached, exiting");
                            // After 5 failed reads the last read error is passed on to the caller.
                            throw;
                        }
                        else
                        {
                            Console.WriteLine("Serial port time-out, retrying");
                        }
                    }
                }

                // Copy the newly downloaded data into the proper position in the downloaded data array,
                // update the remaining number of bytes to wait for, and calculate a percent complete
                Array.Copy(message.PayloadBytes, 0, msgArray, totalNumBytesDownloaded, message.PayloadBytes.Length);

                // The offset advances by the bytes actually received, not by the number requested.
                // If a payload would run past the end of msgArray, the Array.Copy above throws
                // ArgumentException.
                totalNumBytesDownloaded += (uint)message.PayloadBytes.Length;
                numBytesToDownload = (numSampleToDownload - totalNumBytesDownloaded);
                // The percentage is printed only after it has risen at least one point since the
                // last print. The '\r' keeps it on one console line until the final WriteLine.
                currentProgressPercent = ((float)totalNumBytesDownloaded) / ((float)numSampleToDownload);
                currentProgressPercent *= 100;

                if ((currentProgressPercent - lastProgressPercent) >= 1)
                {
                    lastProgressPercent = currentProgressPercent;
                    Console.Write("Download - {0}%\r", currentProgressPercent.ToString("F0"));
                }
            }

            Console.WriteLine("Download - {0}%", currentProgressPercent.ToString("F0"));

            //Send R command to turn off capture
            startOfMessageSym = 'R';
            // Sends the same 'R' frame as at the start, this time with the raw mode byte 1
            // (PdmToSpdif) to leave capture mode.
            command.Clear();
            command.Append('#');
            command.Append(startOfMessageSym);
            command.Append('1');              // Payload length is always 1
            command.Append((char)InstrumentModeEnum.PdmToSpdif);
            command.Append(':');
            sendCommandToInstrument(command.ToString());

            // Stays null when captureType matches neither branch below.
            PdmDataCollection translatedPdmData = null;

            if (captureType == PdmCaptureType.OneChannelNoCompression)
            {
                // The single channel takes msgArray itself, not a copy.
                translatedPdmData = new PdmDataCollection((int)numSampleToDownload, 1, sampleRate);
                translatedPdmData.PdmDataChannelArray[0].PdmDataArray = msgArray;
            }
            else if (captureType == PdmCaptureType.TwoChannelNoCompression)
            {
                // The two channels are stored back to back, not interleaved: the first half of the
                // bytes goes to channel 0 and the second half to channel 1. For example, 4096
                // bytes gives 2048 per channel.
                translatedPdmData = new PdmDataCollection((int)(numSampleToDownload / 2), 2, sampleRate);
                int numSamplesInEachChannelArray =  (int)(numSampleToDownload/2);

                int theArrayLoc = 0;
                for (int i = 0; i < numSamplesInEachChannelArray; i++)
                {
                    translatedPdmData.PdmDataChannelArray[0].PdmDataArray[theArrayLoc++] = msgArray[i];
                }

                theArrayLoc = 0;
                for (int i = numSamplesInEachChannelArray; i < numSampleToDownload; i++)
                {
                    translatedPdmData.PdmDataChannelArray[1].PdmDataArray[theArrayLoc++] = msgArray[i];
                }
            }

            return translatedPdmData;
        }

        /*************************************
         *   Private Serial Port Functions   *
         * ************************************/

        /// <summary>
        /// Sends the specified command string to the instrument, but does not wait for a response
        /// </summary>
        /// <param name="command">Command string to send to the instrument</param>
        private void sendCommandToInstrument(string command)
        {
            // Send the command to the instrument
            _instrumentSerialPort.Write(command);
        }

        /// <summary>
        /// Sends the specified command byte array to the instrument, but does not wait for a response
        /// </summary>
        /// <param name="command">Command string to send to the instrument</param>
        private void sendCommandToInstrument(byte[] command)
        {
            // Send the command to the instrument
            _instrumentSerialPort.Write(command, 0, command.Length);
        }

        /// <summary>
        /// Gets the Message Number Enum for the specified setting.
        /// </summary>
        /// <param name="whichSetting">Specific setting PQC3048Setting enum.</param>
        /// <returns>MessageNumberEnum for the setting</returns>
        private MessageNumberEnum getQueryMessageNumberEnumForSetting(PQC3048Setting whichSetting)
        {
            // The dictionary indexer throws KeyNotFoundException for settings without an entry,
            // such as INSTRUMENT_MODE or INVALID_SETTING.
            return _getSettingMap[whichSetting];
        }

        /// <summary>
        /// Gets the Message Number Enum for the specified setting.
        /// </summary>
        /// <param name="whichSetting">Specific setting PQC3048Setting enum.</param>
        /// <returns>MessageNumberEnum for the setting</returns>
        private MessageNumberEnum getSetMessageNumberEnumForSetting(PQC3048Setting whichSetting)
        {
            // INVALID_SETTING has no entry here, so it throws KeyNotFoundException.
            return _setSettingMap[whichSetting];
        }

        /// <summary>
        /// Polls every 100 ms, reading text up to the next ':' and stopping once a piece contains
        /// "TransactionDone". Read errors such as timeouts are ignored and polling continues.
        /// TimeSpan.Seconds is only the seconds component (0–59), so timeout_sec must stay below 60
        /// for the time limit to end the loop. The caller cannot tell success from timeout.
        /// </summary>
        private void _waitForInstrumentToReportTransactionDone(int timeout_sec)
        {
            bool transactionDone = false;
            DateTime startTime = DateTime.Now;
            TimeSpan elapsedTime = TimeSpan.Zero;
            while ((!transactionDone) && (elapsedTime.Seconds < timeout_sec))
            {
                System.Threading.Thread.Sleep(100);
                elapsedTime = (DateTime.Now - startTime);
                try
                {
                    string readString = _instrumentSerialPort.ReadTo(":");
                    if (readString.Contains("TransactionDone"))
                    {
                        transactionDone = true;
                        break;
                    }
                }
                catch (Exception)
                {
                }
            }
        }
    }
}
