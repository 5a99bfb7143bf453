// Stand-in for Unity IAP (UnityEngine.Purchasing.UnityPurchasing and the store behind it): a store on this
// machine that initializes with the products the game configured and answers every purchase unpaid
// (OnPurchaseFailed, PaymentDeclined). Only a test's own call, PayNextPurchase, makes the next purchase paid:
// it then reaches the game's ProcessPurchase with a transaction id and a receipt. As with the store, every
// answer comes on a later frame.
using System;
using System.Collections.Generic;
using System.Text.Json;

namespace UnityEngine.Purchasing
{
	public static class UnityPurchasing
	{
		public static void Initialize(IStoreListener listener, ConfigurationBuilder builder)
		{
			LocalStore store = new LocalStore(listener, builder.products);
			LocalStore.Answer(delegate { listener.OnInitialized(store, store); });
		}

		// For tests only: the next purchase is paid.
		public static void PayNextPurchase()
		{
			LocalStore.nextPurchasePaid = true;
		}
	}

	internal sealed class LocalStore : IStoreController, IExtensionProvider
	{
		internal static bool nextPurchasePaid;

		private static Answers answers;

		private readonly IStoreListener listener;

		public LocalStore(IStoreListener listener, List<ProductDefinition> definitions)
		{
			this.listener = listener;
			List<Product> all = new List<Product>();
			foreach (ProductDefinition definition in definitions)
				all.Add(new Product(definition));
			products = new ProductCollection(all);
		}

		public ProductCollection products { get; private set; }

		public void InitiatePurchase(Product product)
		{
			if (!nextPurchasePaid)
			{
				Debug.Log("Unity IAP stand-in: purchase of " + product.definition.id + " is not paid");
				Answer(delegate { listener.OnPurchaseFailed(product, PurchaseFailureReason.PaymentDeclined); });
				return;
			}
			nextPurchasePaid = false;
			product.transactionID = Guid.NewGuid().ToString("N");
			product.receipt = JsonSerializer.Serialize(new Dictionary<string, string>
			{
				{ "Store", "LocalStore" },
				{ "TransactionID", product.transactionID },
				{ "Payload", product.definition.id }
			});
			Debug.Log("Unity IAP stand-in: purchase of " + product.definition.id + " is paid, transaction " + product.transactionID);
			Answer(delegate { listener.ProcessPurchase(new PurchaseEventArgs(product)); });
		}

		internal static void Answer(Action answer)
		{
			if (answers == null)
			{
				GameObject holder = new GameObject("Unity IAP stand-in");
				Object.DontDestroyOnLoad(holder);
				answers = holder.AddComponent<Answers>();
			}
			answers.queue.Enqueue(answer);
		}

		// Runs the queued answers on the next frame.
		private sealed class Answers : MonoBehaviour
		{
			public readonly Queue<Action> queue = new Queue<Action>();

			private void Update()
			{
				for (int count = queue.Count; count > 0; count--)
					queue.Dequeue()();
			}
		}
	}
}
