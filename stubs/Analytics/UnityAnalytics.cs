// Stand-in for Unity Analytics (UnityEngine.Analytics.Analytics): custom events and transactions are kept in
// RecordedEvents and written to the log; nothing is sent.
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine.Analytics
{
	public static class Analytics
	{
		// Events in the order the game sent them.
		public static readonly List<string> RecordedEvents = new List<string>();

		public static void CustomEvent(string customEventName, IDictionary<string, object> eventData)
		{
			Record("CustomEvent " + customEventName + " " + string.Join(", ", eventData.Select(p => p.Key + "=" + p.Value)));
		}

		public static void Transaction(string productId, decimal amount, string currency, string receiptPurchaseData, string signature)
		{
			Record("Transaction " + productId + " " + amount + " " + currency);
		}

		private static void Record(string line)
		{
			RecordedEvents.Add(line);
			Debug.Log("Unity Analytics stand-in: " + line);
		}
	}
}
