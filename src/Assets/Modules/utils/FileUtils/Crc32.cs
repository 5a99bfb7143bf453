using System.Security.Cryptography;

namespace Assets.Modules.utils.FileUtils
{
    /// <summary>
    /// CRC-32 (the zip/PNG one: polynomial 0xEDB88320, start and final xor 0xFFFFFFFF) as a hash
    /// algorithm, so it can be fed block by block or over a stream. The hash is the 4 bytes of
    /// the checksum, most significant first ("123456789" gives CB F4 39 26).
    /// </summary>
    public class Crc32 : HashAlgorithm
    {
        private static readonly uint[] table = CreateTable();

        private uint crc;

        public Crc32()
        {
            HashSizeValue = 32;
            Initialize();
        }

        public override void Initialize()
        {
            crc = 0xFFFFFFFF;
        }

        protected override void HashCore(byte[] array, int ibStart, int cbSize)
        {
            for (int i = ibStart; i < ibStart + cbSize; i++)
            {
                crc = table[(crc ^ array[i]) & 0xFF] ^ (crc >> 8);
            }
        }

        protected override byte[] HashFinal()
        {
            uint value = crc ^ 0xFFFFFFFF;
            return new byte[] { (byte)(value >> 24), (byte)(value >> 16), (byte)(value >> 8), (byte)value };
        }

        private static uint[] CreateTable()
        {
            uint[] result = new uint[256];
            for (uint i = 0; i < 256; i++)
            {
                uint entry = i;
                for (int bit = 0; bit < 8; bit++)
                {
                    entry = (entry & 1) != 0 ? (entry >> 1) ^ 0xEDB88320 : entry >> 1;
                }
                result[i] = entry;
            }
            return result;
        }
    }
}
