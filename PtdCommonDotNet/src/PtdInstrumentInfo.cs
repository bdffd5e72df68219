using System;
using System.IO.Ports;

namespace PtdCommonDotNet
{
    /// <summary>
    /// Identity of an instrument, read with the device-info queries: '#', the type symbol ('0' plus
    /// the message number), a zero payload length and ':'. Each reply ends with ':'.
    /// </summary>
    public class PtdInstrumentInfo
    {
        private const string GET_MODEL_COMMAND = "#40:";
        private const string GET_FW_VERSION_COMMAND = "#20:";
        private const string GET_SERIAL_NUMBER_COMMAND = "#60:";
        private const string GET_MFG_DATE_COMMAND = "#80:";

        public string ModelString { get; set; }
        public string FirmwareVersion { get; set; }
        public string SerialNumber { get; set; }
        public string MfgDate { get; set; }
        public string PortName { get; set; }
        public int InstrumentConnectionNumber { get; set; }

        /// <summary>
        /// Returns the model query's reply, or null when the port does not answer.
        /// </summary>
        public static string getModelString(SerialPort serialPort)
        {
            try
            {
                return queryInstrument(serialPort, GET_MODEL_COMMAND);
            }
            catch (TimeoutException)
            {
                return null;
            }
        }

        /// <summary>
        /// Reads model, firmware version, serial number and manufacture date; a timeout is passed
        /// on to the caller.
        /// </summary>
        public static PtdInstrumentInfo readInstrumentInfo(SerialPort serialPort)
        {
            PtdInstrumentInfo instrumentInfo = new PtdInstrumentInfo();

            instrumentInfo.PortName = serialPort.PortName;
            instrumentInfo.ModelString = queryInstrument(serialPort, GET_MODEL_COMMAND);
            instrumentInfo.FirmwareVersion = queryInstrument(serialPort, GET_FW_VERSION_COMMAND);
            instrumentInfo.SerialNumber = queryInstrument(serialPort, GET_SERIAL_NUMBER_COMMAND);
            instrumentInfo.MfgDate = queryInstrument(serialPort, GET_MFG_DATE_COMMAND);

            return instrumentInfo;
        }

        private static string queryInstrument(SerialPort serialPort, string command)
        {
            serialPort.Write(command);

            return serialPort.ReadTo(":");
        }
    }
}
