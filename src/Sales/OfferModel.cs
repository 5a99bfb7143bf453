/*
 * Describes sale offers. An offer holds product overrides and links to follow-up offers.
 * OfferProductOverride and OfferProduct read and write their name fields through JSON. The model
 * references on OfferProduct and OfferLinkModel.nextOfferModel are filled on the client when the
 * model manager links records by name. CurrentOfferProducts picks the first override whose
 * subclass-defined IsValid holds, so the array order sets the priority.
 */
using Assets.modules.utils.Json;
using System;
using Assets.Scripts.Utils;

namespace Sales
{
	public class OfferLinkModel
	{
		/// <summary>
		/// Sentinel next-offer name that linking skips, leaving nextOfferModel as it was.
		/// </summary>
		public const string PREV_OFFER_OF_THIS_NAME = "PREV_OFFER_OF_THIS";

		public string nextOfferName;
		public Int32 delay;
		public OfferLinkCondition[] conditions;

		public OfferModel nextOfferModel;

		public OfferLinkModel() { }

		/// <summary>
		/// Every condition must pass; an empty array passes, and the first failing condition stops
		/// the check.
		/// </summary>
		public bool CheckConditions(LinkConditionArgs args)
		{
			for (int i = 0; i < conditions.Length; ++i)
			{
				if (!conditions[i].CheckCondition(args))
				{
					return false;
				}
			}

			return true;
		}
	}

	[GEModelAttribute("offer")]
	public class OfferModel : GEModel
	{
		public const string POPUPS_FOLDER = "Offers";

		// Конструктор для инициализации типа при загрузке
		public OfferModel(Int32 id, String name) : base(id, name) { }

		public Boolean isEntry = false;

		// Duration in hours
		public Int32 duration;

		public String nameLocalizationKey;

		public String popupName;

		public String buttonName;

		public OfferProductOverride[] offerProducts;

		public OfferLinkModel[] links;

	  

		public String LocalizedName
		{
			get
			{
				return Localization.Get(nameLocalizationKey);
			}
		}

		public OfferProductOverride CurrentOfferProducts
		{
			get
			{
				// Returns the first valid override in array order, or null when none is valid or
				// the array is empty.
				for (var i = 0; i < offerProducts.Length; ++i)
				{
					if (offerProducts[i].IsValid)
					{
						return offerProducts[i];
					}
				}
				return null;
			}
		}

		public String PopupNameFull
		{
			get
			{
				// Example: popupName "Sale" gives "Offers/Sale".
				return POPUPS_FOLDER + "/" + popupName;
			}
		}
	}

	public abstract class OfferProductOverride : IJsonParsable
	{
		public const string PRODUCTS_KEY = "products";
		public static readonly String[] FIELD_NAMES = new String[]
		{
			PRODUCTS_KEY
		};

		public OfferProduct[] products;

		protected OfferProductOverride() { }

		public abstract Boolean IsValid { get; }

		/// <summary>
		/// Each product is serialized through JsonParsableUtility into an array stored under the
		/// products key.
		/// </summary>
		public virtual JSONNode ClassDataToJson()
		{
			JSONNode node = new JSONClass();
			JSONArray productsArray = new JSONArray();
			for (var i = 0; i < products.Length; ++i)
			{
				productsArray[i] = JsonParsableUtility.ToJson(products[i]);
			}
			node[PRODUCTS_KEY] = productsArray;
			return node;
		}

		/// <summary>
		/// Fails if the products key is missing, or at the first entry that does not parse to an
		/// OfferProduct. By then products is already assigned, holding the entries parsed so far
		/// with nulls after them.
		/// </summary>
		public virtual Boolean InitFromJson(JSONNode json)
		{
			if (!JsonParsableUtility.CheckJsonForFields(json, FIELD_NAMES))
			{
				return false;
			}

			JSONArray productsArray = json[PRODUCTS_KEY].AsArray;
			products = new OfferProduct[productsArray.Count];
			for (var i = 0; i < products.Length; ++i)
			{
				products[i] = JsonParsableUtility.FromJson(productsArray[i]) as OfferProduct;
				if (products[i] == null)
				{
					JsonParsableUtility.LogError("Failed to parse OfferProduct");
					return false;
				}
			}
			return true;
		}
	}

	public class OfferProduct : IJsonParsable
	{
		public const String PRODUCT_NAME_KEY = "product";
		public const String FULL_PRICE_PRODUCT_NAME_KEY = "fullProduct";
		public const String DISCOUNT_BLOB_TEXT_KEY = "discountText";
		public const String ICON_PREFAB_NAME = "iconName";

		/// <summary>
		/// InitFromJson requires all four keys to be present.
		/// </summary>
		public readonly static String[] FIELD_NAMES = new String[]
		{
			PRODUCT_NAME_KEY,
			FULL_PRICE_PRODUCT_NAME_KEY,
			DISCOUNT_BLOB_TEXT_KEY,
			ICON_PREFAB_NAME
		};

		// Из JSON
		public String productName;
		public String fullPriceProductName;
		public String discountBlobText;
		public String iconPrefabName;

		// На клиенте
		public ProductModel productModel;
		/// <summary>
		/// Both references are set by name during linking and stay null when no product has that
		/// name.
		/// </summary>
		public ProductModel fullPriceProductModel;

		public OfferProduct() { }

		public String LocalizedDiscountBlobText
		{
			get
			{
				//discard processing if it contains '%' in the end
				if (discountBlobText.EndsWith("%"))
				{
					return discountBlobText;
				}

				return Localization.Get(discountBlobText);
			}
		}

		public JSONNode ClassDataToJson()
		{
			var node = new JSONClass();
			node[PRODUCT_NAME_KEY] = productName;
			node[FULL_PRICE_PRODUCT_NAME_KEY] = fullPriceProductName;
			node[DISCOUNT_BLOB_TEXT_KEY] = discountBlobText;
			node[ICON_PREFAB_NAME] = iconPrefabName;
			return node;
		}

		public Boolean InitFromJson(JSONNode json)
		{
			if (!JsonParsableUtility.CheckJsonForFields(json, FIELD_NAMES))
			{
				return false;
			}
			// Each value is read back as a string once the field check has passed.
			productName = json[PRODUCT_NAME_KEY];
			fullPriceProductName = json[FULL_PRICE_PRODUCT_NAME_KEY];
			discountBlobText = json[DISCOUNT_BLOB_TEXT_KEY];
			iconPrefabName = json[ICON_PREFAB_NAME];

			return true;
		}
	}
}
