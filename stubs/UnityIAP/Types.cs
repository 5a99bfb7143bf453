// Stand-in for Unity IAP (UnityEngine.Purchasing): the store's listener and controller interfaces, the
// product types and the event, result and failure values, as the game uses them.
namespace UnityEngine.Purchasing
{
	public interface IStoreListener
	{
		void OnInitialized(IStoreController controller, IExtensionProvider extensions);

		// The stand-in store never fails to initialize.
		void OnInitializeFailed(InitializationFailureReason error);

		PurchaseProcessingResult ProcessPurchase(PurchaseEventArgs e);

		void OnPurchaseFailed(Product i, PurchaseFailureReason p);
	}

	public interface IStoreController
	{
		ProductCollection products { get; }

		void InitiatePurchase(Product product);
	}

	// The stand-in store has no store-specific extensions.
	public interface IExtensionProvider
	{
	}

	public enum ProductType
	{
		Consumable
	}

	public enum PurchaseProcessingResult
	{
		Complete
	}

	public enum PurchaseFailureReason
	{
		UserCancelled,
		PaymentDeclined
	}

	public enum InitializationFailureReason
	{
	}

	public class PurchaseEventArgs
	{
		internal PurchaseEventArgs(Product purchasedProduct)
		{
			this.purchasedProduct = purchasedProduct;
		}

		public Product purchasedProduct { get; private set; }
	}
}
