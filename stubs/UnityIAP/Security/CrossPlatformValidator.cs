// Stand-in for Unity IAP's receipt validation (UnityEngine.Purchasing.Security): the validator and its
// exceptions. The stand-in holds no store keys to check a receipt against, so every receipt is refused as
// one it cannot check (InvalidReceiptDataException).
using System;

namespace UnityEngine.Purchasing.Security
{
	public class CrossPlatformValidator
	{
		public CrossPlatformValidator(byte[] googlePublicKey, byte[] appleRootCert, string appBundleId)
		{
		}

		public void Validate(string unityIAPReceipt)
		{
			throw new InvalidReceiptDataException("The receipt cannot be checked: no store key to check it against");
		}
	}

	public class IAPSecurityException : Exception
	{
		public IAPSecurityException(string message) : base(message)
		{
		}
	}

	public class InvalidReceiptDataException : IAPSecurityException
	{
		public InvalidReceiptDataException(string message) : base(message)
		{
		}
	}

	// A receipt from a store the validator does not check; the stand-in never gives one.
	public class StoreNotSupportedException : IAPSecurityException
	{
		public StoreNotSupportedException(string message) : base(message)
		{
		}
	}
}
