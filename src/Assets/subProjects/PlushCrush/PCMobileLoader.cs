/*
 * Sets up the game-specific services when the loader initializes. init first runs the base setup.
 * It then creates the scene-loader singleton and the currency popup controller, locks the device
 * status to landscape, and registers the merge-direction provider and the quest controller. It
 * also loads the analytics constant tables, adds two analytics event processors, and registers the
 * focus-group loaders. Two factory overrides supply the server API manager, built from the device
 * id, and a bonus manager extended with a daily bonus. Start begins update checking unless the
 * build is flagged as gameroom.
 */
using Assets.scripts.Controllers.Shares;
using Assets.scripts.JewelBay.inGame;
using Assets.Modules.utils.DeviceStatus;
using Assets.Modules.utils.singletone;
using Assets.scripts.moduleImplementations.ServerApi;
using Assets.Scripts.gameModules;
using Assets.modules.ServerApi;
using UnityUtils.GameEventModule;
using UniversalAnalytics;
using Bonuses;
using FocusGroups;

namespace Assets.subProjects.PlushCrush
{
	public class PCMobileLoader : Loader
	{
		FocusGroupInGameLoader inGameLoader;

		public UpdateChecker updateChecker;

		void Start ()
		{
			// Gameroom builds never start the update checker.
			if (!customBuildSettings.gameroom)
				updateChecker.StartChecking ();
		}

		public override void init ()
		{
			// Base setup runs before the game-specific registrations below.
			base.init ();
			//Singleton GameSceneLoader
			GameSceneLoader.CreateInstance (typeof(CatsSceneLoader)).Init ("GetLifes/pc_GetLifesPopup");

			// RegisterInSingleScope returns the registered instance. That instance is cast so it
			// can be given its popup resource path.
			CurrencyPopupController ccurrencyPopupController = (CurrencyPopupController)ComponentProvider.RegisterInSingleScope (typeof(CurrencyPopupController));
			ccurrencyPopupController.Init ("Shop2/cats_ShopPopup2");

			gameSettings.init ("Plush Crush");

			deviceStatus = (DeviceStatus)ComponentProvider.RegisterInSingleScope (typeof(DeviceStatus));
			// Landscape is passed as the device status block mode.
			deviceStatus.Init (DeviceStatus.DeviceStatusBlockMode.Landscape);

			ComponentProvider.RegisterComponent (typeof(IMergeDirectionProvider), new MergeDirectionProviderByRank ());

			QuestController cquestsController = new QuestController ();
			ComponentProvider.RegisterComponent (typeof(QuestController), cquestsController);


			// Fills the shared analytics constants from the game's own lookup tables, before any
			// event processor is registered.
			GameAnalyticsConstants.Init (
				PCGameAnalyticsConstants.itemIdsAndTypes,
				PCGameAnalyticsConstants.productIdToGAId,
				PCGameAnalyticsConstants.idSubStrs,
				PCGameAnalyticsConstants.resourceNames,
				PCGameAnalyticsConstants.itemIdMods,
				PCGameAnalyticsConstants.unsendableResourcesProducts
			);

			//Analytics Data Adder
			gameEventManager.RegisterEventProcessor (new EventAnalyticsDataAdder ());
			gameEventManager.RegisterEventProcessor (new EventAnalyticsLevelAdder ());

			//FocusGroupProductsLoader
			inGameLoader = new FocusGroupInGameLoader ();
			ComponentProvider.RegisterComponent (typeof (FocusGroupInGameLoader), inGameLoader);
			FocusGroupProductsLoader fgProdLoader = new FocusGroupProductsLoader ();
			ComponentProvider.RegisterComponent (typeof(FocusGroupProductsLoader), fgProdLoader);
		}


		#region Setup
		protected override Assets.modules.ServerApi.BaseServerApiManager CreateServerApiManager ()
		{
			// The manager is keyed to the id returned by DeviceIDHelper.Get.
			return new PCServerApiManager (DeviceIDHelper.Get ());
		}

		protected override BonusManager CreateBonusManager ()
		{
			// Keeps everything the base manager sets up and only adds the daily bonus.
			var result = base.CreateBonusManager ();

			// The reward list has seven entries. Each of the first six holds one product id, and
			// the seventh holds five.
			result.AddBonusModel (new DailyBonusModel (8,
				6,
				new []{
					new []{ "daily_bonus_1" },
					new []{ "daily_bonus_2" },
					new []{ "daily_bonus_3" },
					new []{ "daily_bonus_4" },
					new []{ "daily_bonus_5" },
					new []{ "daily_bonus_6" },
					new []{ "daily_bonus_7_1", "daily_bonus_7_2", "daily_bonus_7_3", "daily_bonus_7_4", "daily_bonus_7_5" }
				}
			));


			return result;
		}
		#endregion
	}
}
