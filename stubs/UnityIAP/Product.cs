// Stand-in for Unity IAP (UnityEngine.Purchasing): the products the game configures (ProductDefinition),
// as the store gives them back (Product, ProductMetadata, ProductCollection). The stand-in store has no
// price list: metadata prices are zero and the price and currency strings empty.
using System.Collections.Generic;

namespace UnityEngine.Purchasing
{
	public class ProductDefinition
	{
		internal ProductDefinition(string id, ProductType type)
		{
			this.id = id;
			this.type = type;
		}

		public string id { get; private set; }

		public ProductType type { get; private set; }
	}

	public class ProductMetadata
	{
		public decimal localizedPrice { get; internal set; }

		public string localizedPriceString { get; internal set; } = string.Empty;

		public string isoCurrencyCode { get; internal set; } = string.Empty;

		public string localizedTitle { get; internal set; } = string.Empty;

		public string localizedDescription { get; internal set; } = string.Empty;
	}

	public class Product
	{
		internal Product(ProductDefinition definition)
		{
			this.definition = definition;
			metadata = new ProductMetadata();
			availableToPurchase = true;
		}

		public ProductDefinition definition { get; private set; }

		public ProductMetadata metadata { get; private set; }

		public bool availableToPurchase { get; private set; }

		// Set when a purchase of the product is paid.
		public string transactionID { get; internal set; }

		public string receipt { get; internal set; }
	}

	public class ProductCollection
	{
		private readonly List<Product> all;

		internal ProductCollection(List<Product> all)
		{
			this.all = all;
		}

		// Null when the store has no product with this id.
		public Product WithID(string id)
		{
			return all.Find(p => p.definition.id == id);
		}
	}
}
