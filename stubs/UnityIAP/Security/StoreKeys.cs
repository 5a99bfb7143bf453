// Stand-in for the store-key classes that Unity IAP's obfuscator generates into a game (GooglePlayTangle,
// AppleTangle). This build holds no store keys: Data() is empty, so the validator refuses every receipt as one
// it cannot check.
namespace UnityEngine.Purchasing.Security
{
	public static class GooglePlayTangle
	{
		public static byte[] Data()
		{
			return new byte[0];
		}
	}

	public static class AppleTangle
	{
		public static byte[] Data()
		{
			return new byte[0];
		}
	}
}
