/*
 * Exception for a deep link that cannot be parsed; every constructor stores the encrypted link
 * text so handlers can read which link failed, alongside the usual message and inner exception.
 */
using System;
using System.Runtime.Serialization;

namespace DeepLinks
{
    public class DeepLinkParseException : Exception
    {
        public readonly string encryptedDeepLink;

        public DeepLinkParseException(string encryptedDeepLink)
        {
            this.encryptedDeepLink = encryptedDeepLink;
        }

        public DeepLinkParseException(string encryptedDeepLink, string message) : base(message)
        {
            this.encryptedDeepLink = encryptedDeepLink;
        }

        public DeepLinkParseException(string encryptedDeepLink, string message, Exception innerException) : base(message, innerException)
        {
            this.encryptedDeepLink = encryptedDeepLink;
        }

        /// <summary>
        /// Serialization constructor: the link is passed in separately, not read from the
        /// SerializationInfo.
        /// </summary>
        protected DeepLinkParseException(string encryptedDeepLink, SerializationInfo info, StreamingContext context) : base(info, context)
        {
            this.encryptedDeepLink = encryptedDeepLink;
        }
    }
}
