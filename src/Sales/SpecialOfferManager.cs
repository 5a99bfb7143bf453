/*
 * Keeps special offers by name, filled from the first batch the downloader reports. A built-in
 * default offer is added if downloading is stopped before any offer arrives. SpecialOfferModel
 * holds an offer's fixed settings and creates its SpecialOfferUserData. The user data stores a
 * bought-products bit mask and a timer-start Unix timestamp through UserDataBinder, under keys
 * prefixed with the offer name. From those values and the offer's dates it derives availability
 * and remaining time. Its events let buttons refresh when a timer starts or a product is bought.
 */
using System;
using System.Collections.Generic;
using Assets.modules.utils;
using Assets.modules.utils.timer;
using Assets.Modules.utils.singletone;

namespace Sales
{
	public class SpecialOfferManager
	{
		/// <summary>
		/// Keyed by offer name; Dictionary.Add throws on a duplicate name, so two offers with the
		/// same name cannot both be added.
		/// </summary>
		private readonly Dictionary<string, SpecialOfferModel> specialOffers;
		private readonly SpecialOfferDownloader specialOfferDownloader;
		
		public SpecialOfferManager()
		{
			specialOffers = new Dictionary<string, SpecialOfferModel>();
			specialOfferDownloader = new SpecialOfferDownloader();
			// The handler is attached before downloading starts, so an event raised during
			// StartDownloading is not missed.
			specialOfferDownloader.SpecialOffersDownloaded += OnOffersDownloaded;
			specialOfferDownloader.StartDownloading();
		}

		/// <summary>
		/// True as soon as any offer is available, for example within its dates, not fully bought
		/// and at or above its required level.
		/// </summary>
		public bool CommonOfferManagerDisableRequired
		{
			get
			{
				foreach (var specialOffer in specialOffers.Values)
				{
					if (specialOffer.userData.IsAvailable)
						return true;
				}

				return false;
			}
		}

		public void AddSpecialOffer(SpecialOfferModel specialOffer)
		{
			specialOffers.Add(specialOffer.name, specialOffer);
		}

		public SpecialOfferModel GetSpecialOffer(string specialOfferName)
		{
			SpecialOfferModel offer;
			// TryGetValue leaves offer null when the name is missing, so callers get null rather
			// than an exception.
			specialOffers.TryGetValue(specialOfferName, out offer);

			return offer;
		}

		public IEnumerable<SpecialOfferModel> GetAllSpecialOffers()
		{
			// Returns the dictionary's live Values collection, so offers added later appear in it.
			return specialOffers.Values;
		}

		public void StopOffersDownloading()
		{
			specialOfferDownloader.SpecialOffersDownloaded -= OnOffersDownloaded;
			specialOfferDownloader.StopDownloading();

			// The default offer is added only if no offer was added before downloading stopped.
			if (specialOffers.Count == 0)
				AddDefaultOffers();
		}

		//--------------------------------------------------------------------------------------

		private void OnOffersDownloaded(SpecialOfferDownloader specialOfferDownloader, IEnumerable<SpecialOfferModel> downloadedOffers)
		{
			// The handler removes itself, so only the first downloaded batch is added.
			specialOfferDownloader.SpecialOffersDownloaded -= OnOffersDownloaded;

			foreach (var offer in downloadedOffers)
			{
				AddSpecialOffer(offer);
			}
		}
		
		//--------------------------------------------------------------------------------------

		private void AddDefaultOffers()
		{
			AddSpecialOffer(CreateDefaultNewYearOffer());
		}
		
		//--------------------------------------------------------------------------------------

		private SpecialOfferModel CreateDefaultNewYearOffer()
		{
			var productNames = new[]
			{
				new Tuple<string, string>("offer_nyo1", null),
				new Tuple<string, string>("offer_nyo3", null),
				new Tuple<string, string>("offer_nyo2", null)
			};

			// Built-in offer: three products with no in-app names, a fixed date window, a
			// 172800-second timer (2 × 86400) and a required level of 70.
			return new SpecialOfferModel
			(
				"ny2019",
				"OfferNewYear/OfferNewYear1",
				productNames,
				new DateTime(2018, 12, 23),
				new DateTime(2019, 1, 9),
				172800, //2days
				70
			);
		}
	}

	public class SpecialOfferModel
	{
		public readonly string name;
		public readonly string popupName;
		public readonly SpecialOfferUserData userData;
		public readonly Tuple<string, string>[] productNames; //<currency productName, inApp productName>
		public readonly DateTime startDateTime;
		public readonly DateTime endDateTime;
		public readonly int durationSeconds;
		public readonly int requiredLevel;
		
		//----------------------------------------------------------------------------------------

		public SpecialOfferModel(string name, string popupName, Tuple<string, string>[] productNames, DateTime startDateTime,
			DateTime endDateTime, int durationSeconds, int requiredLevel)
		{
			this.name = name;
			this.popupName = popupName;
			this.productNames = productNames;
			this.startDateTime = startDateTime;
			this.endDateTime = endDateTime;
			this.durationSeconds = durationSeconds;
			this.requiredLevel = requiredLevel;
			// Created last because the user-data constructor reads this model's name to build its
			// storage keys.
			userData = new SpecialOfferUserData(this);
		}

		public bool AreAllPricesLoaded
		{
			get
			{
				// Returns false while the engine manager or its model manager is missing, so
				// prices count as not loaded.
				var geManager = ComponentProvider.GetProviderComponent(typeof (AbstractGEManager)) as AbstractGEManager;
				if (geManager == null)
					return false;

				var modelManager = geManager.getModelManager();
				if (modelManager == null)
					return false;

				var productModelType = typeof(ProductModel);
				var currencyType = typeof(string);

				foreach (var tuple in productNames)
				{
					DebugConsole.Log("Fix realprice/inapp check", UnityEngine.LogType.Warning);

					if (tuple.Item1 == "offer_nyo1")
					{
						continue;
					}

					// Prices are looked up with typeof(string) as the currency type argument; a
					// missing product model or price makes the whole check false.
					var productModel = modelManager.getModelByName(productModelType, tuple.Item1) as ProductModel;
					if (productModel == null || productModel.GetProductPrice(currencyType) == null)
						return false;

					// The in-app name is optional; when it is empty only the currency product is
					// checked.
					if (string.IsNullOrEmpty(tuple.Item2))
						continue;
					
					productModel = modelManager.getModelByName(productModelType, tuple.Item2) as ProductModel;
					if (productModel == null || productModel.GetProductPrice(currencyType) == null)
						return false;
				}

				return true;
			}
		}
	}

	public class SpecialOfferUserData
	{
		/// <summary>
		/// Storage keys are the offer name plus these suffixes; offer "ny2019" uses
		/// "ny2019BoughtMask" and "ny2019TimerStarted".
		/// </summary>
		public const string BOUGHT_PRODUCTS_MASK_KEY = "BoughtMask";
		public const string TIMER_STARTED_TIMESTAMP_KEY = "TimerStarted";

		public readonly SpecialOfferModel offerModel;
		public readonly ITimer timer;
		public readonly string boughtProductsMaskKey;
		public readonly string timerStartedTimestampKey;

		public event Action<SpecialOfferUserData, int> ProductBought;
		public event Action<SpecialOfferUserData> OfferTimerStarted;
		
		//----------------------------------------------------------------------------------------

		public SpecialOfferUserData(SpecialOfferModel offerModel)
		{
			this.offerModel = offerModel;
			timer = new NotMonoBehaviourTimer();
			boughtProductsMaskKey = offerModel.name + BOUGHT_PRODUCTS_MASK_KEY;
			timerStartedTimestampKey = offerModel.name + TIMER_STARTED_TIMESTAMP_KEY;
		}

		public int BoughtProductsMask
		{
			// Bit i is set once product i is bought; 0 is returned when nothing is stored.
			get { return GetPrefValue(boughtProductsMaskKey, 0); }
		}

		public bool IsEverythingBought
		{
			get
			{
				var boughtMask = BoughtProductsMask;
				// Checks one bit per product; with three products every bit in 0b111 (7) must be
				// set. With no products the result is true.
				for (int i = 0, ln = offerModel.productNames.Length; i < ln; i++)
				{
					if (!IsProductBought(boughtMask, i))
						return false;
				}

				return true;
			}
		}

		public int TimerStartedTimestamp
		{
			get { return GetPrefValue(timerStartedTimestampKey, 0); }
		}

		public bool IsCurrentDateValid
		{
			get
			{
				// Local time is compared with the model dates. Once the timer has started, the
				// window opens at the start time instead of startDateTime but still closes at
				// endDateTime.
				var currentTime = DateTime.Now;
				int timerStartedUtcTimestamp = TimerStartedTimestamp;

				if (timerStartedUtcTimestamp > 0)
				{
					return currentTime >= TimeUtils.UnixTimeStamp2DateTime(timerStartedUtcTimestamp) &&
					       currentTime < offerModel.endDateTime;
				}

				return currentTime >= offerModel.startDateTime && currentTime < offerModel.endDateTime;
			}
		}

		public bool IsAvailable
		{
			get
			{
				// Checks run in this order: date window, all products bought, user level, then
				// timer state.
				if (!IsCurrentDateValid || IsEverythingBought)
					return false;

				// Reaching the user level requires a registered engine manager, because UDManager
				// looks it up each time.
				if (UDManager.GetUserLevel() < offerModel.requiredLevel)
					return false;

				int utcTimerStartedUtcTimestamp = TimerStartedTimestamp;

				// An offer whose timer never started is available with no time check; its
				// countdown begins only after MarkTimerAsStarted.
				if (utcTimerStartedUtcTimestamp == 0)
					return true;

				return RemainingTime > 0;
			}
		}

		public int RemainingTime
		{
			get
			{
				int currentTimestamp = TimeUtils.GetUnixTimeStamp();
				int offerEndTimestamp = TimeUtils.DateTime2UnixTimeStamp(offerModel.endDateTime);
				int timerStartedUtcTimestamp = TimerStartedTimestamp;
				// Before the timer starts, the full duration counted from now is assumed.
				int offerTimerEndTimestamp = timerStartedUtcTimestamp > 0
					? timerStartedUtcTimestamp + offerModel.durationSeconds
					: currentTimestamp + offerModel.durationSeconds;

				// The earlier of the timer end and the offer end wins. Started at T with 172800 s
				// and the offer ending at T+100000, the remaining time at T+1000 is 99000.
				int timestamp = (offerTimerEndTimestamp < offerEndTimestamp) ? offerTimerEndTimestamp : offerEndTimestamp;

				// The result is zero or negative after expiry, which makes IsAvailable false.
				return timestamp - currentTimestamp;
			}
		}

		//-------------------------------------------------------------------------------------
		
		private AbstractGEManager GEManager
		{
			get { return ComponentProvider.GetProviderComponent(typeof (AbstractGEManager)) as AbstractGEManager; }
		}

		private AbstractGEUserDataManager UDManager
		{
			get { return GEManager.getUserDataManager(); }
		}

		//----------------------------------------------------------------

		public static bool IsProductBought(int boughtMask, int productIndex)
		{
			// Mask 5 (0b101): index 1 gives 5 & 2 = 0, not bought; index 2 gives 5 & 4 = 4,
			// bought. C# uses only the low five bits of an int shift count, so index 32 tests bit
			// 0 again.
			return (boughtMask & (1 << productIndex)) != 0;
		}

		public void MarkTimerAsStarted()
		{
			// The timestamp is saved before StartTimer because RemainingTime reads it; the event
			// is raised last so listeners see the started state.
			SetPrefValue(timerStartedTimestampKey, TimeUtils.GetUnixTimeStamp());
			StartTimer();

			if (OfferTimerStarted != null)
				OfferTimerStarted(this);
		}

		public void MarkProductAsBought(int productIndex)
		{
			var boughtMask = BoughtProductsMask;
			// Setting a bit that is already set leaves the mask unchanged, so marking a product
			// twice is harmless.
			boughtMask |= (1 << productIndex);
			SetPrefValue(boughtProductsMaskKey, boughtMask);

			// The countdown stops once every product is bought, and the event is raised after the
			// mask is saved so handlers see the new state.
			if (IsEverythingBought)
				StopTimer();

			if (ProductBought != null)
				ProductBought(this, productIndex);
		}

		public void StartTimer()
		{
			// Counts from RemainingTime, which may already be zero or negative.
			timer.BeginCount(RemainingTime);
		}

		public void StopTimer()
		{
			timer.EndCount();
		}

		public bool IsProductBought(int productIndex)
		{
			return IsProductBought(BoughtProductsMask, productIndex);
		}

		//--------------------------------------------------------------------------------------

		private int GetPrefValue(string key, int defaultValue)
		{
			var userDataManager = UserDataBinder.Instance;
			// Without a UserDataBinder the default is returned, so the offer reads as nothing
			// bought and timer not started.
			return userDataManager != null ? UserDataBinder.Instance.GetInt(key, defaultValue) : defaultValue;
		}

		//--------------------------------------------------------------------------------------

		private void SetPrefValue(string key, int value)
		{
			var userDataManager = UserDataBinder.Instance;
			// Writes are dropped when no UserDataBinder exists, so marks made then are not stored.
			if (userDataManager == null)
				return;

			userDataManager.SetInt(key, value);
		}
	}
}
