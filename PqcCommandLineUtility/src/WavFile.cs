using System;
using System.Text;
using System.IO;


namespace PqcCommandLineUtility
{
    /// <summary>
    /// Header fields extracted from a WAV file. DurationInSamples counts frames: one sample per
    /// channel.
    /// </summary>
    internal class WavHdrInfo
    {
        public readonly int NumChs;
        public readonly int SampleRate;
        public readonly short BitsPerSample;
        public readonly int DurationInSamples;

        public WavHdrInfo(int numChs, int sampleRate, short bitsPerSample, int durationInSamples)
        {
            NumChs = numChs;
            DurationInSamples = durationInSamples;
            BitsPerSample = bitsPerSample;
            SampleRate = sampleRate;
        }
    }

    public static class WavFile
    {
        /// <summary>
        /// Files with fewer frames than this are rejected by both header parsers.
        /// </summary>
        internal const int minimumLengthInSamples = 256;

        internal const UInt16 FORMAT_CODE_PCM = 0x0001;
        internal const UInt16 FORMAT_CODE_EXTENSIBLE = 0xFFFE;

        // Checks the header of the wav file and returns its major properties.
        // Throws an exception if the wav file is invalid or uses an unsupported feature.
        internal static WavHdrInfo ReadWavHeader(WavFileParser reader)
        {
            // Read the first sub-chunk. The first sub-chunk identifier is "RIFF".
            var subChunkId = ReadId(reader);
            if (subChunkId != "RIFF")
                throw new Exception("InvalidWaveformFile");

            // skipping total size of chunks
            reader.ReadInt32();

            // Check whether it is WAV file
            if (ReadId(reader) != "WAVE")
                throw new Exception("InvalidWaveformFile");

            // Read the format chunk.
            FindChunk(reader, "fmt ");

            // Read chunk size.
            var fmtChunkSize = reader.ReadInt32();

            // The format tag is read as a signed Int16 and then cast to UInt16, so 0xFFFE compares
            // correctly against FORMAT_CODE_EXTENSIBLE.
            switch ((UInt16)reader.ReadInt16())
            {
                case FORMAT_CODE_PCM: return ParsePcmWaveHeader(reader, fmtChunkSize);

                case FORMAT_CODE_EXTENSIBLE:
                    return ParseExtensibleWaveHeader(reader, fmtChunkSize);

                default: throw new Exception("InvalidWaveformFile");
            }
        }


        // See http://archive.oreilly.com/pub/a/mac/2002/09/06/samplewaves.html and http://www.sonicspot.com/guide/wavefiles.html
        //
        private static WavHdrInfo ParsePcmWaveHeader(WavFileParser reader, int chunkDataSize)
        {
            // The 16 bytes already parsed are the basic PCM fields. Any extra fmt bytes are
            // skipped before the data chunk is searched for.
            if (chunkDataSize < 16)
                throw new Exception("InvalidWaveformFile");

            var numChannels = reader.ReadInt16();
            if (numChannels != 1  &&  numChannels != 2)
                throw new Exception("Invalid number of channels");

            var sampleRate = reader.ReadInt32();

            // Average bytes per second.  skip.
            reader.ReadInt32();

            // blockAlign.  skip.
            reader.ReadInt16();

            var bitsPerSample = reader.ReadInt16();
            switch (bitsPerSample)
            {
                case 8: case 16: case 24:          
                    // Rounds the bit count up to whole bytes: 8 gives 1, 16 gives 2 and 24 gives
                    // 3.
                    int bytesPerSample = (bitsPerSample + 7) >> 3;

                    // Advance to the next sub-chunk while skipping unknown new parameters.
                    reader.SkipBytes(chunkDataSize - 16);

                    FindChunk(reader, "data");
                    var waveSize = reader.ReadInt32();
                    // waveSize should be an integral number of samples, but I have seen cases where the recorder put in slightly wrong values.
                    var blockAlign = numChannels * bytesPerSample;
                    // Requires the data size to be a whole number of frames. For example, 16-bit
                    // stereo has a blockAlign of 4, so a 1002-byte size is rejected.
                    if (waveSize < 0  ||  (waveSize % (blockAlign) != 0))
                        throw new Exception("Invalid waveform length.");
                    var durationInSamples = waveSize / blockAlign;
                    if (durationInSamples < minimumLengthInSamples)
                        throw new Exception("File is too short");

                    return new WavHdrInfo(numChannels, sampleRate, (short)(bytesPerSample << 3), durationInSamples);

                default: throw new Exception("Unsupported bitsPerSample value");
            }
        }

        private static WavHdrInfo ParseExtensibleWaveHeader(WavFileParser reader, int chunkDataSize)
        {
            // 40 bytes covers the 16 basic fields plus the extension size, valid bits, channel
            // mask and the 16-byte SubFormat.
            if (chunkDataSize < 40)
                throw new Exception("InvalidWaveformFile");

            var numChannels = reader.ReadInt16();
            if (numChannels != 1  &&  numChannels != 2)
                throw new Exception("Invalid number of channels");

            var sampleRate = reader.ReadInt32();

            // Average bytes per second.  skip.
            reader.ReadInt32();

            // blockAlign.  skip.
            reader.ReadInt16();

            var bitsPerSample = reader.ReadInt16();
            switch(bitsPerSample)
            {
                case 8: case 16: case 24:          
                    int bytesPerSample = bitsPerSample >> 3;

                    // Skip extension size and channelMask.
                    reader.SkipBytes(8);
                    // Only the first byte of the 16-byte SubFormat is compared with the PCM code.
                    if(reader.ReadBytes(16)[0] != FORMAT_CODE_PCM)
                        throw new Exception("Unsupported SubFormat value");
                    // Skip any fmt bytes past the 40 parsed.
                    reader.SkipBytes(chunkDataSize - 40);

                    FindChunk(reader, "data");
                    var waveSize = reader.ReadInt32();
                    var blockAlign = numChannels * bytesPerSample;
                    // waveSize should be an integral number of samples, but I have seen cases where the recorder put in slightly wrong values.
                    if (waveSize < 0  ||  (waveSize % (blockAlign) != 0))
                        throw new Exception("Invalid waveform length.");
                    var durationInSamples = waveSize / blockAlign;

                    if (durationInSamples < minimumLengthInSamples)
                        throw new Exception("File is too short");

                    return new WavHdrInfo(numChannels, sampleRate, bitsPerSample, durationInSamples);

                default: throw new Exception("Unsupported bitsPerSample value");
            }
        }

        /// <summary>
        /// Consumes chunk ids and skips chunk bodies until the wanted id is found, leaving the
        /// reader positioned at that chunk's size field. Throws if the end of the stream is reached
        /// first.
        /// </summary>
        private static void FindChunk(WavFileParser reader, string chunkType)
        {
            while (!reader.IsAtEnd)
            {
                var subChunkId = ReadId(reader);
                if (subChunkId == chunkType)
                    return;
                // The size is read as unsigned, so a large size skips forward rather than becoming
                // a negative count. An odd-sized chunk is followed by a pad byte.
                var size = (uint)reader.ReadInt32();
                reader.SkipBytes(size + (size & 1));
            }
            throw new Exception("InvalidWaveformFile");
        }

        private static string ReadId(WavFileParser reader)
        {
            var buffer = reader.ReadBytes(4);
            return Encoding.ASCII.GetString(buffer);
        }

        /// <summary>
        /// Creates the wav header.
        /// </summary>
        /// <param name="bw">BinaryWriter.</param>
        /// <param name="bitDepth">Depth of sample (bits).</param>
        /// <param name="numSamples">Num samples.</param>
        /// <param name="numChannels">Number of channels.</param>
        /// <param name="sampleRate">Sample rate (Hz).</param>
        /// <param name="analogScalingFactors">Dithered/analog scaling factor.</param>
        public static int WriteHeader(System.IO.BinaryWriter bw, int bitDepth, int numSamples,
                                      int numChannels, int sampleRate,
                                      double[] analogScalingFactors)
        {
            uint fmtChunkSize = 8;
            UInt16 fmtType;
            if (bitDepth <= 16)
            {
                fmtType = FORMAT_CODE_PCM;
                fmtChunkSize += 16;
            }
            else
            {
                fmtType = FORMAT_CODE_EXTENSIBLE;
                fmtChunkSize += 40;
            }
            // Assumes bitDepth is a multiple of 8. Other values are truncated, for example 20
            // becomes 2 bytes.
            int blockAlign = bitDepth >> 3;

            // Each sample takes on blockAlign bytes in the file      
            uint waveDataSize = (uint)(numSamples * numChannels * blockAlign); // Note that a block is 1 sample in this context
            // RIFF chunks are padded to an even length, so an odd data size adds one byte to the
            // sizes.
            uint waveDataByteAlignmentPad = waveDataSize % 2;
            uint dataChunkSize= 8 + waveDataSize + waveDataByteAlignmentPad;
            // Overall file size.  Minus 8 bytes because RIFF chunk shouldn't include its own chunk (id,size) descriptors.
            uint chunkSize = 12 + fmtChunkSize + dataChunkSize - 8;
   
            // Write RIFF chunk
            bw.Write(Encoding.ASCII.GetBytes("RIFF"));
            bw.Write(chunkSize);
            bw.Write(Encoding.ASCII.GetBytes("WAVE"));

            // Write fmt chunk
            bw.Write(Encoding.ASCII.GetBytes("fmt "));
            bw.Write(fmtChunkSize - 8);  // Minus 8 bytes because fmt chunk shouldn't include its own chunk (id,size) descriptors.
            bw.Write(fmtType);
            bw.Write((UInt16)numChannels);
            bw.Write((UInt32)sampleRate);
            bw.Write((UInt32)(sampleRate * numChannels * blockAlign));
            bw.Write((UInt16)(blockAlign * numChannels));
            bw.Write((UInt16)bitDepth);

            if (fmtType == FORMAT_CODE_EXTENSIBLE)
            {
                bw.Write((UInt16)22); // Size
                bw.Write((UInt16)bitDepth);
                // The channel mask is 0 for mono and 0x0003 for two channels. Any other channel
                // count also gets 0x0003.
                bw.Write( (numChannels == 1)? 0 : 0x0003 );
                byte[] subFormat = { 0x01, 0x0, 0x0, 0x0, 0x0, 0x0, 0x10, 0x0, 0x80, 0x0, 0x0, 0xAA, 0x0, 0x38, 0x9B, 0x71 };
                bw.Write(subFormat);
            }

            // Write data chunk
            bw.Write(Encoding.ASCII.GetBytes("data"));
            bw.Write(waveDataSize);

            // The returned position is where the wave data length is patched in later.
            return (int)(bw.BaseStream.Position - 4);
        }
    }
}
