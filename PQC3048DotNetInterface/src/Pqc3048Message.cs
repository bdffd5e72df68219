using System.IO.Ports;

namespace PQC3048DotNetInterface
{
    /// <summary>
    /// Represents a message from the PQC-3048.
    /// </summary>
    public class Pqc3048Message
    {
        //Public data members
        public MessageNumberEnum MessageNumber;
        /// <summary>
        /// Null if the parser never reached the end of the payload.
        /// </summary>
        public byte[] PayloadBytes;
    }
}
