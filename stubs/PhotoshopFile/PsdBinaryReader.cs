// Stand-in for the PhotoshopFile library's reader: big-endian values, ASCII, Pascal and Unicode strings
// read from a stream, as the PSD format stores them (what src/PhotoshopFile/ImageResources.cs calls).
using System;
using System.Buffers.Binary;
using System.IO;
using System.Text;

namespace PhotoshopFile
{
    public class PsdBinaryReader : IDisposable
    {
        private readonly BinaryReader reader;

        public PsdBinaryReader(Stream stream)
        {
            reader = new BinaryReader(stream, Encoding.ASCII, true);
        }

        public Stream BaseStream
        {
            get { return reader.BaseStream; }
        }

        public byte ReadByte()
        {
            return reader.ReadByte();
        }

        public bool ReadBoolean()
        {
            return reader.ReadByte() != 0;
        }

        public byte[] ReadBytes(int count)
        {
            byte[] bytes = reader.ReadBytes(count);
            if (bytes.Length != count)
                throw new EndOfStreamException();
            return bytes;
        }

        public short ReadInt16()
        {
            return BinaryPrimitives.ReadInt16BigEndian(ReadBytes(2));
        }

        public ushort ReadUInt16()
        {
            return BinaryPrimitives.ReadUInt16BigEndian(ReadBytes(2));
        }

        public int ReadInt32()
        {
            return BinaryPrimitives.ReadInt32BigEndian(ReadBytes(4));
        }

        public uint ReadUInt32()
        {
            return BinaryPrimitives.ReadUInt32BigEndian(ReadBytes(4));
        }

        public string ReadAsciiChars(int count)
        {
            return Encoding.ASCII.GetString(ReadBytes(count));
        }

        /// <summary>
        /// A length byte and that many characters, the whole padded to a multiple of padMultiple.
        /// </summary>
        public string ReadPascalString(int padMultiple)
        {
            int length = ReadByte();
            string result = ReadAsciiChars(length);
            int padding = Util.RoundUp(length + 1, padMultiple) - (length + 1);
            ReadBytes(padding);
            return result;
        }

        /// <summary>
        /// A 4-byte count of UTF-16 big-endian characters, then the characters.
        /// </summary>
        public string ReadUnicodeString()
        {
            int length = (int)ReadUInt32();
            string result = Encoding.BigEndianUnicode.GetString(ReadBytes(length * 2));
            return result.TrimEnd('\0');
        }

        public void Dispose()
        {
            reader.Dispose();
        }
    }
}
