/*
 * Holds a PDM capture: the sample rate plus one byte array per channel. The constructor allocates
 * every channel at the same length, and readers such as writeCapture rely on that when they size
 * all channels from channel 0.
 */
namespace PtdCommonDotNet
{
    public enum PdmCaptureType
    {
        Invalid = 0,
        OneChannelNoCompression,
        TwoChannelNoCompression
    }

    /// <summary>
    /// One channel of captured PDM data: 8 one-bit samples per byte, most significant bit first.
    /// </summary>
    public class PdmDataChannel
    {
        public byte[] PdmDataArray { get; set; }
    }

    public class PdmDataCollection
    {
        public uint SampleRate { get; set; }
        public PdmDataChannel[] PdmDataChannelArray { get; set; }

        /// <summary>
        /// Each array starts zero-filled until the capture data is copied in.
        /// </summary>
        public PdmDataCollection(int numBytesPerChannel, int numChannels, uint sampleRate)
        {
            SampleRate = sampleRate;
            PdmDataChannelArray = new PdmDataChannel[numChannels];

            for (int i = 0; i < numChannels; i++)
            {
                PdmDataChannelArray[i] = new PdmDataChannel();
                PdmDataChannelArray[i].PdmDataArray = new byte[numBytesPerChannel];
            }
        }
    }
}
