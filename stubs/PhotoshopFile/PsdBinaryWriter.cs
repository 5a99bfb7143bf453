// Stand-in for the PhotoshopFile library's writer: big-endian values and PSD strings written to a stream,
// a block length written back when the block ends, and the rounding helper (what ImageResources.cs calls).
using System;
using System.Buffers.Binary;
using System.IO;
using System.Text;

namespace PhotoshopFile
{
    public class PsdBinaryWriter : IDisposable
    {
        private readonly BinaryWriter writer;

        public PsdBinaryWriter(Stream stream)
        {
            writer = new BinaryWriter(stream, Encoding.ASCII, true);
        }

        public Stream BaseStream
        {
            get { return writer.BaseStream; }
        }

        public void Write(byte value)
        {
            writer.Write(value);
        }

        public void Write(bool value)
        {
            writer.Write((byte)(value ? 1 : 0));
        }

        public void Write(byte[] bytes)
        {
            writer.Write(bytes);
        }

        public void Write(short value)
        {
            var bytes = new byte[2];
            BinaryPrimitives.WriteInt16BigEndian(bytes, value);
            writer.Write(bytes);
        }

        public void Write(ushort value)
        {
            var bytes = new byte[2];
            BinaryPrimitives.WriteUInt16BigEndian(bytes, value);
            writer.Write(bytes);
        }

        public void Write(int value)
        {
            var bytes = new byte[4];
            BinaryPrimitives.WriteInt32BigEndian(bytes, value);
            writer.Write(bytes);
        }

        public void Write(uint value)
        {
            var bytes = new byte[4];
            BinaryPrimitives.WriteUInt32BigEndian(bytes, value);
            writer.Write(bytes);
        }

        public void WriteAsciiChars(string s)
        {
            writer.Write(Encoding.ASCII.GetBytes(s));
        }

        /// <summary>
        /// At most maxBytes characters after the length byte, padded as ReadPascalString skips.
        /// </summary>
        public void WritePascalString(string s, int padMultiple, int maxBytes)
        {
            string text = s ?? string.Empty;
            if (text.Length > maxBytes)
                text = text.Substring(0, maxBytes);
            long start = BaseStream.Position;
            Write((byte)text.Length);
            WriteAsciiChars(text);
            WritePadding(start, padMultiple);
        }

        public void WriteUnicodeString(string s)
        {
            Write((uint)s.Length);
            writer.Write(Encoding.BigEndianUnicode.GetBytes(s));
        }

        /// <summary>
        /// Zero bytes until the length written since startPosition is a multiple of padMultiple.
        /// </summary>
        public void WritePadding(long startPosition, int padMultiple)
        {
            long length = BaseStream.Position - startPosition;
            long padding = Util.RoundUp(length, padMultiple) - length;
            for (long i = 0; i < padding; i++)
                writer.Write((byte)0);
        }

        public void Dispose()
        {
            writer.Dispose();
        }
    }

    /// <summary>
    /// Writes a 4-byte length now and, when disposed, the length of what was written after it.
    /// </summary>
    public class PsdBlockLengthWriter : IDisposable
    {
        private readonly PsdBinaryWriter writer;
        private readonly long lengthPosition;

        public PsdBlockLengthWriter(PsdBinaryWriter writer)
        {
            this.writer = writer;
            lengthPosition = writer.BaseStream.Position;
            writer.Write((uint)0);
        }

        public void Dispose()
        {
            long end = writer.BaseStream.Position;
            writer.BaseStream.Position = lengthPosition;
            writer.Write((uint)(end - lengthPosition - 4));
            writer.BaseStream.Position = end;
        }
    }

    public static class Util
    {
        public static int RoundUp(int value, int multiple)
        {
            return (int)RoundUp((long)value, multiple);
        }

        public static long RoundUp(long value, int multiple)
        {
            return (value + multiple - 1) / multiple * multiple;
        }
    }
}
