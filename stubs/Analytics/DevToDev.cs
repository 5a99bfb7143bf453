// Stand-in for the DevToDev analytics SDK (DevToDev.Analytics): sessions, levels, payments, currency accruals
// and user data are kept in RecordedEvents and written to the log; nothing is sent.
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace DevToDev
{
	public enum AccrualType
	{
		Earned,
		Purchased
	}

	public static class Analytics
	{
		// Events in the order the game sent them.
		public static readonly List<string> RecordedEvents = new List<string>();

		private static readonly User activeUser = new User();

		public static User ActiveUser { get { return activeUser; } }

		public static void Initialize(string appKey, string secretKey)
		{
			Record("Initialize " + appKey);
		}

		public static void StartSession()
		{
			Record("StartSession");
		}

		public static void EndSession()
		{
			Record("EndSession");
		}

		public static void CurrentLevel(int level)
		{
			Record("CurrentLevel " + level);
		}

		public static void LevelUp(int level, Dictionary<string, int> resources)
		{
			Record("LevelUp " + level + " " + Join(resources));
		}

		public static void RealPayment(string paymentId, float inAppPrice, string inAppName, string inAppCurrencyISOCode)
		{
			Record("RealPayment " + paymentId + " " + inAppPrice + " " + inAppName + " " + inAppCurrencyISOCode);
		}

		public static void InAppPurchase(string purchaseId, string purchaseType, int purchaseAmount, Dictionary<string, int> resources)
		{
			Record("InAppPurchase " + purchaseId + " " + purchaseType + " " + purchaseAmount + " " + Join(resources));
		}

		public static void CurrencyAccrual(int amount, string currencyName, AccrualType accrualType)
		{
			Record("CurrencyAccrual " + amount + " " + currencyName + " " + accrualType);
		}

		private static string Join(Dictionary<string, int> resources)
		{
			return string.Join(", ", resources.Select(p => p.Key + "=" + p.Value));
		}

		private static void Record(string line)
		{
			RecordedEvents.Add(line);
			Debug.Log("DevToDev stand-in: " + line);
		}

		// The user whose data the events carry.
		public sealed class User
		{
			public void SetUserData(string key, object value)
			{
				Record("SetUserData " + key + "=" + value);
			}
		}
	}
}
