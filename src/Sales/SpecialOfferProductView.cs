/*
 * Shows one product of a special offer and tracks whether it was bought. Init takes the product
 * names at productIndex from the offer model. It wires a purchase controller for the first name
 * and, if a second name is given, a full-price controller for it. It then reads the bought state
 * from user data and toggles objects to match. A completed purchase on the first controller sets
 * the bought flag, toggles the objects and raises ProductBought.
 */
using System;
using Assets.Modules.utils.singletone;
using BillingModule;
using UnityEngine;

namespace Sales
{
	public class SpecialOfferProductView : MonoBehaviour
	{
		/// <summary>
		/// Событие о покупке продукта
		/// </summary>
		public event Action<SpecialOfferProductView> ProductBought;

		/// <summary>
		/// Индекс продукта
		/// </summary>
		public int productIndex;

		public RealCurrencyProductController realCurrencyProductController;
		public RealCurrencyProductController fullPriceRealCurrencyProductController;
		public InAppCurrencyProductController inAppCurrencyProductController;
		public InAppCurrencyProductController fullPriceInAppCurrencyProductController;
		
		/// <summary>
		/// Объекты для переключения при покупке
		/// </summary>
		public GameObject[] objectsToShowOnBought;
		
		/// <summary>
		/// Объекты для переключения при покупке
		/// </summary>
		public GameObject[] objectsToHideOnBought;
		
		/// <summary>
		/// Контроллер текущей покупки
		/// </summary>
		private BaseProductController currentProductController;
		
		/// <summary>
		/// Куплен?
		/// </summary>
		public bool IsProductBought { get; private set; }
		
		protected AbstractGEManager GEManager
		{
			// Looked up through ComponentProvider on each access; the as cast yields null if the
			// provided component is not an AbstractGEManager.
			get { return ComponentProvider.GetProviderComponent(typeof(AbstractGEManager)) as AbstractGEManager; }
		}
		
		protected AbstractGEModelManager ModelManager => GEManager.getModelManager();

		/// <summary>
		/// Инициализировать
		/// </summary>
		public void Init(SpecialOfferModel offerModel)
		{
			Tuple<string, string> productNames = offerModel.productNames[productIndex];
			InitProductController(productNames.Item1);
			InitFullPriceProductController(productNames.Item2);
			
			IsProductBought = offerModel.userData.IsProductBought(productIndex);
			SwitchObjects();
		}

		/// <summary>
		/// Вызывается при нажатии кнопки покупки
		/// </summary>
		public void OnPurchaseButtonClicked()
		{
			currentProductController.TryPurchseProduct();
		}

		private void SwitchObjects()
		{
			bool isProductBought = IsProductBought;
			for (int i = 0; i < objectsToShowOnBought.Length; i++)
			{
				objectsToShowOnBought[i].SetActive(isProductBought);
			}

			for (int i = 0; i < objectsToHideOnBought.Length; i++)
			{
				objectsToHideOnBought[i].SetActive(!isProductBought);
			}
		}
		
		private void InitProductController(string productName)
		{
			// A missing model, or one of another type, logs an error and returns, leaving
			// currentProductController unchanged.
			if (!(ModelManager.getModelByName(typeof(ProductModel), productName) is  ProductModel product))
			{
				DebugConsole.Log("Failed to get product " + productName, LogType.Error, false);
				return;
			}

			DebugConsole.Log("Fix realprice/inapp check", LogType.Warning, false);

			// The controller is picked by which field is assigned, the real-currency one first;
			// the product's RealPrice is not consulted here, unlike in
			// InitFullPriceProductController.
			if (realCurrencyProductController != null)
			{
				currentProductController = realCurrencyProductController;
			}
			else
			{
				currentProductController = inAppCurrencyProductController;
			}
			
			currentProductController.Product = product;
			
			// Only this controller reports purchases; the full-price controllers get a product but
			// no completion handler.
			currentProductController.PurchasingCompleted += OnPurchasingCompleted;
		}
		
		
		private void InitFullPriceProductController(string productName)
		{
			// A null or empty name leaves both full-price controllers untouched.
			if (string.IsNullOrEmpty(productName))
			{
				return;
			}

			if (!(ModelManager.getModelByName(typeof(ProductModel), productName) is ProductModel product))
			{
				DebugConsole.Log("Failed to get product " + productName, LogType.Error, false);
				return;
			}

			BaseProductController productController;

			// Here the product's RealPrice decides between the real-currency and in-app full-price
			// controllers.
			if (product.RealPrice)
			{
				productController = fullPriceRealCurrencyProductController;
			}
			else
			{
				productController = fullPriceInAppCurrencyProductController;
			}
			
			productController.Product = product;
		}
		
		private void OnPurchasingCompleted(BaseProductController productController)
		{
			IsProductBought = true;
			SwitchObjects();
			
			ProductBought?.Invoke(this);
		}
		
		private void OnDestroy()
		{
			// Both fields are unsubscribed because InitProductController may have subscribed to
			// either one.
			if (realCurrencyProductController != null)
			{
				realCurrencyProductController.PurchasingCompleted -= OnPurchasingCompleted;
			}
			if (inAppCurrencyProductController != null)
			{
				inAppCurrencyProductController.PurchasingCompleted -= OnPurchasingCompleted;
			}
		}
	}
}
