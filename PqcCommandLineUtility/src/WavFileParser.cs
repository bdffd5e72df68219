/*
 * Wraps a BinaryReader over a seekable stream so callers can read little-endian primitives, move
 * the position forward or back, and test for end of data against a length captured once at
 * construction. Random-access reads put the position back afterward, and the big-endian read
 * reverses the byte order of an ordinary 32-bit read.
 */
using System.IO;

namespace PqcCommandLineUtility
{
    public class WavFileParser
    {
        private readonly BinaryReader reader;
        private readonly long streamLength;

        public WavFileParser(BinaryReader reader)
        {
            this.reader = reader;
            // The length is captured once, so if the stream grows later, IsAtEnd and StreamLength
            // still use this value.
            this.streamLength = reader.BaseStream.Length;
        }

        public byte[] ReadBytes(int count)
        {
            return this.reader.ReadBytes(count);
        }

        public bool IsAtEnd
        {
            get { return this.reader.BaseStream.Position >= streamLength; }
        }

        public int ReadInt32()
        {
            return this.reader.ReadInt32();
        }

        public double ReadDouble()
        {
            return this.reader.ReadDouble();
        }

        public char ReadChar()
        {
            return this.reader.ReadChar();
        }

        public char[] ReadChars(int length)
        {
            return this.reader.ReadChars(length);
        }

        public void SkipBytes(long count)
        {
            this.reader.BaseStream.Position += count;
        }

        public short ReadInt16()
        {
            return this.reader.ReadInt16();
        }

        public long Position
        {
            get { return this.reader.BaseStream.Position; }
        }

        public long StreamLength
        {
            get { return this.streamLength; }
        }

        public byte ReadByte()
        {
            return this.reader.ReadByte();
        }

        public void BackUpBytes(int count)
        {
            this.reader.BaseStream.Position -= count;
        }

        public byte[] RandomAccessRead(long position, int count)
        {
            var currentPosition = this.reader.BaseStream.Position;
            // The finally block restores the position even when the seek or read throws, so
            // sequential reading resumes where it was.
            try
            {
                this.reader.BaseStream.Position = position;
                return this.reader.ReadBytes(count);
            }
            finally
            {
                this.reader.BaseStream.Position = currentPosition;
            }
        }

        public int ReadBigEndianInt32()
        {
            // Working on a uint makes x >> 24 a logical shift, so a set top bit does not fill the
            // high bytes with ones.
            var x = unchecked((uint)this.ReadInt32());
            // Each byte moves to the mirror slot, so 0x11223344 becomes 0x44332211.
            return (int)((x << 24) | ((x & 0x0000ff00) << 8) | ((x & 0x00ff0000) >> 8) | (x >> 24));
        }
    }
}
