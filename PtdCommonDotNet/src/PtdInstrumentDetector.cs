using System;
using System.IO.Ports;

namespace PtdCommonDotNet
{
    /// <summary>
    /// Opens the serial ports an instrument may be on. The port names come from the setting
    /// PTD_SERIAL_PORTS (comma-separated) when it is set, else from the ports the system lists.
    /// </summary>
    public class PtdInstrumentDetector
    {
        private const int BAUD_RATE = 115200;
        private const int TIMEOUT_MS = 1000;

        /// <summary>
        /// Returns one open port per port name; a port that fails to open is null in the array.
        /// </summary>
        public SerialPort[] scanForPtdDeviceSerialPorts()
        {
            string portSetting = Environment.GetEnvironmentVariable("PTD_SERIAL_PORTS");
            string[] portNames = String.IsNullOrEmpty(portSetting)
                ? SerialPort.GetPortNames()
                : portSetting.Split(',', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries);

            SerialPort[] serialPorts = new SerialPort[portNames.Length];

            for (int i = 0; i < portNames.Length; i++)
            {
                SerialPort serialPort = new SerialPort(portNames[i], BAUD_RATE, Parity.None, 8, StopBits.One);
                serialPort.ReadTimeout = TIMEOUT_MS;
                serialPort.WriteTimeout = TIMEOUT_MS;

                try
                {
                    serialPort.Open();
                    serialPorts[i] = serialPort;
                }
                catch (Exception)
                {
                    // Left null, so callers skip this port.
                }
            }

            return serialPorts;
        }
    }
}
