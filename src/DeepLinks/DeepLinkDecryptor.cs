/*
 * Turns a Base64 deep link payload back into text by XOR-ing its bytes with a repeating key, and
 * also reports an uppercase hex SHA-1 of the decoded bytes. The key is fixed at construction, as
 * either UTF-8 text or raw bytes. Decrypt holds a lock because every call reuses one
 * StringBuilder.
 */
using System;
using System.Security.Cryptography;
using System.Text;

namespace DeepLinks
{
    public class DeepLinkDecryptor
    {
        StringBuilder stringBuilder = new StringBuilder();

        private readonly object lockObject = new object();

        private byte[] keyBytes;

        /// <summary>
        /// An empty key is rejected as well as a null one, because DoXor takes the index modulo the
        /// key length and a zero length would divide by zero.
        /// </summary>
        public DeepLinkDecryptor(string keyString)
        {
            if (string.IsNullOrEmpty(keyString))
            {
                throw new ArgumentNullException("keyString");
            }
            keyBytes = Encoding.UTF8.GetBytes(keyString);
        }

        public DeepLinkDecryptor(byte[] keyBytes)
        {
            if (keyBytes == null)
            {
                throw new ArgumentNullException("keyBytes");
            }
            if (keyBytes.Length == 0)
            {
                throw new ArgumentException("Empty key", "keyBytes");
            }
            this.keyBytes = keyBytes;
        }

        /// <summary>
        /// Invalid Base64 makes Convert.FromBase64String throw. The hash covers the XOR-ed bytes,
        /// not the input string, and its 20 bytes become 40 hex characters.
        /// </summary>
        public string Decrypt(string str, out string hashString)
        {
            lock (lockObject)
            {
                byte[] result = DoXor(Convert.FromBase64String(str));
                if (result == null)
                {
                    hashString = null;
                    return null;
                }

                using (SHA1Managed sha1 = new SHA1Managed())
                {
                    byte[] hash = sha1.ComputeHash(result);
                    stringBuilder.Length = 0;
                    stringBuilder.EnsureCapacity(hash.Length * 2);
                    for (int i = 0; i < hash.Length; i++)
                        stringBuilder.AppendFormat("{0:X2}", hash[i]);

                    hashString = stringBuilder.ToString();
                }
                return Encoding.UTF8.GetString(result);
            }
        }

        /// <summary>
        /// The key repeats over the input: with a 3-byte key, byte 4 is XOR-ed with key byte 1. The
        /// output has the same length as the input.
        /// </summary>
        private byte[] DoXor(byte[] targetBytes)
        {
            byte[] result = new byte[targetBytes.Length];
            for (int i = 0; i < targetBytes.Length; i++)
            {
                result[i] = (byte)(targetBytes[i] ^ keyBytes[i % keyBytes.Length]);
            }

            return result;
        }
    }
}
